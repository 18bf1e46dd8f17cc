// A small stand-in replacement for the InControl input library, written from its callers in src/.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// A gamepad. Its controls hold what the start last set until Update commits it.
	/// LeftStickX follows the left stick's x and is not set on its own.
	/// </summary>
	public class InputDevice
	{
		public TwoAxisInputControl LeftStick { get; private set; }
		public TwoAxisInputControl RightStick { get; private set; }
		public InputControl LeftStickX { get; private set; }
		public InputControl Action1 { get; private set; }
		public InputControl Action2 { get; private set; }
		public InputControl Action3 { get; private set; }
		public InputControl Action4 { get; private set; }
		public InputControl LeftBumper { get; private set; }
		public InputControl RightBumper { get; private set; }
		public InputControl LeftTrigger { get; private set; }
		public InputControl RightTrigger { get; private set; }
		public InputControl DPadUp { get; private set; }

		public InputDevice()
		{
			LeftStick = new TwoAxisInputControl();
			RightStick = new TwoAxisInputControl();
			LeftStickX = new InputControl();
			Action1 = new InputControl();
			Action2 = new InputControl();
			Action3 = new InputControl();
			Action4 = new InputControl();
			LeftBumper = new InputControl();
			RightBumper = new InputControl();
			LeftTrigger = new InputControl();
			RightTrigger = new InputControl();
			DPadUp = new InputControl();
		}

		/// <summary>
		/// Commits the raw state of every control; returns true when any control got new input
		/// (changed to a non-zero value).
		/// </summary>
		public bool Update()
		{
			bool hadInput = false;
			hadInput |= LeftStick.Update();
			hadInput |= RightStick.Update();
			LeftStickX.RawValue = LeftStick.Vector.x;
			LeftStickX.Update();
			hadInput |= Action1.Update();
			hadInput |= Action2.Update();
			hadInput |= Action3.Update();
			hadInput |= Action4.Update();
			hadInput |= LeftBumper.Update();
			hadInput |= RightBumper.Update();
			hadInput |= LeftTrigger.Update();
			hadInput |= RightTrigger.Update();
			hadInput |= DPadUp.Update();
			return hadInput;
		}
	}
}
