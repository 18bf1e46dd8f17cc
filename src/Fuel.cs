using UnityEngine;

/// <summary>
/// Starts full in Awake; a request for more fuel than is left takes nothing.
/// </summary>
public class Fuel : MonoBehaviour
{
    public float MaxFuel = 100f;

    private float _currentFuel;

    public float CurrentFuel { get { return _currentFuel; } }

    void Awake()
    {
        _currentFuel = MaxFuel;
    }

    public bool ConsumeFuel(float amount)
    {
        if (_currentFuel < amount)
        {
            return false;
        }
        _currentFuel -= amount;
        return true;
    }

    public void RechargeFuel()
    {
        _currentFuel = MaxFuel;
    }
}
