/*
 * Checks the world around the players by building the level and stepping it, either through
 * Level.Play input strings or one Engine.Step at a time. Within steps up to a frame limit and
 * stops on the first frame its condition holds, so checks on shots, shakes and movement pass on
 * whichever frame they happen. Steps is the same loop with a condition that never holds. Fired
 * looks for live bullets of one type by their horizontal velocity, and Spawned lists every
 * EnemyControl except the level's AATurret.
 */
using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using static Scene;
using Object = UnityEngine.Object;

/// <summary>One short test a job of the world around the players: enemies, effects, cameras and helpers.</summary>
public class WorldJobs
{
	static PlayerController Join(Level level, int pad = 1)
	{
		// One frame with Action1 held; the new character is taken as the last PlayerController
		// found.
		level.Play("1 pad" + pad + ".Action1");
		return Object.FindObjectsOfType<PlayerController>().Last();
	}

	static bool Within(int frames, Func<bool> seen)
	{
		for (int i = 0; i < frames; i++)
		{
			Engine.Step();
			// Returns true on the first frame that satisfies seen; false means it never held
			// during the given frames.
			if (seen()) { return true; }
		}
		return false;
	}

	static void Steps(int frames) { Within(frames, () => false); }

	/// <summary>
	/// vx receives each bullet's horizontal velocity, so vx =&gt; true only asks whether any bullet
	/// of type T exists.
	/// </summary>
	static bool Fired<T>(Func<float, bool> vx) where T : Bullet { return Object.FindObjectsOfType<T>().Any(b => vx(b.GetComponent<Rigidbody2D>().velocity.x)); }

	static EnemyControl[] Spawned(Level level) { return Object.FindObjectsOfType<EnemyControl>().Where(e => e != level.AATurret).ToArray(); }

	[Fact]
	public void GroundEnemies()
	{
		Level level = Level.Build();
		level.Spawner.minEnemies = 0;
		// chasing a target past the ledge, it stops at the ledge
		Goomba chaser = Spawn<Goomba>(level, 17, 0.5f);
		// Both ranges are set to 0 so the chaser only walks. Its target is a bare transform at x
		// 30, beyond the ledge, and the chaser must stop short of x 20 while staying above y 0.
		chaser.ShootRange = chaser.stopShootRange = 0;
		level.Play("1");
		chaser.aggression = EnemyControl.Aggression.Aggressive;
		chaser.currentEnemy = new GameObject("Target").transform;
		chaser.currentEnemy.position = new Vector3(30, 0.5f);
		level.Play("120");
		Assert.True(chaser.transform.position.x < 20 && chaser.transform.position.y > 0);
		Object.Destroy(chaser.gameObject);
		PlayerController pc = Join(level);
		pc.transform.position = new Vector3(15, 0.5f);
		// Spawned at (-10, 5) on the island with no target in reach, it patrols. least and most
		// record the extreme horizontal speeds over 180 frames.
		Goomba patrol = Spawn<Goomba>(level, -10, 5);
		float least = 0, most = 0;
		for (int i = 0; i < 180; i++)
		{
			Engine.Step();
			least = Mathf.Min(least, patrol.GetComponent<Rigidbody2D>().velocity.x);
			most = Mathf.Max(most, patrol.GetComponent<Rigidbody2D>().velocity.x);
		}
		// it walked both ways and stayed on the island
		Assert.True(least < -1 && most > 1 && patrol.transform.position.y > 4.5f);
		Object.Destroy(patrol.gameObject);

		// A plain Goomba at 18.5 closes on the player at 15, passing x 17, and hurts the player
		// without firing any bullet.
		Goomba goomba = Spawn<Goomba>(level, 18.5f, 0.5f);
		level.Play("120");
		Assert.Equal(pc.transform, goomba.currentEnemy);
		Assert.True(goomba.transform.position.x < 17 && HealthOf(pc) < 100 && !Fired<Bullet>(vx => true));
		Object.Destroy(goomba.gameObject);

		// With a shootingGoomba at 11 and a Turret at 19, the player at 15 is between them; one
		// fires right and the other left. The turret's barrel ends at 180 degrees, pointing left.
		Spawn<shootingGoomba>(level, 11, 0.5f);
		Turret turret = Spawn<Turret>(level, 19, 0.5f);
		Assert.True(Within(90, () => Fired<Bullet>(vx => vx > 0)));
		Assert.True(Within(90, () => Fired<Bullet>(vx => vx < 0)));
		Assert.Equal(180, turret.turretBarrel.rotation.eulerAngles.z, 1);
	}

	[Fact]
	public void AirEnemies()
	{
		Level level = Level.Build();
		level.Spawner.minEnemies = 0;
		// Both ranges are set to 20 so the turret can engage the QuinJet from where it stands.
		level.AATurret.ShootRange = level.AATurret.stopShootRange = 20;
		// the island blocks the AATurret's view of the QuinJet
		level.Island.transform.position = new Vector3(-13, 1.5f);
		PlayerController pc = Join(level);
		Assert.False(Within(60, () => Fired<AATurretBullet>(vx => true)));
		// With the island moved to (-10, 4) the view is clear: the turret fires rightward and
		// watches the QuinJet alone.
		level.Island.transform.position = new Vector3(-10, 4);
		Assert.True(Within(60, () => Fired<AATurretBullet>(vx => vx > 0)));
		Assert.Equal(new[] { level.QuinJet.transform }, level.AATurret.watchedEnemies);
		level.AATurret.stopShootRange = 0;

		// The bat starts at (-16, 8) with its float point at (-12, 8), and after 120 frames it
		// hovers within 1.5 of that point.
		ShootingBat bat = Spawn<ShootingBat>(level, -16, 8);
		bat.FloatPosition = new Vector3(-12, 8);
		level.Play("120");
		Assert.True(Vector3.Distance(bat.transform.position, new Vector3(-12, 8)) < 1.5f);
		// With the player at (-10, 5) in range, the bat takes it as its target, stays almost still
		// and damages it.
		pc.transform.position = new Vector3(-10, 5);
		level.Play("90");
		Assert.Equal(pc.transform, bat.currentEnemy);
		Assert.True(bat.GetComponent<Rigidbody2D>().velocity.magnitude < 0.1f && HealthOf(pc) < 100);
		// out of range it chases at its Acceleration, whatever the distance
		pc.transform.position = bat.transform.position + new Vector3(7, 0);
		// The bat was nearly still, so one frame of chasing leaves its speed at Acceleration times
		// that frame's deltaTime.
		level.Play("1");
		Assert.Equal(bat.Acceleration * Time.deltaTime, bat.GetComponent<Rigidbody2D>().velocity.x, 2);
	}

	[Fact]
	public void Spawner()
	{
		// No enemy appears in the first 110 frames. By 130 frames there is one, along with a burst
		// of 50 particles from the spawner, and after 720 more there are four.
		Level level = Level.Build(5);
		level.Play("110");
		Assert.Empty(Spawned(level));
		level.Play("20");
		Assert.Single(Spawned(level));
		Assert.Equal(50, level.Spawner.GetComponent<ParticleSystem>().particleCount);
		level.Play("720");
		EnemyControl[] spawned = Spawned(level);
		Assert.Equal(4, spawned.Length);
		// the bat hovers at its float point right of the spawner, not at the origin
		Assert.NotEmpty(spawned.OfType<ShootingBat>());
		Assert.All(spawned.OfType<ShootingBat>(), bat => Assert.True(bat.transform.position.x > 2));
		// One frame after an enemy is killed, the dead one is gone and the count is back at 4.
		spawned[0].GetComponent<Health>().TakeDamage(100, null);
		level.Play("1");
		Assert.Equal(4, Spawned(level).Length);
		Assert.DoesNotContain(spawned[0], Spawned(level));
	}

	[Fact]
	public void Explosions()
	{
		Level level = Level.Build();
		level.Play("60");
		Vector3 rest = level.Camera.transform.position;
		// An explosion of size 2 at (3, 3) gives one BasicExplosion at scale 2, five Smoke puffs
		// and two FlamingDebris puffs, and it shakes the camera more than 0.05 off its rest
		// position within 15 frames.
		MasterExploder.SpawnExplosionAt(new Vector2(3, 3), 2);
		level.Play("1");
		Assert.Equal(2 * Vector3.one, Object.FindObjectsOfType<BasicExplosion>().Single().transform.localScale);
		SmokeParticle[] puffs = Object.FindObjectsOfType<SmokeParticle>();
		Assert.Equal(5, puffs.Count(p => p.gameObject.name == "Smoke(Clone)"));
		Assert.Equal(2, puffs.Count(p => p.gameObject.name == "FlamingDebris(Clone)"));
		// The first puff, of either kind, must shrink below 0.8 of its size and fade below 0.8
		// alpha; the explosion object is gone within the following 45 frames.
		SmokeParticle smoke = puffs[0];
		float size = smoke.transform.localScale.x;
		Assert.True(Within(15, () => Vector3.Distance(level.Camera.transform.position, rest) > 0.05f));
		level.Play("15");
		Assert.True(smoke.transform.localScale.x < size * 0.8f && smoke.GetComponent<SpriteRenderer>().color.a < 0.8f);
		level.Play("45");
		Assert.Empty(Object.FindObjectsOfType<BasicExplosion>());
	}

	[Fact]
	public void GameCamera()
	{
		Level level = Level.Build();
		// DEBUG on pad 1's character lets DPadUp kill it later; pad 2's character stands at -3.
		Join(level).DEBUG = true;
		Join(level, 2).transform.position = new Vector3(-3, 0.5f);
		level.Play("180");
		Transform cam = level.Camera.transform;
		// the bounds -8.5 to 2 are centred on -3.25, pulled halfway toward the QuinJet
		Assert.Equal(-1.6f, cam.position.x, 0.5f);
		// That framing needs a size of about 8.4. Once pad 1 is dead and pad 2 pilots, the camera
		// centres on x 0 at the minimum size of 5.
		Assert.Equal(8.4f, Camera.main.orthographicSize, 0.1f);
		level.Play("1 pad1.DPadUp");
		level.Play("1 pad2.Action4");
		level.Play("180");
		Assert.NotNull(level.Pilot);
		Assert.Equal(0, cam.position.x, 0.1f);
		Assert.Equal(5, Camera.main.orthographicSize, 0.1f);
		// A shake moves the camera off x 0 within 10 frames.
		Events.instance.Raise(new CameraShakeEvent(1, 1, false));
		Assert.True(Within(10, () => Mathf.Abs(cam.position.x) > 0.1f));
		// with the QuinJet lost and every character dead, it keeps its last framing
		level.QuinJet.GetComponent<Health>().TakeDamage(500, null);
		level.Play("1");
		foreach (PlayerController pc in Object.FindObjectsOfType<PlayerController>()) { pc.GetComponent<Health>().TakeDamage(100, null); }
		level.Play("60");
		Assert.Equal(5, Camera.main.orthographicSize, 0.1f);
		// No error is logged while every target of the camera disappears.
		Assert.DoesNotContain(Engine.Log, l => l.StartsWith("Error:"));
	}

	[Fact]
	public void SmartCamera()
	{
		// Built with SmartCamera, after 300 frames the camera sits at the midpoint of the player
		// and the QuinJet, 10 units back on z.
		Level level = Level.Build(1, "SmartCamera");
		Transform cam = Camera.main.transform;
		PlayerController pc = Join(level);
		pc.DEBUG = true;
		level.Play("300");
		Vector3 average = (pc.transform.position + level.QuinJet.transform.position) / 2 + new Vector3(0, 0, -10);
		Assert.True(Vector3.Distance(average, cam.position) < 0.01f);
		// DPadUp with DEBUG kills the player, and the camera then settles on the QuinJet alone.
		level.Play("1 pad1.DPadUp");
		level.Play("300");
		Assert.True(Vector3.Distance(level.QuinJet.transform.position + new Vector3(0, 0, -10), cam.position) < 0.01f);
		Events.instance.Raise(new CameraShakeEvent(1, 1, false));
		Assert.True(Within(10, () => Vector3.Distance(level.QuinJet.transform.position + new Vector3(0, 0, -10), cam.position) > 0.05f));
		// F1 switches debug drawing: on after the first press, off after the second.
		level.Play("1 F1");
		bool drawn = level.SmartCamera.IsDebugDrawEnabled;
		level.Play("1");
		level.Play("1 F1");
		Assert.Equal(new[] { true, false }, new[] { drawn, level.SmartCamera.IsDebugDrawEnabled });
	}

	[Fact]
	public void OffscreenTracking()
	{
		Level level = Level.Build();
		level.Play("2");
		// the crystal at x -11.5 is off the starting view
		Assert.Equal(1, Arrows(Color.magenta));
		PlayerController pc = Join(level);
		// Sixty frames after the player joins, the crystal's arrow is gone.
		level.Play("60");
		Assert.Equal(0, Arrows(Color.magenta));
		// At (60, 10) the player is off screen: a red arrow appears within 2 frames, and 60 frames
		// later the player and the arrow are both gone.
		pc.transform.position = new Vector3(60, 10);
		level.Play("2");
		Assert.Equal(1, Arrows(Color.red));
		level.Play("60");
		Assert.False(pc);
		Assert.Equal(0, Arrows(Color.red));
		// a player dying of damage off screen takes its arrow along
		PlayerController blue = Join(level, 2);
		blue.transform.position = new Vector3(60, 10);
		level.Play("2");
		Assert.Equal(1, Arrows(Color.blue));
		blue.GetComponent<Health>().TakeDamage(100, null);
		level.Play("1");
		Assert.Equal(0, Arrows(Color.blue));
	}

	[Fact]
	public void Clouds()
	{
		Level level = Level.Build();
		level.Play("1");
		BackgroundCloud[] clouds = Object.FindObjectsOfType<BackgroundCloud>();
		float[] speeds = clouds.Select(c => -c.GetComponent<Rigidbody2D>().velocity.x).ToArray();
		// By leftward speed the clouds fall into bands of 5 fast ones, 10 middle ones and 15 slow
		// ones.
		Assert.Equal(new[] { 5, 10, 15 }, new[] { speeds.Count(s => s >= 0.8f), speeds.Count(s => s >= 0.3f && s <= 0.6f), speeds.Count(s => s > 0 && s <= 0.3f) });
		// near clouds are the big ones
		Assert.All(clouds, c => Assert.Equal(c.transform.lossyScale.x >= 8, -c.GetComponent<Rigidbody2D>().velocity.x >= 0.8f));
		Camera cam = Camera.main;
		BackgroundCloud cloud = clouds.First(c => Mathf.Abs(c.transform.position.x - cam.transform.position.x) < 5);
		// Sent to x -100, far off the left side, the cloud is moved back in from the other side on
		// the next frame.
		cloud.transform.position = new Vector3(-100, 0);
		level.Play("1");
		// just past the right edge
		Assert.Equal(cam.transform.position.x + cam.orthographicSize * cam.aspect + cloud.transform.lossyScale.x / 2, cloud.transform.position.x, 2);
	}

	[Fact]
	public void JetpackJumpModes()
	{
		// Build returns null for Burst with Sideways, and the test expects that; Burst with
		// StraightUp is used instead.
		Assert.Null(Level.Build(1, "JetpackJump", "Burst", "Sideways"));
		Level level = Level.Build(1, "JetpackJump", "Burst", "StraightUp");
		Rigidbody2D body = level.Jumper.GetComponent<Rigidbody2D>();
		// Space charges the jump. With the stick left during the charge, the jumper moves at -10
		// and its sprite is squashed to (1.4, 0.3).
		level.Play("30 Space");
		level.Play("30 Space pad1.LeftStick=-1,0");
		Assert.Equal(new Vector3(1.4f, 0.3f, 1), level.Jumper.GetComponentInChildren<SpriteRenderer>().transform.localScale);
		Assert.Equal(-10, body.velocity.x, 0.1f);
		level.Play("1");
		// a full charge leaps at 0.7 of jetForce 7
		Assert.Equal(4.9f, body.velocity.y, 0.1f);

		level = Level.Build(1, "JetpackJump", "ContinuousOnPress", "AnyDirection");
		body = level.Jumper.GetComponent<Rigidbody2D>();
		// ContinuousOnPress with AnyDirection: Space held with the stick left pushes the jumper at
		// -7.
		level.Play("30 Space pad1.LeftStick=-1,0");
		Assert.Equal(-7, body.velocity.x, 0.1f);
		// on release the stick steers at moveSpd again
		level.Play("25 pad1.LeftStick=1,0");
		Assert.Equal(10, body.velocity.x, 0.1f);
	}

	[Fact]
	public void DamageFlash()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level);
		level.Play("1");
		Material material = pc.GetComponentInChildren<SpriteRenderer>().sharedMaterials[0];
		// A one-point hit flashes the _Highlight colour: its red is near 0.5 after 6 frames and it
		// is black again after 15.
		pc.GetComponent<Health>().TakeDamage(1, null);
		level.Play("6");
		Assert.Equal(0.5f, material.GetColor("_Highlight").r, 0.05f);
		level.Play("9");
		Assert.Equal(Color.black, material.GetColor("_Highlight"));
		// A bare SpriteRenderer gives SpriteShaderHelper no suitable material, which makes it log
		// the error checked below.
		GameObject plain = new GameObject("Plain");
		plain.AddComponent<SpriteRenderer>();
		plain.AddComponent<SpriteShaderHelper>();
		level.Play("1");
		Assert.Contains("Error: SpriteShaderHelper failed to find appropriate material on local SpriteRenderer", Engine.Log);
	}

	[Fact]
	public void ParticleMaterials()
	{
		Level level = Level.Build();
		PlayerController pc = Join(level);
		level.Play("1");
		// The character's two PMan children, JetBurst and JetTrail, each use a single material
		// named Particles.
		Renderer[] renderers = pc.GetComponentsInChildren<PMan>().Select(p => p.GetComponent<Renderer>()).ToArray();
		Assert.Equal(new[] { "JetBurst", "JetTrail" }, renderers.Select(r => r.name));
		Assert.All(renderers, r => Assert.Equal("Particles", r.sharedMaterials.Single().name));
	}

	[Fact]
	public void DebugKill()
	{
		Level level = Level.Build();
		PlayerController red = Join(level);
		PlayerController blue = Join(level, 2);
		blue.transform.position = new Vector3(3, 0.5f);
		Goomba goomba = Spawn<Goomba>(level, -14, 0.5f);
		level.Play("5");
		// The goomba at -14 watches only red; blue at x 3 is out of its reach.
		Assert.Equal(new[] { red.transform }, goomba.watchedEnemies);
		// DPadUp without DEBUG leaves red alive. With DEBUG it kills red, which also drops red
		// from the goomba's watch list while blue lives on.
		level.Play("1 pad1.DPadUp");
		Assert.True(red);
		red.DEBUG = true;
		level.Play("1");
		level.Play("1 pad1.DPadUp");
		Assert.False(red);
		Assert.True(blue);
		Assert.Empty(goomba.watchedEnemies);
		level.Play("120");
		// the camera frames the QuinJet and blue only
		Assert.Equal(5, Camera.main.orthographicSize, 0.1f);
		Assert.DoesNotContain(Engine.Log, l => l.StartsWith("Error:"));
	}
}
