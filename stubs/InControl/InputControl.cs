// A small stand-in replacement for the InControl input library, written from its callers in src/.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// One button or axis. The start sets RawValue; the device's next Update makes it the current
	/// Value. The control counts as pressed while its value is more than 0.5 in magnitude.
	/// </summary>
	public class InputControl
	{
		public const float PressThreshold = 0.5f;

		public float RawValue;

		float value;
		bool isPressed;
		bool wasPressedBefore;

		public float Value { get { return value; } }

		public bool IsPressed { get { return isPressed; } }

		/// <summary>Pressed in this update, not in the one before.</summary>
		public bool WasPressed { get { return isPressed && !wasPressedBefore; } }

		/// <summary>Not pressed in this update, pressed in the one before.</summary>
		public bool WasReleased { get { return !isPressed && wasPressedBefore; } }

		/// <summary>
		/// Commits RawValue; returns true when the value changed to a non-zero one (new input).
		/// </summary>
		public bool Update()
		{
			float previous = value;
			wasPressedBefore = isPressed;
			value = RawValue;
			isPressed = Mathf.Abs( value ) > PressThreshold;
			return value != previous && value != 0f;
		}
	}
}
