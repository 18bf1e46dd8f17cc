/*
 * Shared enemy brain: trigger contacts fill a watch list, PickEnemy chooses one target from it,
 * and each frame the enemy either attacks that target or patrols, turning back at ledges. Start
 * hooks the global player-death and pilot-change events, which prune the list, and the Health
 * callbacks, which record the last attacker and handle death. Aggression is rolled once and
 * decides how targets are picked. Subclasses override AttackUpdate, MoveUpdate and
 * ChooseInitialDirection and reuse the protected rigid body, audio source, shot timer and facing
 * direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyControl : MonoBehaviour
{
    public enum Aggression
    {
        Aggressive,
        Defensive
    }

    protected Rigidbody2D rigidBody;
    protected AudioSource _audioSource;
    protected Health selfHealth;
    protected SpriteShaderHelper _damageHelper;

    public Transform leftWatch;
    public Transform rightWatch;
    public float scanDist = 2f;
    public float DamageAmount = 20f;
    public float ShotTiming = .2f;
    public float ShotPushback = 1f;
    public GameObject DeathFX;

    /// <summary>
    /// Candidate targets; entries become null when their objects are destroyed, and PickEnemy
    /// clears those out.
    /// </summary>
    public List<Transform> watchedEnemies = new List<Transform>();
    public Aggression aggression;

    protected float _timeSinceLastShot;
    protected Vector2 curDirection;

    public Transform currentEnemy;
    /// <summary>
    /// Set by TakeDamage; an Aggressive enemy with several watched targets goes after this one.
    /// </summary>
    protected Transform lastHitBy;
    public float ShootRange = 10f;
    public float stopShootRange = 12f;

    public float maxMoveSpeed = 5f;
    public float moveAcceleration = 9f;

    protected virtual void Start()
    {
        // These listeners are paired with the removals in OnDestroy.
        Events.instance.AddListener<PlayerCharacterDeathEvent>(PlayerKilled);
        Events.instance.AddListener<PilotChangedEvent>(PilotChanged);
        rigidBody = transform.GetComponent<Rigidbody2D>();
        _audioSource = transform.GetComponent<AudioSource>();
        _damageHelper = transform.GetComponent<SpriteShaderHelper>();
        selfHealth = transform.GetComponent<Health>();
        selfHealth.OnDamageTaken += TakeDamage;
        selfHealth.OnDeath += OnDeath;

        // The integer overload returns 0 or 1, giving an even chance of either aggression.
        float value = UnityEngine.Random.Range(0, 2);
        if (value == 0)
        {
            aggression = Aggression.Aggressive;
        }
        else
        {
            aggression = Aggression.Defensive;
        }

        ChooseInitialDirection();
    }

    protected virtual void OnDestroy()
    {
        Events.instance.RemoveListener<PlayerCharacterDeathEvent>(PlayerKilled);
        Events.instance.RemoveListener<PilotChangedEvent>(PilotChanged);
    }

    protected virtual void ChooseInitialDirection()
    {
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            curDirection = new Vector2(1f, 0f);
        }
        else
        {
            curDirection = new Vector2(-1f, 0f);
        }
    }

    void PlayerKilled(PlayerCharacterDeathEvent e)
    {
        if (watchedEnemies.Contains(e.DeadPlayer.transform))
        {
            watchedEnemies.Remove(e.DeadPlayer.transform);
        }
    }

    void PilotChanged(PilotChangedEvent e)
    {
        if (watchedEnemies.Contains(e.NewPilotPlayerController.transform))
        {
            watchedEnemies.Remove(e.NewPilotPlayerController.transform);
        }
    }

    protected virtual void Update()
    {
        // CheckForEdge is true when no terrain lies below the leading watch point, so the patrol
        // turns around before walking off.
        if (CheckForEdge())
        {
            curDirection = -1 * curDirection;
        }

        // Defensive enemies re-check every frame and switch to whichever watched target is now
        // closer; Aggressive ones re-pick only on trigger changes.
        if (aggression == Aggression.Defensive)
        {
            PickEnemy();
        }

        if (currentEnemy)
        {
            AttackUpdate();
        }
        else
        {
            MoveUpdate();
        }
    }

    void TakeDamage(float amount, Transform enemy)
    {       
        _damageHelper.Flash(Color.white);
        lastHitBy = enemy;
    }

    void OnDeath(Transform enemy)
    {
        GameObject explode = (GameObject)Instantiate(DeathFX, transform.position, transform.rotation);
        Debug.Log(explode);
        // SpawnControl listens for this event to lower its live-enemy count.
        Events.instance.Raise(new EnemyKilledEvent(transform));
        Destroy(gameObject);
    }

    protected virtual void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer(Layers.Players) || col.gameObject.layer == LayerMask.NameToLayer("Quinjet"))
        {
            watchedEnemies.Add(col.transform);
            PickEnemy();
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        watchedEnemies.Remove(col.transform);
        // Only losing the current target forces a new choice; with none left, Update falls back to
        // patrolling.
        if (col.transform == currentEnemy)
        {
            if (watchedEnemies.Count > 0)
            {
                PickEnemy();
            }
            else
            {
                currentEnemy = null;
            }
        }
    }

    /// <summary>
    /// Result: no target for an empty list and the sole entry for one. Otherwise a Defensive enemy
    /// takes the nearest, and an Aggressive one takes the last attacker if known, else the nearest.
    /// </summary>
    protected void PickEnemy()
    {
        if (watchedEnemies.Count == 0)
        {
            currentEnemy = null;
        }
        else if (watchedEnemies.Count == 1)
        {
            currentEnemy = watchedEnemies[0];
        }
        else if (aggression == Aggression.Defensive)
        {
            for (int i = 0; i < watchedEnemies.Count; i++)
            {
                if (watchedEnemies[i] != null)
                {
                    // The current target's distance is the bar to beat, so it is kept unless
                    // another entry is strictly closer; with no current target, any entry beats
                    // infinity.
                    float curMinDist = currentEnemy != null ? Vector3.Distance(transform.position, currentEnemy.position) : Mathf.Infinity;
                    float newMinDist = Vector3.Distance(transform.position, watchedEnemies[i].position);
                    if (newMinDist < curMinDist)
                    {
                        currentEnemy = watchedEnemies[i];
                    }
                }             
                else
                {
                    // A destroyed entry is dropped and the search restarts on the shorter list, so
                    // the loop never continues over shifted indices.
                    watchedEnemies.Remove(watchedEnemies[i]);
                    PickEnemy();
                    break;
                }
            }
        }
        else if (aggression == Aggression.Aggressive)
        {
            if (lastHitBy != null)
            {
                currentEnemy = lastHitBy;
            }
            else
            {
                for (int i = 0; i < watchedEnemies.Count; i++)
                {
                    if (watchedEnemies[i] != null)
                    {
                        float curMinDist = currentEnemy != null ? Vector3.Distance(transform.position, currentEnemy.position) : Mathf.Infinity;
                        float newMinDist = Vector3.Distance(transform.position, watchedEnemies[i].position);
                        if (newMinDist < curMinDist)
                        {
                            currentEnemy = watchedEnemies[i];
                        }
                    }
                    else
                    {
                        watchedEnemies.Remove(watchedEnemies[i]);
                        PickEnemy();
                        break;
                    }
                }
            }
        }
    }

    bool CheckForEdge()
    {
        RaycastHit2D hit;
        // Facing left or standing still uses the left watch point. The ray goes straight down for
        // scanDist units and checks terrain only.
        if (curDirection.x <= 0f)
        {
            hit = Physics2D.Raycast(leftWatch.position, new Vector2(0f, -1f), scanDist, LayerMask.GetMask(Layers.Terrain));
        }
        else
        {
            hit = Physics2D.Raycast(rightWatch.position, new Vector2(0f, -1f), scanDist, LayerMask.GetMask(Layers.Terrain));
        }
        if (hit.collider == null)
        {
            return true;
        }
        return false;
    }

    protected virtual void MoveUpdate()
    {
        // Below top speed the enemy gains moveAcceleration per second. For example, heading right
        // at 4.9 with max 5 it adds 9 times deltaTime; once at or past 5, the else branch pins it
        // to exactly 5.
        if (curDirection.x > 0 && rigidBody.velocity.x < maxMoveSpeed * curDirection.x)
        {
            rigidBody.velocity += new Vector2(curDirection.x * moveAcceleration * Time.deltaTime, 0f);
        }
        else if (curDirection.x < 0 && rigidBody.velocity.x > maxMoveSpeed * curDirection.x)
        {
            rigidBody.velocity += new Vector2(curDirection.x * moveAcceleration * Time.deltaTime, 0f);
        }
        else
        {
            rigidBody.velocity = new Vector2(curDirection.x * maxMoveSpeed, rigidBody.velocity.y);
        }
    }

    protected virtual void AttackUpdate()
    {
        // The edge is checked on the target's side, whichever way the patrol last faced.
        curDirection = new Vector2(currentEnemy.position.x < transform.position.x ? -1f : 1f, 0f);
        if (CheckForEdge())
        {
            // At a ledge on the target's side, horizontal motion stops but vertical velocity is
            // kept.
            rigidBody.velocity = new Vector2(0f, rigidBody.velocity.y);
        }
        else
        {
            // Speed follows the x share of the unit direction: a target offset of (3, 4) gives 0.6
            // times maxMoveSpeed, which is 3 with the default 5.
            rigidBody.velocity = new Vector2((currentEnemy.position - transform.position).normalized.x * maxMoveSpeed, rigidBody.velocity.y);
        }
    }
}
