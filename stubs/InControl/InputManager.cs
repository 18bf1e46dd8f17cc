// A small stand-in replacement for the InControl input library, written from its callers in src/.
using System.Collections.Generic;

namespace InControl
{
	/// <summary>
	/// Holds the attached devices and updates them. ActiveDevice is the device that last got new
	/// input (the first in Devices when several get it in the same update); while no device in
	/// Devices has had input it is the first attached one, and with no devices it is a device with
	/// nothing pressed.
	/// </summary>
	public static class InputManager
	{
		public static List<InputDevice> Devices = new List<InputDevice>();

		static InputDevice activeDevice;
		static readonly InputDevice nullDevice = new InputDevice();

		public static InputDevice ActiveDevice
		{
			get
			{
				if (Devices == null || Devices.Count == 0)
				{
					return nullDevice;
				}
				return Devices.Contains( activeDevice ) ? activeDevice : Devices[0];
			}
		}

		public static void AttachDevice( InputDevice inputDevice )
		{
			if (inputDevice != null && !Devices.Contains( inputDevice ))
			{
				Devices.Add( inputDevice );
			}
		}

		public static void Update()
		{
			InputDevice newActive = null;
			foreach (InputDevice device in Devices.ToArray())
			{
				if (device.Update() && newActive == null)
				{
					newActive = device;
				}
			}
			if (newActive != null)
			{
				activeDevice = newActive;
			}
		}
	}
}
