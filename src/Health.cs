using System;
using UnityEngine;

/// <summary>
/// Starts full in Awake. OnDeath is raised once, when health reaches zero; damage after death is
/// ignored.
/// </summary>
public class Health : MonoBehaviour
{
    public float MaxHealth = 100f;

    public event Action<float, Transform> OnDamageTaken;
    public event Action<Transform> OnDeath;

    private float _currentHealth;
    private bool _isDead = false;

    public float CurrentHealth { get { return _currentHealth; } }

    void Awake()
    {
        _currentHealth = MaxHealth;
    }

    public void TakeDamage(float amount, Transform culprit)
    {
        if (_isDead)
        {
            return;
        }
        _currentHealth = Mathf.Max(_currentHealth - amount, 0f);
        if (OnDamageTaken != null)
        {
            OnDamageTaken(amount, culprit);
        }
        if (_currentHealth <= 0f)
        {
            _isDead = true;
            if (OnDeath != null)
            {
                OnDeath(culprit);
            }
        }
    }
}
