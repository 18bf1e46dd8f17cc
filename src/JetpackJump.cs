/*
 * Player jetpack controller: stick input from the InControl device captured at Start steers
 * horizontally, and the Jump button drives one of three thrust modes. Burst and Continuous charge
 * while the button is held and fire on release, and the charge also squashes the sprite.
 * ContinuousOnPress thrusts while the button is held, for up to maxJetTime.
 */
using UnityEngine;
using InControl;

public class JetpackJump : MonoBehaviour
{
    public float moveSpd = 10;
    public float maxJetCharge = 1;
    public float jetForce = 7;
    public float maxJetTime = 1;

    public FireMode fMode;
    public Directionality directionality;

    /// <summary>
    /// Charge as a 0 to 1 fraction of maxJetCharge, capped at 1 when the button is held longer.
    /// </summary>
    float jetPercentage { get { return jetCharge > maxJetCharge ? 1 : jetCharge / maxJetCharge; } }
    float jetCharge;
    float jetTime;
    Rigidbody2D rb;
    GameObject spriteObj;
    InputDevice device;

    public enum FireMode
    {
        Burst = 0,
        Continuous = 1,
        ContinuousOnPress = 2
    }

    public enum Directionality
    {
        StraightUp = 0,
        UpWithControl = 1,
        AnyDirection = 2
    }

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteObj = GetComponentInChildren<SpriteRenderer>().gameObject;
        device = InputManager.ActiveDevice;
    }

    Vector2 GetJetDirection()
    {
        if(directionality == Directionality.StraightUp) {
            return Vector2.up;
        } else if (directionality == Directionality.UpWithControl) {
            // The result is not normalized, so a full sideways stick gives a length of about 1.41
            // and a stronger jet.
            return new Vector2(device.LeftStickX.Value, 1);
        } else {
            var dir = device.LeftStick.Vector.normalized;
            // A resting stick normalizes to zero, so thrust falls back to straight up.
            if (dir.magnitude <= 0) { dir = Vector2.up; }
            return dir;
        }
    }

    void Update()
    {
        if ((fMode == FireMode.Continuous || fMode == FireMode.ContinuousOnPress) && jetTime > 0) {
            jetTime -= Time.deltaTime;
            // Velocity moves 20% of the way to the jet velocity each frame instead of being set
            // outright.
            rb.velocity = Vector2.Lerp(rb.velocity, GetJetDirection() * jetForce, .2f);
        }
        else {
            rb.velocity = Vector2.Lerp(rb.velocity, new Vector2(device.LeftStickX.Value * moveSpd, rb.velocity.y), .2f);
        }
        
        if(fMode == FireMode.ContinuousOnPress) {
            if (Input.GetButtonDown("Jump")) {
                jetTime = maxJetTime;
            }
            if (Input.GetButtonUp("Jump")) {
                jetTime = 0;
            }
        } else {
            if (Input.GetButton("Jump")) {
                jetCharge += Time.deltaTime;
            }
            if (Input.GetButtonUp("Jump")) {
                JetJump();
            }

            //animate jet pack based on how much we charged
            spriteObj.transform.localScale = new Vector3((jetPercentage * .4f) + 1, ((1 - jetPercentage) * .7f) + .3f, 1);
        }
    }

    void JetJump()
    {
        //play fire effects i guess
        if (jetPercentage > .5f) {
            foreach (var effect in GetComponentsInChildren<ParticleSystem>()) {
                effect.Play();
            }
        }

        if(fMode == FireMode.Burst) {
            rb.velocity = Vector2.Lerp(rb.velocity, GetJetDirection() * jetForce * jetPercentage, 0.7f);
        }
        // Thrust time scales with charge. Update spends it only in the continuous modes, so Burst
        // relies on the impulse above.
        jetTime = maxJetTime * jetPercentage;
        jetCharge = 0;
    }
}
