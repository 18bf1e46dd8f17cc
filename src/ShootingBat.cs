using System;
using UnityEngine;

/// <summary>
/// Flying enemy. It hovers around a float point and drifts sideways. Its Update skips the edge flip
/// and the per-frame re-pick, so targets change only via triggers.
/// </summary>
public class ShootingBat : EnemyControl
{
    public float Speed = 10;
    public float Acceleration = 15;
    public float Friction = 5;
	public float maxDriftTime = 8f;

    public GameObject BulletPrefab;
	public GameObject ShotFX;
    public AudioClip ShootSound;
    public float ShotSpeed = 10f;
    public float BulletSpawnSpacing = 1f;
    public float FloatRadius = 1f;

	float driftTime;
	float startDrift;
	bool movingLeft;

    /// <summary>
    /// Stays at the origin unless FloatPosition is set before the first Update.
    /// </summary>
    Vector3 _floatPosition;
    bool reachedPoint;

	protected override void Start ()
	{
		base.Start();

		//calculate a random drift direction and a time until we switch
		driftTime = UnityEngine.Random.Range(maxDriftTime/2,maxDriftTime);
		if(UnityEngine.Random.Range(0,2) == 0)
		{
			movingLeft = true;
		}
		else
		{
			movingLeft = false;
		}
	}

    /// <summary>
    /// Left empty so curDirection stays zero; ground patrolling doesn't apply.
    /// </summary>
    protected override void ChooseInitialDirection()
    {
    }

    protected override void Update()
    {
        if (currentEnemy)
        {
            AttackUpdate();
        }
        else
        {
            MoveUpdate();
        }
    }

    protected override void MoveUpdate()
    {
        //seek a direction that moves us toward our target float point, with small amounts of noise
        var offsetX = _floatPosition.x + FloatRadius * Mathf.Cos(Time.unscaledTime);
        var offsetY = _floatPosition.y + FloatRadius * Mathf.Sin(Time.unscaledTime);
        var targetPos = new Vector3(offsetX, offsetY, transform.position.z);
        // Physics velocity from move and the direct transform shifts below are both applied each
        // frame.
        move((targetPos - transform.position).normalized);
        if (reachedPoint) {
            if (startDrift + driftTime <= Time.time) {
                movingLeft = !movingLeft;
                startDrift = Time.time;
            }

            if (movingLeft) {
                transform.position -= new Vector3(1, 0, 0) * maxMoveSpeed * Time.deltaTime;
            } else {
                transform.position += new Vector3(1, 0, 0) * maxMoveSpeed * Time.deltaTime;
            }
        } else {
            //move to the float point and start drifting once we get there
            var dist = Vector3.Distance(transform.position, _floatPosition);

            // Within 0.1 units counts as arrived. reachedPoint is never cleared here, so
            // afterwards the bat only drifts.
            if(dist <= .1) {
                reachedPoint = true;
                startDrift = Time.time;
            } else {
                transform.position += (_floatPosition - transform.position).normalized * maxMoveSpeed * Time.deltaTime;
            }
        }
    }

    protected override void AttackUpdate()
    {
        Vector3 direction = currentEnemy.transform.position - transform.position;
        float distance = Vector3.Distance(transform.position, currentEnemy.transform.position);
        // Inside ShootRange it hovers, with friction only, while firing. stopShootRange plays no
        // part here.
        if (distance <= ShootRange)
        {
            move(Vector2.zero);
            update_shoot(direction);
        }
        else
        {
            // ClampMagnitude caps speed at Speed.
            move(direction.normalized);
        }
    }

    void move(Vector2 normalizedDirection)
    {
        // Apply our friction to counteract our current velocity
        Vector2 friction = -rigidBody.velocity * Friction * Time.deltaTime;

        // What would our velocity be after friction?
        Vector2 velocityAfterFriction = rigidBody.velocity + friction;

        // Apply acceleration to the direction we want to move
        Vector2 moveAcceleration = normalizedDirection * Acceleration * Time.deltaTime;

        // Clamp our velocity to our maximum speed
        velocityAfterFriction = Vector2.ClampMagnitude(velocityAfterFriction + moveAcceleration, Speed);

        // And finally set our new velocity
        rigidBody.velocity = velocityAfterFriction;
    }

    void update_shoot(Vector2 direction)
    {
        _timeSinceLastShot += Time.deltaTime;
        if (_timeSinceLastShot >= ShotTiming)
        {
            _timeSinceLastShot = 0f;

            Vector3 spawnPoint = transform.position + (Vector3)direction.normalized * BulletSpawnSpacing;

			// Spread only rotates counterclockwise about z, between 0 and 15 degrees.
			var adjustedDir = Quaternion.AngleAxis(UnityEngine.Random.Range(0f,15f), new Vector3(0,0,1)) * direction;

            var fb = (GameObject)Instantiate(BulletPrefab, spawnPoint, Quaternion.identity);
            var bullet = fb.GetComponent<Bullet>();
            bullet.Fire(transform, ShotSpeed, adjustedDir);

            Instantiate(ShotFX, spawnPoint, Quaternion.identity);
            _audioSource.PlayOneShot(ShootSound);
        }
    }

    /// <summary>
    /// SpawnControl sets this right after Instantiate, before Start and the first Update run.
    /// </summary>
    public Vector3 FloatPosition { set { _floatPosition = value; } }
}
