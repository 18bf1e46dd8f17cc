using UnityEngine;

/// <summary>
/// The AATurret's bullet; it behaves as a plain Bullet.
/// </summary>
public class AATurretBullet : Bullet
{
}
