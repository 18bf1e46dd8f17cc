/*
 * Ground turret that, once its target is inside ShootRange, stops, aims its barrel and fires
 * bullets on the shared cooldown until the target passes stopShootRange; outside that band it uses
 * the inherited chase. Unlike AATurret, it has no terrain line-of-sight check and spawns bullets
 * from its own centre.
 */
using UnityEngine;

public class Turret : EnemyControl
{
    public Transform turretBarrel;
    public float rotateSpeed = 5f;
    public GameObject BulletPrefab;
    public GameObject ShotFX;
    public AudioClip ShootSound;
    public float ShotSpeed = 10f;
    public float BulletSpawnSpacing = 1f;

    bool isShooting = false;

    protected override void AttackUpdate()
    {        
        Vector3 direction = currentEnemy.position - transform.position;
        float distance = Vector2.Distance(transform.position, currentEnemy.position);
        if(distance <= ShootRange)
        {
            isShooting = true;
        }

        if (isShooting && distance <= stopShootRange)
        {
            // Atan2 gives the angle from the +x axis, so a target straight above yields 90 degrees
            // about the z axis.
            var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            var q = Quaternion.AngleAxis(angle, Vector3.forward);
            turretBarrel.rotation = q;

            rigidBody.velocity = Vector2.zero;

            update_shoot(direction);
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

            Vector3 spawnPoint = transform.position + (Vector3)direction.normalized * BulletSpawnSpacing;

            var fb = (GameObject)Instantiate(BulletPrefab, spawnPoint, Quaternion.identity);
            var bullet = fb.GetComponent<Bullet>();
            bullet.Fire(transform, ShotSpeed, direction);

            Instantiate(ShotFX, spawnPoint, Quaternion.identity);
            _audioSource.PlayOneShot(ShootSound);
        }
    }
}
