/*
 * Controls a four-seat flying vehicle. Use toggles seating: a player already aboard is ejected,
 * and otherwise the character takes the first free seat in the order pilot, central, left wing,
 * right wing. The pilot's character object is destroyed and that Player flies the jet with the
 * sticks; passengers keep their physical character, held to a seat by a SpringJoint2D added to the
 * jet. OnPilotChanged tells listeners such as the minigun who flies the jet, and FixedUpdate turns
 * the stored stick input into roll, thrust and leveling forces.
 */
using UnityEngine;
using System;
using SP;

public class QuinJet : MonoBehaviour, IUsable {
    private Rigidbody2D rigidBody;
    public Transform physicalGO;
    private AudioSource audioSource;

    /// <summary>
    /// Invoked with the new pilot on boarding and with null on ejection.
    /// </summary>
    public event Action<Player> OnPilotChanged;

    public AudioClip sfxChargeUp;

    public float thrustFactor;
    public float rollForce = 5;
    public Vector2 rollCorrectionFactors = new Vector2(-0.1f, -0.1f);
    public float maxSpeed = 5f;

    public Transform PlayerSpawnPosition;

    //seats
    private Player pilotPlayer;
    private Player leftWingPlayer;
    private Player centralPlayer;
    private Player rightWingPlayer;

    public Transform leftWingSeat;
    public Transform centralSeat;
    public Transform rightWingSeat;

    private SpringJoint2D leftWingSeatSpring;
    private SpringJoint2D centralSeatSpring;
    private SpringJoint2D rightWingSeatSpring;

    private Vector2 movementInput;
    private Vector2 aimingInput;


    void Awake()
    {
        rigidBody = GetComponent<Rigidbody2D>();
        audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        GetComponent<Health>().OnDeath += OnDeath;
    }

    void Update()
    {
        if(pilotPlayer != null)
        {
            movementInput = pilotPlayer.InputDevice.LeftStick.Vector;
            aimingInput = pilotPlayer.InputDevice.RightStick.Vector;
            // Engine pitch rises with climb and with sideways input; e.g. stick (0.5, 1) gives 1 +
            // 0.2 + 0.1 = 1.3.
            audioSource.pitch = 1 + pilotPlayer.InputDevice.LeftStick.Y * 0.2f + Mathf.Abs(pilotPlayer.InputDevice.LeftStick.X) * 0.2f;
        }else
        {
            // With no pilot, 10% of the velocity is lost each frame, so the jet slows to a stop.
            rigidBody.velocity = rigidBody.velocity * 0.9f;
        }
    }

    void FixedUpdate()
    {
        // Corrective torque to stop the plane rolling
        float r = rigidBody.rotation % 360;
        // Both factors are negative, so the torque opposes the tilt angle and the spin rate. The %
        // keeps the sign, so r stays between -360 and 360.
        float correctiveTorque = r * rollCorrectionFactors.x + rigidBody.angularVelocity * rollCorrectionFactors.y;
        if (pilotPlayer == null)
        {
            // Without a pilot the leveling torque is multiplied by 10000, forcing the jet level.
            correctiveTorque *= 10000f;
        }
        // Roll torque at the front of the plane
        float rollTorque = rollForce * -movementInput.x;
        
        rigidBody.AddTorque(rollTorque + correctiveTorque);

        Vector2 playerForce = Vector2.up * thrustFactor * movementInput.y;
        Vector2 totalForce = playerForce;
        // Cancels the jet's weight of mass times gravity. AddRelativeForce applies the total in
        // the jet's local axes, so thrust points along the jet's own up.
        Vector2 gravityPull = (Physics2D.gravity * -rigidBody.mass);
        totalForce += gravityPull;
        
        rigidBody.AddRelativeForce(totalForce);
    }

    // Input from player characters

    void EjectPlayer(Player player)
    {
        if (pilotPlayer == player)
        {
            print("Eject pilotPlayer");
            pilotPlayer = null;
            // An ejected pilot gets a new character spawned at PlayerSpawnPosition. A passenger
            // only loses its seat spring, and its existing character stays where it is.
            GameDirector.instance.SpawnPlayerCharacter(player, PlayerSpawnPosition.position);
            if (OnPilotChanged != null)
            {
                OnPilotChanged.Invoke(null);
            }
        }
        else if(leftWingPlayer == player)
        {
            print("Eject leftWingPlayer");
            leftWingPlayer = null;
            Destroy(leftWingSeatSpring);
        }
        else if (centralPlayer == player)
        {
            print("Eject centralPlayer");
            centralPlayer = null;
            Destroy(centralSeatSpring);
        }
        else if (rightWingPlayer == player)
        {
            print("Eject rightWingPlayer");
            rightWingPlayer = null;
            Destroy(rightWingSeatSpring);
        }
    }

    void LoadPlayerControllerIntoJet(PlayerController inboundPlayerController)
    {
        if (pilotPlayer == null)
        {
            print("Load pilot!");
            // The pilot's character is destroyed, so its Player's use button is subscribed here to
            // let the pilot leave; OnPlayerUseButtonPressed removes the subscription.
            inboundPlayerController.Player.OnUseButtonPressed += OnPlayerUseButtonPressed;
            Events.instance.Raise(new PilotChangedEvent(inboundPlayerController));
            Destroy(inboundPlayerController.gameObject);
            pilotPlayer = inboundPlayerController.Player;
            if (OnPilotChanged != null)
            {
                OnPilotChanged.Invoke(pilotPlayer);
            }
            if (sfxChargeUp != null)
            {
                AudioSource.PlayClipAtPoint(sfxChargeUp, transform.position + (Vector3.back) * 10);
            }
            SpriteShaderHelper spriteShaderHelper = GetComponentInChildren<SpriteShaderHelper>();
            if (spriteShaderHelper != null)
            {
                spriteShaderHelper.Flash(inboundPlayerController.Player.playerColour);
            }
        }
        else if (centralPlayer == null)
        {
            print("Load centralPlayer!");

            // The passenger is moved onto the seat and tied to the jet with a new spring, with
            // collision between the two bodies left enabled.
            inboundPlayerController.transform.position = centralSeat.position;

            centralSeatSpring = gameObject.AddComponent<SpringJoint2D>();
            centralSeatSpring.enableCollision = true;
            centralSeatSpring.connectedBody = inboundPlayerController.GetComponent<Rigidbody2D>();

            centralPlayer = inboundPlayerController.Player;
        }
        else if (leftWingPlayer == null)
        {
            print("Load leftWingPlayer!");

            inboundPlayerController.transform.position = leftWingSeat.position;

            leftWingSeatSpring = gameObject.AddComponent<SpringJoint2D>();
            leftWingSeatSpring.enableCollision = true;
            leftWingSeatSpring.connectedBody = inboundPlayerController.GetComponent<Rigidbody2D>();

            leftWingPlayer = inboundPlayerController.Player;
        }
        else if (rightWingPlayer == null)
        {
            print("Load rightWingPlayer!");
            inboundPlayerController.transform.position = rightWingSeat.position;

            rightWingSeatSpring = gameObject.AddComponent<SpringJoint2D>();
            rightWingSeatSpring.enableCollision = true;
            rightWingSeatSpring.connectedBody = inboundPlayerController.GetComponent<Rigidbody2D>();

            rightWingPlayer = inboundPlayerController.Player;
        }
    }

    bool HasEmptySeats()
    {
        return pilotPlayer == null || leftWingPlayer == null || centralPlayer == null || rightWingPlayer == null;
    }

    public void Use(PlayerController usingCharacter)
    {
        Player usingPlayer = usingCharacter.Player;
        // Any seat held by the player means eject, and boarding is tried only when the player is
        // not aboard.
        if (usingPlayer == leftWingPlayer || usingPlayer == rightWingPlayer || usingPlayer == centralPlayer || usingPlayer == pilotPlayer)
        {
            EjectPlayer(usingPlayer);
        }
        else if (HasEmptySeats())
        {
            LoadPlayerControllerIntoJet(usingCharacter);
        }
    }

    void OnDeath(Transform dead)
    {
        MasterExploder.SpawnExplosionAt(transform.position, 25f);
        if (pilotPlayer != null)
        {
            // The pilot leaves through the same handler, so the subscription is removed and a
            // character is respawned before the jet is destroyed.
            OnPlayerUseButtonPressed(pilotPlayer);
        }
        // Destroying the jet ends the game with a false result.
        Events.instance.Raise(new GameCompletedEvent(false));
        Destroy(gameObject);
    }
    
    void OnPlayerUseButtonPressed(Player player)
    {
        // Unsubscribing first stops a later press from ejecting the player again.
        player.OnUseButtonPressed -= OnPlayerUseButtonPressed;
        EjectPlayer(player);
    }
}
