// A small stand-in replacement for the InControl input library, written from its callers in src/.
using System.Collections.Generic;

namespace InControl
{
	/// <summary>
	/// Holds the attached devices and updates them. ActiveDevice is the device that last got new
	/// input (the first in Devices when several get it in the same update); while there is none, or
	/// it was removed from Devices, it is a device with nothing pressed.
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
				if (activeDevice == null || Devices == null || !Devices.Contains( activeDevice ))
				{
					return nullDevice;
				}
				return activeDevice;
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
