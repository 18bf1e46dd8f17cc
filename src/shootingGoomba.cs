/*
 * An enemy that halts and fires bullets at currentEnemy. It starts shooting once within
 * ShootRange, keeps shooting while within stopShootRange, and otherwise falls back to the base
 * attack behavior.
 */
using UnityEngine;

public class shootingGoomba : EnemyControl {
	public GameObject BulletPrefab;
	public GameObject ShotFX;

	public AudioClip ShootSound;

	public float ShotSpeed = 10f;

	public float BulletSpawnSpacing = 1f;

	private bool isShooting;

	protected override void AttackUpdate () {
		Vector3 shootPoint = currentEnemy.position - transform.position;
		float distance = Vector2.Distance (transform.position, currentEnemy.position);
		if (distance <= ShootRange){
			isShooting = true;
		}
		if (isShooting && distance <= stopShootRange) {
			// Only horizontal motion is stopped; the vertical velocity is kept.
			rigidBody.velocity = new Vector2 (0,rigidBody.velocity.y);
			update_shoot(shootPoint);
		} else {
			isShooting = false;
			base.AttackUpdate ();
		}
	}

	void update_shoot(Vector2 direction) {
		_timeSinceLastShot += Time.deltaTime;
		// Fires one shot per ShotTiming seconds; for example, 0.5 gives two shots a second.
		if (_timeSinceLastShot >= ShotTiming) {
			_timeSinceLastShot = 0f;

			// The bullet starts BulletSpawnSpacing units from this object's position along the aim
			// direction.
			Vector3 bulletStart = transform.position + (Vector3)direction.normalized * BulletSpawnSpacing;

			GameObject newBullet = (GameObject)Instantiate(BulletPrefab, bulletStart, Quaternion.identity);
			Bullet newBulletScript = newBullet.GetComponent<Bullet> ();
			newBulletScript.Fire (transform, ShotSpeed, direction);

			Instantiate (ShotFX, bulletStart, Quaternion.identity);

			_audioSource.PlayOneShot (ShootSound);
		}
	}
}
