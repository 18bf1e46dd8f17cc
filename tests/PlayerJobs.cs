/*
 * Drives the built level through Level.Play strings and checks each player job afterwards:
 * joining, running, the jetpack, shooting, stomping, falls, crystals, the QuinJet's seats and
 * flight, the minigun, and winning or losing. Each string gives a count of frames, then the
 * controls held during them, such as pad1.Action1, a stick value or a key. Join presses Action1
 * and waits, then Character finds the new PlayerController by matching the pad's InputDevice.
 * Board moves that character beside the QuinJet and uses it. Listeners on the shared
 * Events.instance are removed right after the step they observe, before any assertion can throw.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

/// <summary>One short test each for jobs 2 to 12, through the level as the start builds it.</summary>
public class PlayerJobs
{
	static PlayerController Join(Level level, int pad)
	{
		// Action1 on a pad with no character joins it, and the 60 frames that follow pass before
		// Character looks the character up.
		Press(level, pad, "Action1");
		level.Play("60");
		return Character(level, pad);
	}

	static PlayerController Character(Level level, int pad)
	{
		// Pads are numbered from 1 while InputManager.Devices counts from 0. Single throws unless
		// exactly one character belongs to the pad, so the pad must have joined and must not yet
		// have boarded the QuinJet.
		return Object.FindObjectsOfType<PlayerController>().Single(c => c.Player.InputDevice == InputManager.Devices[pad - 1]);
	}

	static Rigidbody2D Body(Component c) { return c.GetComponent<Rigidbody2D>(); }

	static EnemyControl Goomba(Level level, float x)
	{
		// The enemy is placed at ground height 0.5 and stepped one frame; maxMoveSpeed 0 then
		// keeps it where it was put, so the distances the tests rely on stay fixed.
		EnemyControl enemy = Spawn<Goomba>(level, x, 0.5f);
		level.Play("1");
		enemy.maxMoveSpeed = 0;
		return enemy;
	}

	static void Board(Level level, int pad)
	{
		// x -3 at ground height is beside the QuinJet, where Action4 makes the character use it.
		Character(level, pad).transform.position = new Vector3(-3, 0.5f);
		Press(level, pad, "Action4");
		level.Play("5");
	}

	/// <summary>Pads 1 to 4 through the level's input lines, the fifth pad attached last by hand.</summary>
	static void Press(Level level, int pad, string control)
	{
		// The control is read by reflection, so it must name an InputDevice property such as
		// Action1 or Action4. An unknown name makes GetProperty return null, and GetValue then
		// throws.
		InputControl button = (InputControl)typeof(InputDevice).GetProperty(control).GetValue(InputManager.Devices[pad - 1]);
		button.RawValue = 1;
		// Pads above 4 get a bare one-frame step, so only the RawValue set above holds their
		// button; pads 1 to 4 also name the control in the input line.
		level.Play(pad > 4 ? "1" : "1 pad" + pad + "." + control);
		// Cleared after the frame so the button is not still held in later steps.
		button.RawValue = 0;
	}

	[Fact]
	public void Run()
	{
		Level level = Level.Build();
		Rigidbody2D body = Body(Join(level, 1));
		// With D held for 5 frames the speed is still rising, between 1 and 4.9. After 30 more
		// frames it has reached the top speed of 5.
		level.Play("5 D");
		Assert.InRange(body.velocity.x, 1, 4.9f);
		level.Play("30 D");
		Assert.Equal(5, body.velocity.x, 3);
		// The stick turns the run round to -5. Ten frames after it is let go, the body is slowing
		// down but still moving left.
		level.Play("30 pad1.LeftStick=-1,0");
		Assert.Equal(-5, body.velocity.x, 3);
		level.Play("10");
		Assert.InRange(body.velocity.x, -4, -0.5f);
	}

	[Fact]
	public void Jetpack()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level, 1);
		Fuel fuel = pc.GetComponent<Fuel>();
		Transform sprite = pc.GetComponentInChildren<SpriteRenderer>().transform;
		ParticleSystem burst = pc.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "JetBurst");
		// Holding Action1 on the ground charges the jump and spends fuel: from 100 to 80 after 10
		// frames, and to 40 after 50.
		level.Play("10 pad1.Action1");
		Assert.Equal(80, fuel.CurrentFuel, 3);
		level.Play("40 pad1.Action1");
		Assert.Equal(40, fuel.CurrentFuel, 3);
		// While charging, the sprite is squashed to 0.6 of its height and moved off its rest
		// position.
		Assert.Equal(0.6f, sprite.localScale.y, 3);
		Assert.NotEqual(Vector3.zero, sprite.localPosition);
		// The count is taken before the release frame, so the burst can be checked as exactly 40
		// added particles.
		int particles = burst.particleCount;
		level.Play("1");
		// VertJetForce 10 at full charge plus the ground boost JumpAcceleration 5.
		Assert.Equal(new Vector2(0, 15), Body(pc).velocity);
		Assert.Equal(particles + 40, burst.particleCount);
		// The tank is full again right after the launch.
		Assert.Equal(100, fuel.CurrentFuel, 3);
		// After 90 frames to land, a 30-frame charge is released with the stick up and right,
		// which launches the body on the diagonal checked below.
		level.Play("90");
		level.Play("30 pad1.Action1");
		level.Play("1 pad1.LeftStick=1,1");
		Assert.Equal(14.142f, Body(pc).velocity.x, 3);
		Assert.Equal(12.071f, Body(pc).velocity.y, 3);
		level.Play("90");
		// With the tank emptied first, holding the button charges nothing and jetPercentage stays
		// 0.
		fuel.ConsumeFuel(100);
		level.Play("20 pad1.Action1");
		Assert.Equal(0, pc.jetPercentage);
	}

	[Fact]
	public void Shoot()
	{
		Level level = Level.Build();
		PlayerController near = Join(level, 1);
		// near stands at -12.5, closer to the goomba at -10.5 than the shooter, so the aggressive
		// goomba targets near first.
		near.transform.position = new Vector3(-12.5f, 0.5f);
		PlayerController shooter = Join(level, 2);
		EnemyControl goomba = Goomba(level, -10.5f);
		goomba.aggression = EnemyControl.Aggression.Aggressive;
		Assert.Equal(near.transform, goomba.currentEnemy);
		// Action2 with the right stick held left fires leftward, and the bullet moves left faster
		// than 19.
		level.Play("13 pad2.Action2 pad2.RightStick=-1,0");
		Assert.True(Body(Object.FindObjectsOfType<Bullet>().Single()).velocity.x < -19);
		// pushed back, away from the aim
		Assert.True(Body(shooter).velocity.x > 0);
		// One hit takes the goomba from 50 to 40.
		level.Play("10");
		Assert.Equal(40, HealthOf(goomba));
		// Leaving and entering its range again makes it pick a target anew: the shooter, not the nearest.
		near.transform.position = new Vector3(-12.5f, 20);
		level.Play("1");
		near.transform.position = new Vector3(-12.5f, 0.5f);
		level.Play("1");
		Assert.Equal(shooter.transform, goomba.currentEnemy);
		// The goomba's death must raise EnemyKilledEvent exactly once.
		List<Transform> killed = new List<Transform>();
		EventDelegate<EnemyKilledEvent> onKill = e => killed.Add(e.Enemy);
		Events.instance.AddListener(onKill);
		// Sixty frames of fire kill it. Assert.False on a destroyed Unity object passes through
		// the object's overloaded boolean conversion.
		level.Play("60 pad2.Action2 pad2.RightStick=-1,0");
		level.Play("3");
		Events.instance.RemoveListener(onKill);
		Assert.False(goomba);
		Assert.Single(killed);
		Assert.NotEmpty(Object.FindObjectsOfType<BasicExplosion>());
	}

	[Fact]
	public void Stomp()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level, 1);
		EnemyControl goomba = Goomba(level, -4);
		// Ten frames after being placed at height 6 above the goomba, the goomba is still
		// untouched at 50.
		pc.transform.position = new Vector3(-4, 6);
		level.Play("10");
		Assert.Equal(50, HealthOf(goomba));
		// Placed just above it with no speed, the player lands on the goomba, which kills it and
		// bounces the player upward.
		pc.transform.position = new Vector3(-4, 2.2f);
		Body(pc).velocity = Vector2.zero;
		level.Play("10");
		Assert.False(goomba);
		Assert.True(Body(pc).velocity.y > 0);
	}

	[Fact]
	public void HardLanding()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level, 1);
		Transform sprite = pc.GetComponentInChildren<SpriteRenderer>().transform;
		// Engine.Log keeps growing through the test, so only the entries added after seen are
		// compared.
		int seen = Engine.Log.Count;
		// A drop from height 3 only stuns and squashes the sprite; from height 10 the fall kills.
		pc.transform.position = new Vector3(-4, 3);
		level.Play("40");
		Assert.True(sprite.localScale.y < 0.9f);
		Assert.Equal(new[] { "Stunned from fall" }, Engine.Log.Skip(seen));
		seen = Engine.Log.Count;
		pc.transform.position = new Vector3(-4, 10);
		level.Play("60");
		Assert.Equal(new[] { "Dead from fall" }, Engine.Log.Skip(seen));
	}

	[Fact]
	public void Use()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level, 1);
		// Action4 at the start position uses nothing, so both crystals stay in place and nobody
		// pilots.
		level.Play("1 pad1.Action4");
		level.Play("1");
		Assert.Equal(2, Object.FindObjectsOfType<PowerCrystal>().Length);
		Assert.Null(level.Pilot);
		// At (-9.5, 5) the player is beside a crystal, and using it picks that crystal up, leaving
		// only the one at x -11.5.
		pc.transform.position = new Vector3(-9.5f, 5);
		level.Play("1 pad1.Action4");
		level.Play("1");
		Assert.Equal(-11.5f, Object.FindObjectsOfType<PowerCrystal>().Single().transform.position.x, 3);
	}

	[Fact]
	public void CrystalAndFallingIsland()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level, 1);
		// Moving the island to x -40, out of view, gives both of its crystals magenta tracker
		// arrows; picking one up removes one arrow.
		level.Island.transform.position = new Vector3(-40, 4);
		level.Play("2");
		Assert.Equal(2, Arrows(Color.magenta));
		pc.transform.position = new Vector3(-41, 5);
		level.Play("1 pad1.Action4");
		Assert.Equal(1, Arrows(Color.magenta));
		level.Play("1");
		Assert.True(pc._hasCrystal);
		// Carrying the crystal sets the body's mass to MassWithCrystal.
		Assert.Equal(pc.MassWithCrystal, Body(pc).mass);
		Assert.Single(Object.FindObjectsOfType<PowerCrystal>());
		// Using again at x -38 spends the carried crystal, and the island stops being kinematic.
		pc.transform.position = new Vector3(-38, 5);
		level.Play("1 pad1.Action4");
		level.Play("1");
		Assert.Empty(Object.FindObjectsOfType<PowerCrystal>());
		Assert.False(Body(level.Island).isKinematic);
		// Over the next 50 frames the island falls and an explosion appears. Forty frames later
		// its collider is off and its sprite half faded, and 40 more frames destroy it.
		level.Play("50");
		Assert.True(level.Island.collider.enabled);
		Assert.True(level.Island.transform.position.y < 4);
		Assert.NotEmpty(Object.FindObjectsOfType<BasicExplosion>());
		level.Play("40");
		Assert.False(level.Island.collider.enabled);
		Assert.InRange(level.Island.islandVisual.GetComponent<SpriteRenderer>().color.a, 0.1f, 0.9f);
		level.Play("40");
		Assert.False(level.Island);
	}

	[Fact]
	public void BoardAndLeaveQuinJet()
	{
		Level level = Level.Build();
		// One colour for each of the five pads that join.
		level.Director.PlayerColours = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.white };
		// The fifth pad is attached after Build, so it becomes InputManager.Devices[4], and Press
		// drives it through RawValue alone.
		InputDevice fifth = new InputDevice();
		InputManager.AttachDevice(fifth);
		PlayerController[] pcs = Enumerable.Range(1, 5).Select(pad => Join(level, pad)).ToArray();
		List<PlayerController> pilots = new List<PlayerController>();
		// Boarding with pad 1 must raise PilotChangedEvent once, naming pad 1's character.
		EventDelegate<PilotChangedEvent> onPilot = e => pilots.Add(e.NewPilotPlayerController);
		Events.instance.AddListener(onPilot);
		Board(level, 1);
		Events.instance.RemoveListener(onPilot);
		// The pilot's character is destroyed, while its Player stays on as level.Pilot.
		Assert.False(pcs[0]);
		Assert.Equal(pcs[0], pilots.Single());
		Assert.Equal(pcs[0].Player, level.Pilot);
		Board(level, 2);
		Board(level, 3);
		Board(level, 4);
		Board(level, 5);
		// Pads 2 to 4 fill the central, left wing and right wing seats in that order, and the
		// fifth pad's character finds no seat.
		Assert.Equal(new[] { "CentralSeat", "LeftWingSeat", "RightWingSeat", null }, pcs.Skip(1).Select(pc => Seat(level, pc)));
		// Pad 3 leaving frees the left wing seat, and the other seats stay as they were.
		level.Play("1 pad3.Action4");
		level.Play("5");
		Assert.Equal(new[] { "CentralSeat", null, "RightWingSeat", null }, pcs.Skip(1).Select(pc => Seat(level, pc)));
		// When the pilot leaves, level.Pilot is cleared and pad 1's character reappears at
		// PlayerSpawnPosition.
		level.Play("1 pad1.Action4");
		Assert.Null(level.Pilot);
		Assert.True(Vector3.Distance(level.QuinJet.PlayerSpawnPosition.position, Character(level, 1).transform.position) < 0.01f);
	}

	static string Seat(Level level, PlayerController pc)
	{
		QuinJet jet = level.QuinJet;
		// A seated character is held by a SpringJoint2D on the jet; with no joint the result is
		// null. Otherwise the seat within 0.2 of the character gives the name, and Single throws
		// if none or more than one is that close.
		SpringJoint2D spring = jet.GetComponentsInChildren<SpringJoint2D>().SingleOrDefault(s => s.connectedBody == Body(pc));
		return spring == null ? null : new[] { jet.centralSeat, jet.leftWingSeat, jet.rightWingSeat }.Single(t => Vector3.Distance(t.position, pc.transform.position) < 0.2f).name;
	}

	static void Pilot(Level level)
	{
		Join(level, 1);
		Board(level, 1);
	}

	[Fact]
	public void Fly()
	{
		Level level = Level.Build();
		Pilot(level);
		Rigidbody2D jet = Body(level.QuinJet);
		AudioSource engine = level.QuinJet.GetComponent<AudioSource>();
		// Stick up raises the engine pitch to 1.2 and makes the craft climb. Once the stick is let
		// go, the pitch falls back to 1 and the climb speed holds.
		level.Play("30 pad1.LeftStick=0,1");
		Assert.Equal(1.2f, engine.pitch, 3);
		Assert.True(jet.velocity.y > 3);
		level.Play("1");
		float climb = jet.velocity.y;
		level.Play("30");
		Assert.Equal(1, engine.pitch, 3);
		Assert.Equal(climb, jet.velocity.y, 2);
		// Stick right rolls the craft to a negative rotation.
		level.Play("30 pad1.LeftStick=1,0");
		Assert.True(jet.rotation < -5);
		// The roll is fixed at -30 with no spin. The change over 10 idle frames is the drift,
		// subtracted twice below: once for those frames and once for the drift during the 10
		// thrust frames, leaving the thrust alone.
		jet.rotation = -30;
		jet.angularVelocity = 0;
		Vector2 start = jet.velocity;
		level.Play("10");
		Vector2 drift = jet.velocity - start;
		level.Play("10 pad1.LeftStick=0,1");
		// Thrust along the craft's up, rolled 30 degrees to the right.
		Assert.Equal(0.5f, (jet.velocity - start - 2 * drift).normalized.x, 1);
		float roll = jet.rotation, speed = jet.velocity.magnitude;
		// Action4 makes the pilot leave. With nobody flying, 60 frames later the roll has eased
		// past half its value toward level and the speed has more than halved.
		level.Play("1 pad1.Action4");
		level.Play("60");
		Assert.InRange(jet.rotation, roll / 2, 0);
		Assert.True(jet.velocity.magnitude < speed / 2);
	}

	static List<Vector2> MinigunShots(Level level, string held)
	{
		List<Vector2> shots = new List<Vector2>();
		// Runs 15 one-frame steps with the given input and collects the velocity of every minigun
		// bullet alive after each step. A bullet alive across several steps is collected once for
		// each, which the Contains and Empty checks allow.
		for (int i = 0; i < 15; i++)
		{
			level.Play("1 " + held);
			shots.AddRange(Object.FindObjectsOfType<Bullet>().Where(b => b.gameObject.name == "MinigunBullet(Clone)").Select(b => Body(b).velocity));
		}
		return shots;
	}

	[Fact]
	public void Minigun()
	{
		Level level = Level.Build();
		// With no pilot the trigger fires nothing, and pad 2 on foot fires nothing either. The
		// pilot's shots follow the right stick, and go downward with the stick centred.
		Assert.Empty(MinigunShots(level, "pad1.RightTrigger"));
		Pilot(level);
		Join(level, 2);
		Assert.Empty(MinigunShots(level, "pad2.RightTrigger"));
		Assert.Contains(MinigunShots(level, "pad1.RightTrigger pad1.RightStick=1,0"), v => v.x > 19);
		Assert.Contains(MinigunShots(level, "pad1.RightTrigger"), v => v.y < -19);
	}

	[Fact]
	public void WinAndLose()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level, 1);
		pc.transform.position = new Vector3(-3.5f, 0.5f);
		// Damage 500 is set on the bullet prefab, so the player's shots from x -3.5 destroy the
		// QuinJet, which ends the game as a loss.
		pc.BulletPrefab.GetComponent<Bullet>().Damage = 500;
		List<bool> results = new List<bool>();
		EventDelegate<GameCompletedEvent> onEnd = e => results.Add(e.GameWon);
		Events.instance.AddListener(onEnd);
		level.Play("15 pad1.Action2");
		Assert.False(level.QuinJet);
		// The QuinJet's explosion is spawned at scale 25.
		Assert.Contains(Object.FindObjectsOfType<BasicExplosion>(), e => e.transform.localScale.x == 25);
		level.Play("30");
		// Thirty frames later YOU LOSE is sliding in, with its y between 1 and 250.
		Text text = level.Titlecard.GameCompletedText;
		Assert.Equal("YOU LOSE", text.text);
		Assert.InRange(text.rectTransform.anchoredPosition.y, 1, 250);
		// W and L are debug keys; W also moves a keyboard player up
		level.Play("1 W");
		level.Titlecard.DEBUG = true;
		level.Play("1");
		level.Play("1 W");
		level.Play("1 L");
		Events.instance.RemoveListener(onEnd);
		Assert.Equal(new[] { false, true, false }, results);
	}
}
