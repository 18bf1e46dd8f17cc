/*
 * Fires bullets from the vehicle on the same GameObject while its pilot holds the right trigger.
 * Start subscribes to the QuinJet's pilot-change event, and that event is the only source of
 * pilotPlayer. Update turns the trigger into _shoot, which is only ever true while a pilot is set,
 * and update_shooting calls shoot_bullet on a fixed interval.
 */
using UnityEngine;
using SP;

public class Minigun : MonoBehaviour {

    public GameObject BulletPrefab; // Damage etc
    public GameObject ShotFX;
    public AudioClip ShootSound;
    public GameObject bulletCasingPrefab;

    public float ShotTiming = 0.2f;
    public float muzzleSpeed = 1.0f;
    public float damagePerBullet = 1.0f;

    bool _shoot = false;
    float _timeSinceShot = 0f;

    private Player pilotPlayer;

    void Start()
    {
        QuinJet quinjet = GetComponent<QuinJet>();
        quinjet.OnPilotChanged += OnPilotChanged;
    }

    // Update is called once per frame
    void Update () {
        _shoot = false;

        if(pilotPlayer != null)
        {
            _shoot = pilotPlayer.InputDevice.RightTrigger.IsPressed;
        }

        update_shooting();
    }

    void update_shooting()
    {
        if (_shoot)
        {
            // The timer only advances while the trigger is held and is not cleared on release, so
            // time held earlier counts toward the next shot.
            _timeSinceShot += Time.deltaTime;
            if (_timeSinceShot >= ShotTiming)
            {
                this.shoot_bullet();
                _timeSinceShot = 0;
            }
        }
    }

    void shoot_bullet()
    {
        // With the right stick at rest the normalized vector is zero, so the bullet spawns at the
        // jet's centre.
        Vector3 bulletSpawnPos = transform.position + (Vector3)pilotPlayer.InputDevice.RightStick.Vector.normalized*0.8f;
        GameObject shotObj = (GameObject)Instantiate(BulletPrefab, bulletSpawnPos, Quaternion.identity);
        Bullet shot = shotObj.GetComponent<Bullet>();
        Vector2 lookingDir = pilotPlayer.InputDevice.RightStick.Vector;
        // Without right-stick input the shot goes straight down.
        Vector2 dir = Vector2.down;
        if(lookingDir.magnitude > 0)
        {
            dir = pilotPlayer.InputDevice.RightStick.Vector.normalized;
        }
        // Adds a random spread of up to 5 degrees either way, rotating about the z axis.
        Vector3 fireDirection = Quaternion.AngleAxis(Random.Range(-5f, 5f), new Vector3(0, 0, 1)) * (Vector3)dir;
        shot.Fire(transform, muzzleSpeed, fireDirection.normalized);
        Instantiate(this.ShotFX, bulletSpawnPos, Quaternion.identity);
        // The sound plays 10 units along -z from the spawn point.
        AudioSource.PlayClipAtPoint(ShootSound, bulletSpawnPos + (Vector3.back * 10));
    }

    void OnPilotChanged(Player newPilot)
    {
        pilotPlayer = newPilot;
    }
}
