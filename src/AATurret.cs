/*
 * Turret variant that takes targets only from colliders on the "Quinjet" layer. While terrain does
 * not block the view, it swings its barrel toward the target and fires bullets on the base class's
 * shared cooldown. Firing runs inside a range band; outside it, the inherited ground chase takes
 * over.
 */
using UnityEngine;

public class AATurret : EnemyControl
{
    public Transform turretBarrel;
    public Transform bulletSpawnPoint;
    public float rotateSpeed = 5f;
    public GameObject BulletPrefab;
    public GameObject ShotFX;
    public AudioClip ShootSound;
    public float ShotSpeed = 10f;
    public float BulletSpawnSpacing = 1f;

    bool isShooting = false;

    protected override void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Quinjet"))
        {
            watchedEnemies.Add(col.transform);
            PickEnemy();
        }
    }

    protected override void AttackUpdate()
    {
        Vector3 direction = currentEnemy.position - transform.position;
        float distance = Vector2.Distance(transform.position, currentEnemy.position);
        if (distance <= ShootRange)
        {
            isShooting = true;
        }

        // Range band with the defaults 10 and 12: a target at 11 is chased if firing had not
        // begun, but it stays under fire if it had already come within 10.
        if (isShooting && distance <= stopShootRange)
        {
            var hit = Physics2D.Raycast(bulletSpawnPoint.position, currentEnemy.position - transform.position, distance, LayerMask.GetMask(Layers.Terrain));
            // When terrain blocks the view, this frame does nothing. The turret neither aims,
            // moves nor shoots, and isShooting stays on.
            if(hit.collider == null) {
                var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                var q = Quaternion.AngleAxis(angle, Vector3.forward);
                turretBarrel.rotation = q;
                rigidBody.velocity = Vector2.zero;
                update_shoot(direction);
            }
        }
        else
        {
            isShooting = false;
            base.AttackUpdate();
        }
    }


    void update_shoot(Vector2 direction)
    {
        _timeSinceLastShot += Time.deltaTime;
        if (_timeSinceLastShot >= ShotTiming)
        {
            _timeSinceLastShot = 0f;

            // Bullets start BulletSpawnSpacing units past bulletSpawnPoint along the aim
            // direction.
            Vector3 spawnPoint = bulletSpawnPoint.position + (Vector3)direction.normalized * BulletSpawnSpacing;

            var fb = (GameObject)Instantiate(BulletPrefab, spawnPoint, Quaternion.identity);
            var bullet = fb.GetComponent<AATurretBullet>();
            bullet.Fire(transform, ShotSpeed, direction);

            Instantiate(ShotFX, spawnPoint, Quaternion.identity);
            _audioSource.PlayOneShot(ShootSound);
        }
    }
}
