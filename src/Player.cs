using System;
using UnityEngine;
using InControl;

/// <summary>
/// One joined player: their device and colour. Outlives the characters it controls.
/// </summary>
public class Player : MonoBehaviour
{
    public InputDevice InputDevice;
    public Color playerColour;

    public event Action<Player> OnUseButtonPressed;

    void Update()
    {
        if (InputDevice.Action4.WasPressed && OnUseButtonPressed != null)
        {
            OnUseButtonPressed(this);
        }
    }
}
