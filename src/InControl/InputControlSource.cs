/*
 * Reads a control's float value and bool state from a given input device.
 */
namespace InControl
{
	public interface InputControlSource
	{
		float GetValue( InputDevice inputDevice );
		
		bool GetState( InputDevice inputDevice );
	}
}
