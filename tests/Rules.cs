/*
 * Checks single components and branches one at a time: the order and duplicate handling of the
 * Events hub, the limits of Health and Fuel, enemy target choice by aggression, QuinJet seats and
 * ejection, the camera's zoom limits, tracker arrows, the spawner's count and the title card. Join
 * presses Action1 on the first n pads in one input line and returns their characters in the order
 * of their device in level.Pads, so p[0] belongs to pad 1. The heard list is an instance field,
 * and xUnit builds a new class instance for each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;
using Object = UnityEngine.Object;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class Rules
{
	/// <summary>
	/// Pong derives from Ping, so raising it shows that listeners are matched by the exact event
	/// type and not by a base type.
	/// </summary>
	class Ping : GameEvent { }
	class Pong : Ping { }
	readonly List<string> heard = new List<string>();
	void A(Ping e) { heard.Add("a"); }
	void B(Ping e) { heard.Add("b"); }

	static PlayerController[] Join(Level level, int n)
	{
		level.Play("2 " + string.Join(" ", Enumerable.Range(1, n).Select(i => "pad" + i + ".Action1")));
		level.Play("2");
		return Object.FindObjectsOfType<PlayerController>().OrderBy(p => Array.IndexOf(level.Pads, p.Player.InputDevice)).ToArray();
	}

	static void Put(Component c, float x, float y = 0.5f) { c.transform.position = new Vector3(x, y); }


	[Fact]
	public void EventsCallInOrderOnceAndOnlyTheirType()
	{
		Events hub = Events.instance;
		hub.AddListener<Ping>(A);
		hub.AddListener<Ping>(B);
		// Adding A a second time does not add a second call: raising Ping gives a then b once
		// each, and raising Pong reaches no Ping listener.
		hub.AddListener<Ping>(A);
		hub.Raise(new Ping());
		hub.Raise(new Pong());
		Assert.Equal(new[] { "a", "b" }, heard);
		// A is removed twice and B is removed under the wrong type; only A goes, and B still hears
		// Ping.
		hub.RemoveListener<Ping>(A);
		hub.RemoveListener<Ping>(A);
		hub.RemoveListener<Pong>(B);
		hub.Raise(new Ping());
		Assert.Equal(new[] { "a", "b", "b" }, heard);
		hub.RemoveListener<Ping>(B);
		hub.Raise(new Ping());
		Assert.Equal(3, heard.Count);
	}

	[Fact]
	public void HealthDiesOnceAndFuelRefusesWhatIsNotLeft()
	{
		// Engine.Reset clears the scene left by earlier tests. MaxHealth is set before the first
		// Step, so health starts at 50.
		Engine.Reset();
		GameObject go = new GameObject("Thing");
		Health health = go.AddComponent<Health>();
		Fuel fuel = go.AddComponent<Fuel>();
		health.MaxHealth = 50;
		Engine.Step();
		List<string> seen = new List<string>();
		health.OnDamageTaken += (amount, culprit) => seen.Add(amount + " " + culprit.name);
		health.OnDeath += culprit => seen.Add("dead " + culprit.name);
		// A hit of 30 leaves 20, then 40 kills with Bat as the culprit and health stays at 0. The
		// later hit of 10 raises no event at all.
		health.TakeDamage(30, new GameObject("Goomba").transform);
		health.TakeDamage(40, new GameObject("Bat").transform);
		health.TakeDamage(10, go.transform);
		Assert.Equal(new[] { "30 Goomba", "40 Bat", "dead Bat" }, seen);
		Assert.Equal(0, health.CurrentHealth);

		// Fuel starts at 100: 60 leaves 40, a request for 41 is refused and takes nothing, exactly
		// 40 is allowed, and RechargeFuel refills to 100.
		Assert.True(fuel.ConsumeFuel(60));
		Assert.False(fuel.ConsumeFuel(41));
		Assert.Equal(40, fuel.CurrentFuel);
		Assert.True(fuel.ConsumeFuel(40));
		fuel.RechargeFuel();
		Assert.Equal(100, fuel.CurrentFuel);
	}

	[Fact]
	public void EnemyPicksTargetsByAggression()
	{
		Level level = Level.Build();
		// With minEnemies 0 no extra enemies appear to disturb the targets. All three players
		// start far from the goomba at -14, out of its watch.
		level.Spawner.minEnemies = 0;
		PlayerController[] p = Join(level, 3);
		Put(p[0], 4);
		Put(p[1], 6);
		Put(p[2], 5);
		Goomba e = Spawn<Goomba>(level, -14, 0.5f);
		e.maxMoveSpeed = 0;
		level.Play("1");
		// An aggressive goomba takes p[1] when p[1] enters at -8, then switches to p[0] at -11,
		// which is nearer.
		e.aggression = EnemyControl.Aggression.Aggressive;
		Put(p[1], -8);
		level.Play("2");
		Assert.Equal(p[1].transform, e.currentEnemy);
		Put(p[0], -11);
		level.Play("2");
		Assert.Equal(p[0].transform, e.currentEnemy);

		// Once p[1] has hurt it, the goomba keeps p[1], even when p[0] leaves and comes back
		// nearer.
		e.GetComponent<Health>().TakeDamage(1, p[1].transform);
		Put(p[0], 4);
		level.Play("2");
		Assert.Equal(p[1].transform, e.currentEnemy);
		Put(p[0], -11);
		level.Play("2");
		Assert.Equal(p[1].transform, e.currentEnemy);

		// Defensive drops that grudge and takes the nearest watched player, here p[0]. When p[0]
		// and then p[1] move away, the target passes to p[1] and then to null.
		e.aggression = EnemyControl.Aggression.Defensive;
		level.Play("1");
		Assert.Equal(p[0].transform, e.currentEnemy);
		Put(p[0], 4);
		level.Play("2");
		Assert.Equal(p[1].transform, e.currentEnemy);
		Put(p[1], 6);
		level.Play("2");
		Assert.Null(e.currentEnemy);

		// the target dies with two others watched: the nearer of them is taken
		Put(p[0], -11);
		Put(p[1], -7);
		Put(p[2], -9);
		level.Play("2");
		Assert.Equal(p[0].transform, e.currentEnemy);
		// Damage 100 kills p[0]; TakeDamage accepts a null culprit.
		p[0].GetComponent<Health>().TakeDamage(100, null);
		level.Play("2");
		Assert.Equal(p[2].transform, e.currentEnemy);
	}

	[Fact]
	public void QuinJetEjectsEachKindAndRefillsSeatsInOrder()
	{
		Level level = Level.Build();
		PlayerController[] p = Join(level, 4);
		QuinJet jet = level.QuinJet;
		// Using the jet with all four makes p[0] the pilot and seats p[1] to p[3]. Using it again
		// for p[1] and p[3] ejects them, leaving only p[2] on a spring.
		foreach (PlayerController pc in p) { jet.Use(pc); }
		level.Play("1");
		jet.Use(p[1]);
		jet.Use(p[3]);
		level.Play("1");
		Assert.Equal(new[] { p[2].GetComponent<Rigidbody2D>() }, jet.GetComponentsInChildren<SpringJoint2D>().Select(j => j.connectedBody));
		// p[1] is moved out of the way, and p[3] boarding again takes the freed central seat
		// first.
		Put(p[1], -8);
		jet.Use(p[3]);
		Assert.Equal(jet.centralSeat.position, p[3].transform.position);

		Player pilot = p[0].Player;
		// Two rounds show that ejecting and reboarding the pilot still works after a first round.
		// Each time, the character appears within 0.2 of PlayerSpawnPosition and is gone again
		// after boarding.
		for (int i = 0; i < 2; i++)
		{
			Vector3 spawn = jet.PlayerSpawnPosition.position;
			level.Play("1 pad1.Action4");
			level.Play("1");
			PlayerController back = Object.FindObjectsOfType<PlayerController>().Single(pc => pc.Player == pilot);
			Assert.Null(level.Pilot);
			Assert.True(Vector3.Distance(spawn, back.transform.position) < 0.2f);
			level.Play("1 pad1.Action4");
			level.Play("1");
			Assert.Equal(pilot, level.Pilot);
			Assert.DoesNotContain(Object.FindObjectsOfType<PlayerController>(), pc => pc.Player == pilot);
		}
	}

	[Fact]
	public void CameraZoomStaysBetweenMaxZoomAndMinZoon()
	{
		Level level = Level.Build();
		PlayerController p = Join(level, 1)[0];
		Put(p, -19);
		Put(level.QuinJet, 19, 3);
		// With the player at -19 and the jet at 19, 180 frames bring the zoom to its upper limit
		// of 20. With the two close together, it settles at the lower limit of 5.
		level.Play("180");
		Assert.InRange(Camera.main.orthographicSize, 19.9f, 20);
		Put(p, 15);
		Put(level.QuinJet, 17, 1);
		level.Play("240");
		Assert.InRange(Camera.main.orthographicSize, 5, 5.1f);
	}

	[Fact]
	public void TrackerArrowsSitAtTheEdgeTheTargetIsPast()
	{
		Level level = Level.Build();
		level.Play("2");
		Camera cam = Camera.main;
		// Half-width and half-height of the view in world units. The arrows are expected in the
		// outer fifth on the side where the island lies, and within 1 of the centre on the other
		// axis.
		float w = cam.orthographicSize * cam.aspect, h = cam.orthographicSize;
		Put(level.Island, 40, 0);
		level.Play("1");
		Assert.Equal(2, Level.Arrows().Length);
		foreach (SpriteRenderer a in Level.Arrows())
		{
			Assert.InRange(a.transform.position.x - cam.transform.position.x, w * 0.8f, w);
			Assert.InRange(a.transform.position.y - cam.transform.position.y, -1, 1);
		}
		Put(level.Island, 0, 40);
		level.Play("1");
		foreach (SpriteRenderer a in Level.Arrows())
		{
			Assert.InRange(a.transform.position.y - cam.transform.position.y, h * 0.8f, h);
			Assert.InRange(a.transform.position.x - cam.transform.position.x, -1, 1);
		}
		Assert.Equal(2, Level.Arrows().Length);
	}

	[Fact]
	public void TrackerKillsOnlyAfterASecondOffScreen()
	{
		Level level = Level.Build();
		PlayerController p = Join(level, 1)[0];
		Put(p, -19);
		Put(level.QuinJet, 40, 3);
		int frames = 0;
		// Steps until the red arrow appears, for at most 120 frames, so the count starts when the
		// player is first tracked off screen. Fifty-nine more frames leave the player alive, and
		// two more destroy it.
		while (Arrows(Color.red) == 0 && frames++ < 120) { level.Play("1"); }
		level.Play("59");
		Assert.True(p);
		level.Play("2");
		Assert.False(p);
	}

	[Fact]
	public void SpawnerKeepsItsCountAndIgnoresOtherKills()
	{
		Level level = Level.Build();
		level.Spawner.minEnemies = 2;
		level.Play("600");
		// minEnemies 2 plus the AATurret makes 3. Killing the turret does not make the spawner
		// replace it, so 2 remain.
		Assert.Equal(3, Object.FindObjectsOfType<EnemyControl>().Length);
		level.AATurret.GetComponent<Health>().TakeDamage(100, null);
		level.Play("300");
		Assert.Equal(2, Object.FindObjectsOfType<EnemyControl>().Length);
	}

	[Fact]
	public void TitlecardShowsTheLatestResultAndSlidesDown()
	{
		Level level = Level.Build();
		// With DEBUG on, W and L each set both texts. The card starts at y 300, and 300 frames
		// bring it down to 0.
		level.Titlecard.DEBUG = true;
		level.Play("1");
		Assert.Equal(300, level.Titlecard.GameCompletedText.rectTransform.anchoredPosition.y);
		level.Play("1 W");
		Assert.Equal("YOU WIN", level.Titlecard.GameCompletedText.text);
		Assert.Equal("YOU WIN", level.Titlecard.SubText.text);
		level.Play("1 L");
		Assert.Equal("YOU LOSE", level.Titlecard.GameCompletedText.text);
		Assert.Equal("YOU LOSE", level.Titlecard.SubText.text);
		level.Play("300");
		Assert.InRange(level.Titlecard.GameCompletedText.rectTransform.anchoredPosition.y, 0, 0.1f);
	}
}
