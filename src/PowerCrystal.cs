/*
 * Collectible that, when used, credits the using player, notifies listeners such as a
 * FloatingIsland holding it, and then destroys itself.
 */
using System;
using UnityEngine;

public class PowerCrystal : MonoBehaviour, IUsable
{
    public event Action<PowerCrystal> OnCrystalCollected;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Use(PlayerController usingCharacter)
    {
        usingCharacter.collectCrystal();
        if (OnCrystalCollected != null) {
            OnCrystalCollected.Invoke(this);
        }
        Destroy(gameObject);
    }
}
