/*
 * Ground enemy with hitscan attacks. Instead of spawning a bullet, it plays the shot effect and
 * sound and applies DamageAmount directly to the target's Health, if the target has one.
 */
using UnityEngine;

public class Goomba : EnemyControl
{
    public GameObject ShotFX;
    public AudioClip ShootSound;
    public float BulletSpawnSpacing = 1f;

    bool isShooting = false;

    protected override void AttackUpdate()
    {
        float distance = Vector2.Distance(transform.position, currentEnemy.position);
        if (distance <= ShootRange)
        {
            isShooting = true;
        }

        _timeSinceLastShot += Time.deltaTime;
        // On frames where the cooldown has not elapsed, the else branch runs: it clears isShooting
        // and chases. Each shot therefore needs the target back within ShootRange.
        if (isShooting && distance <= stopShootRange && _timeSinceLastShot >= ShotTiming)
        {
            _timeSinceLastShot = 0f;
            rigidBody.velocity = new Vector2(0f, rigidBody.velocity.y);

            var direction = currentEnemy.position - transform.position;
            Vector3 spawnPoint = transform.position + direction.normalized * BulletSpawnSpacing;

            Instantiate(ShotFX, spawnPoint, Quaternion.identity);
            _audioSource.PlayOneShot(ShootSound);

            Health enemyHealth = currentEnemy.GetComponent<Health>();
            if (enemyHealth != null)
            {
                enemyHealth.TakeDamage(DamageAmount, transform);
            }
            
        }
        else
        {
            isShooting = false;
            base.AttackUpdate();
        }
    }
}
