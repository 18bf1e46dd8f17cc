/*
 * Drives one on-foot player character. Each frame Update runs fixed stages that share _xSpeed and
 * _vSpeed: input is read, horizontal movement is derived from the physics velocity, the jetpack
 * sets or replaces vertical speed, the ground check may add a bounce, and shooting adds pushback.
 * The result is written to the Rigidbody2D at the end of the frame. Holding the jet button charges
 * the jetpack using fuel, and releasing it launches with strength proportional to the charge.
 * SetPlayer must bind an input device before any input is read. The use button hands the character
 * to the nearest IUsable, such as the QuinJet.
 */
using SP;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InControl;

public class PlayerController : MonoBehaviour {

    public bool DEBUG;
    public float stunDuration = 1f;
    private bool isStunned;
    private float stunTimeRemaining;
    public float MaxSpeed = 5.0f;
    public float Acceleration = 10.0f;
    public float AirFriction = 2.0f;
    public float GroundFriction = 5.0f;
    public float JumpAcceleration = 5.0f;
    public float BounceHeight = 200.0f;
    public float Gravity = 2.0f;
    public float JetChargeTime = 0.5f;
    public float HorzJetForce = 20.0f;
    public float VertJetForce = 10.0f;
    public float JetFuelUsedPerFrame = 2f;
    public float MassWithCrystal = 300;
    public float MinFallSpdThreshold = 1.0f;
    public float MaxFallSpdThreshold = 5.0f;
    public float BulletSpeed = 20f;
    public float ShotTiming = 0.2f;
    public float ShotPushback = 1.0f;
    public float ShotFXSpawnSpacing = 1.2f;

    public AudioClip JumpSound;
    public AudioClip BounceSound;

    public bool _isGrounded = true;

    public GameObject BulletPrefab;
    public GameObject ShotFX;
    public AudioClip ShootSound;

    public bool _hasCrystal = false;

    //visuals
    public float useableRadius = 2;

    //for input
    private bool _startJump = false;
    private bool _chargeJetpack = false;
    private bool _fireJetpack = false;
    private bool _shoot = false;
    private Vector2 _playerMoveInput = Vector2.zero;
    private Vector2 _lastInput = Vector2.zero;

    private Rigidbody2D _rigidbody = null;
    private Collider2D _collider = null;
    private AudioSource _audioSource = null;
    private Transform _spriteTransform = null;
    private Health _health = null;
    private SpriteShaderHelper _damageHelper = null;
    private Fuel _fuel = null;
    private float _defaultMass = 0f;

    private float _jumpVelocity = 0f;
    private float _jetCharge = 0f;
    private float _vSpeed = 0f;
    private float _xSpeed = 0f;
    private float _halfsize = 0;

    private GoTween _resetAllTween;

    //animation
    private GoTweenChain _jumpChain;

    //ShotFX
    private float _timeSinceShot = 0f;

    private Player _player;

    public Player Player { get { return _player; } }

    public bool Grounded { get { return _isGrounded; } }
    /// <summary>
    /// Lies between 0 and 1 because charging clamps _jetCharge to JetChargeTime; e.g. 0.25 s
    /// charged with JetChargeTime 0.5 gives 0.5.
    /// </summary>
    public float jetPercentage { get { return this._jetCharge / JetChargeTime; } }

    InputDevice _device;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Draws the same box that update_isGrounded casts, so the two must be changed together.
        Gizmos.DrawWireCube(transform.position + new Vector3(0, -_halfsize - 0.35f, 0), new Vector3(_halfsize * 2, 0.4f, 1));
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, useableRadius);
    }

    // Use this for initialization
    void Start() {
        // Start expects Rigidbody2D, Collider2D, AudioSource, Health and Fuel on this object, and
        // a SpriteRenderer and SpriteShaderHelper on a child.
        _rigidbody = transform.GetComponent<Rigidbody2D>();
        _collider = transform.GetComponent<Collider2D>();
        _audioSource = transform.GetComponent<AudioSource>();
        _spriteTransform = transform.GetComponentInChildren<SpriteRenderer>().transform;
        _health = transform.GetComponent<Health>();
        _damageHelper = transform.GetComponentInChildren<SpriteShaderHelper>();
        _fuel = transform.GetComponent<Fuel>();

        _health.OnDeath += OnDeath;
        _health.OnDamageTaken += OnDamage;

        _lastInput = Vector2.zero;
        // Aim starts pointing right, so a shot fired before any input still has a direction.
        _lastInput.x = 1f;
        // Half the collider's height puts the ground box below the feet: its centre is 0.35 under
        // the bottom and it is 0.4 tall, so it covers 0.15 to 0.55 below.
        _halfsize = _collider.bounds.extents.y;

        // Snaps the sprite back to its neutral rotation and scale over 0.05 s and is appended
        // whenever an animation chain is cut short.
        this._resetAllTween = new GoTween(this._spriteTransform, 0.05f, new GoTweenConfig().rotation(Quaternion.identity, false).scale(Vector3.one, false));

    }

    /// <summary>
    /// Until this runs _device is null, so process_input reads nothing and the character gets no
    /// input.
    /// </summary>
    public void SetPlayer(Player player)
    {
        this._player = player;
        this._device = player.InputDevice;
        GetComponentInChildren<SpriteRenderer>().color = player.playerColour;
    }

    // Update is called once per frame
    void Update () {
        // Order matters: update_movement reads the physics velocity before the write below
        // overwrites it, and the later stages add bounce and pushback on top of the jetpack's
        // vertical speed.
        update_stunned();
        process_input();
        update_movement();
        update_jetpack();
        update_isGrounded();
        update_shooting();

        _rigidbody.velocity = new Vector2(_xSpeed, _vSpeed);

        if (DEBUG && _player.InputDevice.DPadUp.WasPressed)
        {
            GetComponent<Health>().TakeDamage(100000000f, transform);
        }
    }

    void update_movement()
    {
        // Friction removes a share of the current speed each frame; e.g. vx 4, GroundFriction 5,
        // dt 0.02 gives -0.4, leaving 3.6.
        float horzForceWhichShouldBeApplied = (-_rigidbody.velocity.x) * (_isGrounded ? GroundFriction : AirFriction) * Time.deltaTime;
        _xSpeed = _rigidbody.velocity.x + horzForceWhichShouldBeApplied;

        float appliedAccel = _playerMoveInput.x * Acceleration * Time.deltaTime;
        // The cap applies only when the input pushes in the direction the character is already
        // moving. It trims the acceleration so speed lands exactly on MaxSpeed, or to 0 if speed
        // is already beyond it; e.g. xSpeed 4.9, accel 0.2, MaxSpeed 5 gives 0.1. Braking input is
        // never capped.
        if (_xSpeed + appliedAccel < -MaxSpeed && _xSpeed * (appliedAccel) > 0)
        {
            appliedAccel = Mathf.Min(0, -MaxSpeed - _xSpeed);
        }

        if (_xSpeed + appliedAccel > MaxSpeed && _xSpeed * (appliedAccel) > 0)
        {
            appliedAccel = Mathf.Max(0, MaxSpeed - _xSpeed);
        }
        _xSpeed += appliedAccel;
    }

    void update_jump()
    {
        if (_startJump)
        {
            _jumpVelocity = JumpAcceleration;
            this._startJump = false;
            this._isGrounded = false;
            play_jump_animation();
            this._audioSource.PlayOneShot(this.JumpSound);
        }
        // Vertical speed is jump velocity times deltaTime, and Gravity is then subtracted once per
        // call, independent of deltaTime.
        _vSpeed = (_jumpVelocity) * Time.deltaTime;

        _jumpVelocity -= Gravity;
    }

    void update_jetpack()
    {
        // Starts from the physics vertical velocity, so falling continues unchanged unless the jet
        // fires this frame.
        _vSpeed = _rigidbody.velocity.y;
        if (_fireJetpack)
        {
            // Replaces the horizontal speed from update_movement; e.g. full input, half charge and
            // HorzJetForce 20 give 10.
            _xSpeed = _playerMoveInput.x * this.jetPercentage * HorzJetForce;

            // On the ground, downward input is clamped to 0 so the jet cannot push into the floor.
            // With no input at all it fires straight up.
            float verticalJetInput = _isGrounded ? Mathf.Max(_playerMoveInput.y, 0) : _playerMoveInput.y;
            if (_playerMoveInput == Vector2.zero)
            {
                verticalJetInput = 1f;
            }
            _vSpeed = verticalJetInput * this.jetPercentage * VertJetForce;

            if (_isGrounded)
            {
                // A grounded launch gets JumpAcceleration on top of the jet thrust.
                _vSpeed += JumpAcceleration;
            }
            this._startJump = false;
            this._isGrounded = false;
            this.play_jump_animation();
            this._audioSource.PlayOneShot(this.JumpSound);

            foreach (ParticleSystem p in this.GetComponentsInChildren<ParticleSystem>())
            {
                // Systems with an emission rate of 0 get one burst that scales with the charge
                // above half: count = maxParticles * max(p - 0.5, 0) * 2; e.g. p 0.75 with 100 max
                // emits 50, and p 0.5 or less emits none.
                if (p.emissionRate == 0)
                {
                    p.Emit((int)(p.maxParticles * Mathf.Max(this.jetPercentage - 0.5f, 0)*2));
                }
                else
                {
                    p.Play();
                }
            }
            // Clearing both values makes each release fire only once, and the next launch needs a
            // fresh charge.
            this._jetCharge = 0f;
            this._fireJetpack = false;
        }
        else if (_chargeJetpack && (_jetCharge < JetChargeTime) && _fuel.ConsumeFuel(JetFuelUsedPerFrame))
        {
            _jetCharge = Mathf.Min(_jetCharge + Time.deltaTime, JetChargeTime);
        }
    }

    void update_isGrounded()
    {
        // A cast distance of 0 makes this an overlap test of the box under the feet.
        RaycastHit2D hit = Physics2D.BoxCast(transform.position + new Vector3(0,-_halfsize - 0.35f,0), new Vector2(_halfsize * 2, 0.4f), 0, Vector2.down, 0);

        if (hit.collider != null)
        {
            if (!hit.collider.isTrigger)
            {
                // Standing on terrain or the jet refills fuel, but not while the jet button is
                // held, so charging cannot be paid for by standing still.
                if (hit.collider.tag == Tags.Terrain || hit.collider.tag == Tags.QuinJet)
                {
                    _isGrounded = true;
                    if (!_chargeJetpack)
                    {
                        _fuel.RechargeFuel();
                    }
                }

                // Landing on an enemy deals its full MaxHealth as damage and bounces. BounceHeight
                // is added after the jetpack stage, so it reaches this frame's velocity.
                if (hit.collider.tag == Tags.Enemy || hit.collider.gameObject.layer == LayerMask.NameToLayer(Layers.Enemies))
                {
                    Health health = hit.collider.GetComponent<Health>();
                    if (health != null)
                    {
                        health.TakeDamage(health.MaxHealth, transform);
                    }
                    // The bounce sound restarts only if a different clip is loaded or nothing is
                    // playing, so repeated bounces don't cut it off.
                    if (this._audioSource.clip != BounceSound || this._audioSource.isPlaying == false)
                    {
                        this._audioSource.clip = BounceSound;
                        this._audioSource.Play();
                    }
                    this.play_jump_animation();
                    _vSpeed += BounceHeight;
                    this._isGrounded = false;
                }
            }
        } else {
            // A hit on a trigger collider falls through both branches and leaves _isGrounded as it
            // was.
            _isGrounded = false;
        }
    }

    void update_shooting()
    {
        if (_shoot)
        {
            _timeSinceShot += Time.deltaTime;
            if (_timeSinceShot >= ShotTiming)
            {
                this.shoot_bullet();
                _timeSinceShot = 0;

                // Each fired shot raises a camera shake event.
                Events.instance.Raise(new CameraShakeEvent(1f, 0.35f, false));
            }
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.collider.tag == Tags.Terrain)
        {
            // A fall gives a negative relative y velocity. Past MaxFallSpdThreshold the landing
            // plays the full squash. Between the two thresholds the squash is ((-vy) - min) / max;
            // e.g. vy -3, min 1, max 5 gives 0.4.
            if (col.relativeVelocity.y < -MaxFallSpdThreshold)
            {
                this.play_land_animation(1);

                print("Dead from fall");
            }
            else if (col.relativeVelocity.y < -MinFallSpdThreshold)
            {
                this.play_land_animation((-col.relativeVelocity.y - MinFallSpdThreshold)/MaxFallSpdThreshold);

                print("Stunned from fall");

                _damageHelper.Flash(Color.white);
            }
        }
    }

    void shoot_bullet()
    {
        // The bullet spawns ShotFXSpawnSpacing along the aim. The spread is 0 to 15 degrees and
        // only rotates counter-clockwise about z.
        Vector3 bulletSpawnPos = transform.position + (Vector3)_lastInput * this.ShotFXSpawnSpacing;
        Vector3 shotFXDirection = Quaternion.AngleAxis(Random.Range(0f,15f), new Vector3(0,0,1)) * _lastInput;
        GameObject shotObj = (GameObject)Instantiate(BulletPrefab, bulletSpawnPos, Quaternion.identity);
        Bullet shot = shotObj.GetComponent<Bullet>();
        shot.Fire(transform, BulletSpeed, shotFXDirection);
        GameObject.Instantiate(this.ShotFX, bulletSpawnPos, Quaternion.identity);
        this._audioSource.PlayOneShot(this.ShootSound);

        // Pushback is added against the aim direction, the opposite sign to the shot.
        _vSpeed -= ShotPushback * _lastInput.y;
        _xSpeed -= ShotPushback * _lastInput.x;
    }

    void play_jump_animation()
    {
        // A running chain is forced to its end state and destroyed before the new one starts, so
        // two chains never scale the sprite at once.
        if (this._jumpChain != null)
        {
            this._jumpChain.complete();
            this._jumpChain.destroy();
            this._jumpChain.append(_resetAllTween);
        }

        // Squashes the width to 0.75 over 0.35 s, then eases back to normal over 0.5 s.
        var t1 = new GoTween(this._spriteTransform, 0.35f, new GoTweenConfig().scale(new Vector3(0.75f, 1, 1)));
        t1.easeType = GoEaseType.BackOut;
        var t2 = new GoTween(this._spriteTransform, 0.5f, new GoTweenConfig().scale(Vector3.one));
        t2.easeType = GoEaseType.BackOut;

        this._jumpChain = new GoTweenChain();
        this._jumpChain.append(t1).append(t2);
        this._jumpChain.play();

    }

    void play_land_animation(float forcePercentage)
    {
        if (this._jumpChain != null)
        {
            this._jumpChain.complete();
            this._jumpChain.destroy();
            this._jumpChain.append(_resetAllTween);
        }

        // The squash grows with force; e.g. 1 gives scale (1.5, 0.4) and 0.4 gives (1.2, 0.76).
        var t1 = new GoTween(this._spriteTransform, 0.3f, new GoTweenConfig().scale(new Vector3(1+0.5f * forcePercentage, 1 - forcePercentage * 0.6f, 1)));
        t1.easeType = GoEaseType.BackOut;
        var t2 = new GoTween(this._spriteTransform, 0.2f, new GoTweenConfig().scale(new Vector3(1, 1, 1)));
        t2.easeType = GoEaseType.BackOut;

        this._jumpChain = new GoTweenChain();
        this._jumpChain.append(t1).append(t2);
        this._jumpChain.play();

    }

    void play_charge_animation()
    {
        if (this._jumpChain != null)
        {
            this._jumpChain.complete();
            this._jumpChain.destroy();
            this._jumpChain.append(_resetAllTween);
        }

        GoTweenConfig gtc = new GoTweenConfig();
        gtc.scale(new Vector3(0.6f, 0.6f, 0.6f));

        // The shrink lasts JetChargeTime, so it ends just as the charge is full.
        var t1 = new GoTween(this._spriteTransform, JetChargeTime, gtc);
        t1.easeType = GoEaseType.QuadOut;

        // A 20-second shake follows the shrink and keeps going until another animation replaces
        // the chain.
        var t2 = new GoTween(this._spriteTransform, 20, new GoTweenConfig().shake(new Vector3(0.3f, 0.3f, 0f), GoShakeType.Position, 1, true));
        t2.easeType = GoEaseType.BackOut;

        this._jumpChain = new GoTweenChain();
        this._jumpChain.append(t1).append(t2);
        this._jumpChain.play();

    }

    public void collectCrystal()
    {
        this._hasCrystal = true;

        // Only the body's mass changes; the speeds this script computes are written to the
        // velocity directly.
        this._rigidbody.mass = MassWithCrystal;
    }

    void update_stunned()
    {
        if (isStunned)
        {
            // Counts down the stun each frame and clears the flag once the time runs out.
            stunTimeRemaining -= Time.deltaTime;
            if (stunTimeRemaining <= 0f)
            {
                isStunned = false;
            }
        }
    }

    void process_input()
    {
        // Keyboard and stick are both read: opposite keys cancel out, and any non-zero left stick
        // replaces the keyboard result with a unit vector, so a partial tilt such as (0.3, 0)
        // becomes (1, 0).
        _playerMoveInput = Vector2.zero;

        if (_device != null)
        {
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                _playerMoveInput.x += -1;
            }
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                _playerMoveInput.x += 1;
            }
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                _playerMoveInput.y += 1;
            }
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                _playerMoveInput.y += -1;
            }

            if (_device.LeftStick.Vector != Vector2.zero)
            {
                Vector2 inputVector = _device.LeftStick.Vector.normalized;
                _playerMoveInput.x = inputVector.x;
                _playerMoveInput.y = inputVector.y;
            }

            // The release sets _fireJetpack, and update_jetpack uses it in the same frame because
            // process_input runs first.
            _chargeJetpack = _device.Action1.IsPressed || _device.LeftBumper.IsPressed || _device.LeftTrigger.IsPressed || Input.GetKey(KeyCode.Space);
            if (_device.Action1.WasPressed || _device.LeftBumper.WasPressed || _device.LeftTrigger.WasPressed || Input.GetKeyDown(KeyCode.Space))
            {
                play_charge_animation();
            }
            if (_device.Action1.WasReleased || _device.LeftBumper.WasReleased || _device.LeftTrigger.WasReleased || Input.GetKeyUp(KeyCode.Space))
            {
                _fireJetpack = true;
            }

            _shoot = false;
            if (Input.GetKey(KeyCode.Z) || Input.GetKey(KeyCode.RightControl) || _device.Action2.IsPressed || _device.RightBumper.IsPressed || _device.RightTrigger.IsPressed)
            {
                _shoot = true;
            }

            if (_device.Action4.WasPressed)
            {
                TryToUseNearbyObjects();
            }

            // The right stick sets the aim, or movement input if the stick is at rest. With
            // neither, the last aim is kept, so shots still have a direction while standing still.
            if (_device.RightStick.Vector != Vector2.zero)
            {
                _lastInput = _device.RightStick.Vector.normalized;
            } else if (_playerMoveInput != Vector2.zero)
            {
                _lastInput = _playerMoveInput;
            }
        }
    }

    void SetStunned()
    {
        isStunned = true;
        stunTimeRemaining = this.stunDuration;
    }

    void TryToUseNearbyObjects()
    {
        // GetComponentInParent lets any child collider stand for its usable object, and the
        // dictionary keeps only the first collider's distance when an object has several
        // colliders.
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(transform.position, this.useableRadius);
        Dictionary<IUsable, float> nearbyObjects = new Dictionary<IUsable, float>();
        foreach (Collider2D overlap in overlaps)
        {
            IUsable usable = overlap.GetComponentInParent<IUsable>();
            if (usable != null && !nearbyObjects.ContainsKey(usable))
            {
                float distance = Vector3.Distance(overlap.transform.position, transform.position);
                nearbyObjects.Add(usable, distance);
            }
        }
        
        // Prioritise closer objects
        if (nearbyObjects.Count > 0)
        { 
            IUsable closestObject = null;
            float closestObjectDistance = float.MaxValue;
            foreach (IUsable usableObject in nearbyObjects.Keys)
            {
                // Because the test uses <=, the later of two objects at equal distance wins.
                if (closestObject == null || nearbyObjects[usableObject] <= closestObjectDistance)
                {
                    closestObject = usableObject;
                    closestObjectDistance = nearbyObjects[usableObject];
                }
            } 
            closestObject.Use(this);
        }
    }

    void OnDeath(Transform culprit)
    {
        // Animation chains are finished before the object is destroyed so no tween keeps driving a
        // destroyed transform.
        if (this._jumpChain != null)
        {
            this._jumpChain.complete();
            this._jumpChain.destroy();
        }
        Events.instance.Raise(new PlayerCharacterDeathEvent(this));
        // The death event is raised before Destroy, so listeners receive the controller while it
        // still exists.
        Destroy(gameObject);
    }

    void OnDamage(float damage, Transform enemy)
    {
        _damageHelper.Flash(Color.white);
    }
}
