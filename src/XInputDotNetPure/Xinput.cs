/*
 * Gamepad button states, dead-zone modes and the four controller player slots.
 */
namespace XInputDotNetPure
{
    public enum ButtonState
    {
        Pressed, Released
    }


    public enum GamePadDeadZone
    {
        Circular,
        IndependentAxes,
        None
    }

    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

}
