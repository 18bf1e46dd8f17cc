// A small stand-in replacement for the GoKit tween library, written from its callers in src/.
using UnityEngine;

/// <summary>
/// Moves the configured properties of a Transform over duration seconds along easeType. Start
/// values are taken from the target when a chain starts the tween; starting it again resets it,
/// so one tween may be used by several chains.
/// </summary>
public class GoTween
{
	const float BackOvershoot = 1.70158f;

	public GoEaseType easeType = GoEaseType.Linear;

	Transform target;
	float duration;
	GoTweenConfig config;

	float elapsed;
	int frame;
	bool isFinished;

	Vector3 startScale;
	Quaternion startRotation;
	Vector3 shakeBase;

	public GoTween( Transform target, float duration, GoTweenConfig config )
	{
		this.target = target;
		this.duration = duration;
		this.config = config != null ? config : new GoTweenConfig();
	}

	internal bool IsFinished { get { return isFinished; } }

	internal bool HasTarget { get { return target != null; } }

	/// <summary>Resets the tween and takes its start values from the target.</summary>
	internal void Begin()
	{
		elapsed = 0f;
		frame = 0;
		isFinished = false;
		if (target == null)
		{
			return;
		}
		startScale = target.localScale;
		startRotation = target.localRotation;
		foreach (GoTweenConfig.Property p in config.properties)
		{
			if (p.kind == GoTweenConfig.Kind.Shake)
			{
				shakeBase = p.useLocalProperties ? target.localPosition : target.position;
			}
		}
	}

	/// <summary>
	/// Moves on by deltaTime; returns the time left over once the tween has reached its end.
	/// </summary>
	internal float Advance( float deltaTime )
	{
		if (isFinished)
		{
			return deltaTime;
		}
		elapsed += deltaTime;
		if (elapsed >= duration)
		{
			float leftover = elapsed - duration;
			Complete();
			return leftover;
		}
		Apply( elapsed / duration );
		frame++;
		return 0f;
	}

	/// <summary>Puts every property at its end at once.</summary>
	internal void Complete()
	{
		elapsed = duration;
		isFinished = true;
		if (target == null)
		{
			return;
		}
		foreach (GoTweenConfig.Property p in config.properties)
		{
			switch (p.kind)
			{
			case GoTweenConfig.Kind.Scale:
				target.localScale = EndScale( p );
				break;
			case GoTweenConfig.Kind.Rotation:
				target.localRotation = EndRotation( p );
				break;
			case GoTweenConfig.Kind.Shake:
				SetShakePosition( p, shakeBase );
				break;
			}
		}
	}

	void Apply( float t )
	{
		if (target == null)
		{
			return;
		}
		float eased = Ease( t );
		foreach (GoTweenConfig.Property p in config.properties)
		{
			switch (p.kind)
			{
			case GoTweenConfig.Kind.Scale:
				// Not Vector3.Lerp, which would clamp away the BackOut overshoot.
				target.localScale = startScale + ( EndScale( p ) - startScale ) * eased;
				break;
			case GoTweenConfig.Kind.Rotation:
				target.localRotation = Quaternion.Slerp( startRotation, EndRotation( p ), eased );
				break;
			case GoTweenConfig.Kind.Shake:
				if (frame % p.frameMod == 0)
				{
					float strength = 1f - t;
					Vector3 offset = new Vector3(
						Random.Range( -p.vector.x, p.vector.x ),
						Random.Range( -p.vector.y, p.vector.y ),
						Random.Range( -p.vector.z, p.vector.z ) );
					SetShakePosition( p, shakeBase + offset * strength );
				}
				break;
			}
		}
	}

	Vector3 EndScale( GoTweenConfig.Property p )
	{
		return p.relative ? startScale + p.vector : p.vector;
	}

	Quaternion EndRotation( GoTweenConfig.Property p )
	{
		return p.relative ? startRotation * p.rotation : p.rotation;
	}

	void SetShakePosition( GoTweenConfig.Property p, Vector3 position )
	{
		if (p.useLocalProperties)
		{
			target.localPosition = position;
		}
		else
		{
			target.position = position;
		}
	}

	float Ease( float t )
	{
		switch (easeType)
		{
		case GoEaseType.BackOut:
			t -= 1f;
			return t * t * ( ( BackOvershoot + 1f ) * t + BackOvershoot ) + 1f;
		case GoEaseType.QuadOut:
			return -t * ( t - 2f );
		default:
			return t;
		}
	}
}
