// A small stand-in replacement for the InControl input library, written from its callers in src/.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// A stick. The start sets RawVector; the device's next Update makes it the current Vector.
	/// </summary>
	public class TwoAxisInputControl
	{
		public Vector2 RawVector;

		Vector2 vector;

		public Vector2 Vector { get { return vector; } }

		public float X { get { return vector.x; } }

		public float Y { get { return vector.y; } }

		/// <summary>
		/// Commits RawVector; returns true when the vector changed to a non-zero one (new input).
		/// </summary>
		public bool Update()
		{
			Vector2 previous = vector;
			vector = RawVector;
			return vector != previous && vector != Vector2.zero;
		}
	}
}
