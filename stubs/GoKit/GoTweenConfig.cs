// A small stand-in replacement for the GoKit tween library, written from its callers in src/.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The properties a GoTween moves. Each call records one property and returns the config, so
/// calls chain.
/// </summary>
public class GoTweenConfig
{
	internal enum Kind
	{
		Scale,
		Rotation,
		Shake
	}

	internal class Property
	{
		public Kind kind;
		public bool relative;
		public Vector3 vector;
		public Quaternion rotation;
		public int frameMod;
		public bool useLocalProperties;
	}

	internal List<Property> properties = new List<Property>();

	/// <summary>Tweens localScale to end (to start + end when relative).</summary>
	public GoTweenConfig scale( Vector3 end, bool relative = false )
	{
		return Add( new Property { kind = Kind.Scale, vector = end, relative = relative } );
	}

	/// <summary>Tweens localRotation to end (to start * end when relative).</summary>
	public GoTweenConfig rotation( Quaternion end, bool relative = false )
	{
		return Add( new Property { kind = Kind.Rotation, rotation = end, relative = relative } );
	}

	/// <summary>
	/// Shakes the position (localPosition when useLocalProperties) by a random offset of up to
	/// amount per axis, every frameMod-th frame, dying away linearly; the position is put back at
	/// the end. Only GoShakeType.Position exists.
	/// </summary>
	public GoTweenConfig shake( Vector3 amount, GoShakeType type, int frameMod = 1, bool useLocalProperties = false )
	{
		return Add( new Property { kind = Kind.Shake, vector = amount, frameMod = frameMod < 1 ? 1 : frameMod, useLocalProperties = useLocalProperties } );
	}

	GoTweenConfig Add( Property p )
	{
		properties.Add( p );
		return this;
	}
}
