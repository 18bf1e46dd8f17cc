/*
 * Builds a whole playable level in code and then drives it from text. Build resets the engine with
 * the seed, attaches four pads, and creates the ground, the director with its character prefab,
 * the QuinJet, a floating island with two crystals, a spawner holding four enemy templates, an
 * anti-air turret, the chosen camera, an optional jumper, the tracker, the clouds and the title
 * card. Play turns one input line into key and pad states, releases every pad control, applies the
 * new states and steps the engine. Screen then reads the live objects back as text, one line per
 * thing. The small factories share Make, Box, Body and Sprite for transforms, colliders,
 * rigidbodies and sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using InControl;
using SP;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part of the game: builds the level's objects in code, as its scene and prefabs
/// would hold them (art is blank), and plays it frame by frame from typed input.
/// </summary>
public class Level
{
	/// <summary>
	/// Play addresses these as pad1 to pad4, which are indexes 0 to 3. Build attaches each one to
	/// InputManager, so GameDirector's loop over InputManager.Devices sees them.
	/// </summary>
	public InputDevice[] Pads = new InputDevice[4];
	public GameDirector Director;
	public QuinJet QuinJet;
	public FloatingIsland Island;
	public SpawnControl Spawner;
	public AATurret AATurret;
	public GameCamera Camera;
	public SmartCamera SmartCamera;
	public JetpackJump Jumper;
	public CharacterTracker Tracker;
	public CloudManager Clouds;
	public TitlecardManager Titlecard;
	public GameObject Terrain, ArrowPrefab, ExplosionTemplate;
	/// <summary>
	/// Keyed by each enemy template's GameObject name, such as Goomba or ShootingBat. SpawnerObject
	/// fills it.
	/// </summary>
	public Dictionary<string, GameObject> Enemies = new Dictionary<string, GameObject>();
	/// <summary>
	/// Only QuinJet.OnPilotChanged sets this, through the handler added in Build; Screen prints "-"
	/// while it is null.
	/// </summary>
	public Player Pilot;

	/// <summary>
	/// Parallel to colourNames: ColourName finds a colour's index here and returns the name at that
	/// index. Build also hands this array to GameDirector.PlayerColours, so players join as red,
	/// blue, green, then yellow.
	/// </summary>
	static readonly Color[] colours = { Color.red, Color.blue, Color.green, Color.yellow };
	static readonly string[] colourNames = { "red", "blue", "green", "yellow" };
	/// <summary>
	/// Sprite gives every sprite it makes this material as its only shared material.
	/// </summary>
	static readonly Material harrisSprites = new Material("HarrisSprites");
	/// <summary>
	/// CharacterPrefab gives each jet particle system this material through PMan.
	/// </summary>
	static readonly Material particles = new Material("Particles");

	/// <summary>
	/// The level, with the camera and jetpack rigs the scene uses, or another named by the rig:
	/// `SmartCamera`, or `JetpackJump <FireMode> <Directionality>` for an added jumper. Null, once
	/// reported, for an unknown rig.
	/// </summary>
	public static Level Build(int seed = 1, params string[] rig)
	{
		// The zero defaults give the out arguments a definite value, because the && chain below
		// may stop before Mode assigns them. They are read only when jumper is true.
		JetpackJump.FireMode fireMode = 0;
		JetpackJump.Directionality directionality = 0;
		// True only for the single word SmartCamera. "SmartCamera x" matches neither form and is
		// refused.
		bool smart = rig.SequenceEqual(new[] { "SmartCamera" });
		// Needs exactly three words. Mode accepts only declared enum names, so "JetpackJump 1 0"
		// is refused even though the numbers would parse.
		bool jumper = rig.Length == 3 && rig[0] == "JetpackJump" && Mode(rig[1], out fireMode) && Mode(rig[2], out directionality);
		// An empty rig builds the default scene. A refused rig returns before Engine.Reset, so
		// nothing is created.
		if (rig.Length > 0 && !smart && !jumper)
		{
			System.Console.WriteLine("unknown rig, not played: " + string.Join(" ", rig));
			return null;
		}
		// Runs before any object is made. Program always passes seed 1.
		Engine.Reset(seed);
		Level level = new Level();
		Make("InControl").AddComponent<InControlManager>();
		// The device list is emptied first, so it holds the four pads attached below.
		InputManager.Devices.Clear();
		for (int i = 0; i < 4; i++)
		{
			level.Pads[i] = new InputDevice();
			InputManager.AttachDevice(level.Pads[i]);
		}

		// The ground runs from x -20 to the ledge at x 20, its top at y 0.
		level.Terrain = Make("Ground", new Vector3(0, -1), null, Tags.Terrain, Layers.Terrain);
		// Centred at (0, -1), a 40 by 2 box spans x -20 to 20 and y -2 to 0.
		Box(level.Terrain, 40, 2);

		level.ExplosionTemplate = ExplosionPrefab();
		// This registers the template under the exact path that Explosion passes to
		// Resources.Load. Every Enemy call gets its DeathFX from that path, so this step must come
		// before SpawnerObject and the AATurret below.
		Engine.AddResource("Explosions/BasicExplosion/BasicExplosion", level.ExplosionTemplate);

		level.Director = Make("GameDirector").AddComponent<GameDirector>();
		level.Director.PlayerCharacterPrefab = CharacterPrefab();
		// Parented to the director; Make keeps the world position (-8, 0.5) when it parents.
		level.Director.SpawnPoint = Make("SpawnPoint", new Vector3(-8, 0.5f), level.Director.transform).transform;
		level.Director.PlayerColours = colours;

		level.QuinJet = QuinJetObject(new Vector3(0, 0.5f));
		// The lambda captures level, so Pilot follows every later pilot change the jet reports.
		level.QuinJet.OnPilotChanged += p => level.Pilot = p;
		level.Island = IslandObject(new Vector3(-10, 4));
		level.Spawner = SpawnerObject(level, new Vector3(14, 0.5f));
		// A sense value of 20 gives this turret a 40 by 20 sensing trigger centred at x -17.
		level.AATurret = Enemy<AATurret>("AATurret", new Vector3(-17, 0.5f), 20);
		level.AATurret.turretBarrel = Make("Barrel", new Vector3(-17, 1), level.AATurret.transform).transform;
		level.AATurret.bulletSpawnPoint = Make("Muzzle", new Vector3(-17, 1.5f), level.AATurret.transform).transform;
		level.AATurret.BulletPrefab = BulletPrefab<AATurretBullet>("AATurretBullet", Layers.EnemyBullets);
		level.AATurret.ShotFX = PuffPrefab("AAShotFX", 0.2f, 0.3f, false);
		// Overrides the maxMoveSpeed of 2 that Enemy sets.
		level.AATurret.maxMoveSpeed = 0;
		level.AATurret.ShootRange = 12;
		level.AATurret.stopShootRange = 15;
		level.AATurret.ShotTiming = 0.5f;

		GameObject cam = Make("Main Camera", new Vector3(0, 0.5f, -10), null, "MainCamera");
		cam.AddComponent<UnityEngine.Camera>().orthographicSize = 5;
		// With SmartCamera, CameraFollowTarget goes on the character prefab, so every character
		// spawned from it carries one, and on the jet. Otherwise a GameCamera is used, with no
		// startup targets and the jet's collider as its priority target.
		if (smart)
		{
			level.SmartCamera = cam.AddComponent<SmartCamera>();
			level.Director.PlayerCharacterPrefab.AddComponent<CameraFollowTarget>();
			level.QuinJet.gameObject.AddComponent<CameraFollowTarget>();
		}
		else
		{
			level.Camera = cam.AddComponent<GameCamera>();
			level.Camera.StartupTargets = new Collider2D[0];
			level.Camera.ZoomFactor = 1.6f;
			level.Camera.PriorityTarget = level.QuinJet.GetComponent<Collider2D>();
		}
		if (jumper)
		{
			// The jumper starts at the spawn point, (-8, 0.5), the same place characters appear.
			GameObject go = Make("Jumper", level.Director.SpawnPoint.position);
			Body(go, false, 1);
			Box(go, 1, 1);
			Sprite(Make("Sprite", go.transform.position, go.transform));
			Make("Jet", go.transform.position, go.transform).AddComponent<ParticleSystem>();
			level.Jumper = go.AddComponent<JetpackJump>();
			level.Jumper.fMode = fireMode;
			level.Jumper.directionality = directionality;
		}

		level.Tracker = Make("CharacterTracker").AddComponent<CharacterTracker>();
		level.Tracker.StartFollowTargets = new FollowTarget[0];
		// Every instance of this template is named "Arrow(Clone)", which is the name Arrows
		// searches for.
		level.ArrowPrefab = Engine.Template(Make("Arrow"));
		Sprite(level.ArrowPrefab);
		level.Tracker.OffscreenIndicatorPrefab = level.ArrowPrefab;

		level.Clouds = Make("CloudManager").AddComponent<CloudManager>();
		GameObject cloud = Engine.Template(Make("Cloud"));
		Sprite(cloud);
		Body(cloud, true, 0);
		cloud.AddComponent<BackgroundCloud>();
		level.Clouds.cloudPrefab = cloud;
		// Each layer has its own two sprite objects. Screen sorts clouds into layers by which
		// array holds their sprite, so the arrays must not share one.
		level.Clouds.nearCloudSprites = new[] { new Sprite(), new Sprite() };
		level.Clouds.midCloudSprites = new[] { new Sprite(), new Sprite() };
		level.Clouds.farCloudSprites = new[] { new Sprite(), new Sprite() };

		level.Titlecard = Make("Canvas").AddComponent<TitlecardManager>();
		level.Titlecard.TitleCard = Make("TitleCard").AddComponent<Image>();
		level.Titlecard.TitleCard.rectTransform.rect = new Rect(0, 0, 1920, 400);
		level.Titlecard.StartPrompt = Make("StartPrompt").AddComponent<Text>();
		level.Titlecard.StartPrompt.text = "PRESS A TO JOIN";
		level.Titlecard.GameCompletedText = Make("GameCompletedText").AddComponent<Text>();
		level.Titlecard.GameCompletedText.rectTransform.rect = new Rect(0, 0, 1200, 200);
		level.Titlecard.SubText = Make("SubText").AddComponent<Text>();
		return level;
	}

	/// <summary>
	/// Plays one input line, `frames [held ...]`: each held item is a KeyCode name or a pad control
	/// (`pad1.Action1`, `pad2.LeftStick=x,y`), held for all the frames; the rest is released. Returns
	/// false, and runs nothing, for a line that names an unknown key or control.
	/// </summary>
	public bool Play(string line)
	{
		// A null separator splits on any whitespace, and RemoveEmptyEntries drops the empty items
		// that runs of spaces would leave.
		string[] items = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		int frames;
		// The frame count must be a non-negative integer. A count of 0 sets the input without
		// stepping any frame.
		if (items.Length == 0 || !int.TryParse(items[0], out frames) || frames < 0) { return Refuse(line); }
		List<KeyCode> keys = new List<KeyCode>();
		List<Action> controls = new List<Action>();
		foreach (string item in items.Skip(1))
		{
			KeyCode key;
			// The limit of three parts keeps the value whole. For example, "pad2.LeftStick=0.5,1"
			// becomes "pad2", "LeftStick" and "0.5,1". A key name such as "Space" stays as one
			// part.
			string[] parts = item.Split(new[] { '.', '=' }, 3);
			// Only "pad1" to "pad4" followed by a control give a pad number. Anything else gives
			// 0, and the item is then tried as a key, so "pad5.Action1" is refused.
			int pad = parts.Length > 1 && parts[0].StartsWith("pad") && int.TryParse(parts[0].Substring(3), out pad) && pad >= 1 && pad <= 4 ? pad : 0;
			// Reflection looks up a public InputDevice property named after the dot and reads it
			// from that pad. An unknown name yields null.
			object control = pad == 0 ? null : typeof(InputDevice).GetProperty(parts[1])?.GetValue(Pads[pad - 1]);
			string[] xy = parts.Length == 3 ? parts[2].Split(',') : new string[0];
			float x = 0, y = 0;
			// Enum.TryParse also accepts numbers and comma lists. IsDefined and the leading-digit
			// test make only single declared KeyCode names count. The item is never empty, so
			// item[0] is safe to read.
			if (pad == 0 && Enum.TryParse(item, out key) && Enum.IsDefined(typeof(KeyCode), key) && !char.IsDigit(item[0]))
			{
				keys.Add(key);
			}
			else if (control is InputControl button && parts.Length == 2 && parts[1] != "LeftStickX")
			{
				// A button takes no "=value", and "pad1.LeftStickX" is refused rather than
				// pressed. Setting controls is deferred so that a later refused item leaves every
				// pad untouched.
				controls.Add(() => button.RawValue = 1);
			}
			else if (control is TwoAxisInputControl stick && xy.Length == 2 && float.TryParse(xy[0], out x) && float.TryParse(xy[1], out y))
			{
				// x and y are declared inside the loop, so each lambda keeps its own pair.
				controls.Add(() => stick.RawVector = new Vector2(x, y));
			}
			else { return Refuse(item); }
		}
		// Every button and stick on all four pads is zeroed first, so anything this line does not
		// name is released.
		foreach (InputDevice device in Pads)
		{
			foreach (var property in typeof(InputDevice).GetProperties())
			{
				object control = property.GetValue(device);
				if (control is InputControl button) { button.RawValue = 0; }
				if (control is TwoAxisInputControl stick) { stick.RawVector = Vector2.zero; }
			}
		}
		// This runs after the reset above, so the controls named on this line win.
		controls.ForEach(set => set());
		// The keys from this line are passed on even when the list is empty.
		Engine.Hold(keys);
		for (int i = 0; i < frames; i++) { Engine.Step(); }
		return true;
	}

	/// <summary>The mode of that name; numbers are not names.</summary>
	static bool Mode<T>(string name, out T mode) where T : struct
	{
		// TryParse would turn "2" into a value, so the name must also appear among the declared
		// names. For example, "2" is refused while a declared mode name is accepted.
		return Enum.TryParse(name, out mode) && Enum.GetNames(typeof(T)).Contains(name);
	}

	static bool Refuse(string what)
	{
		// Returns false so callers can return its result directly.
		System.Console.WriteLine("unknown key or control, line skipped: " + what);
		return false;
	}

	/// <summary>What the screen would show, one line a thing.</summary>
	public string Screen()
	{
		StringBuilder s = new StringBuilder();
		s.AppendLine(string.Format("== frame {0} time {1:F2}", Engine.frame, Time.time));
		foreach (PlayerController pc in UnityEngine.Object.FindObjectsOfType<PlayerController>())
		{
			s.AppendLine(string.Format("character {0} pos {1} vel {2} grounded {3} fuel {4:F0} health {5:F0} crystal {6} scale {7} flash {8:F2}",
				ColourName(pc.Player.playerColour), pc.transform.position, pc.GetComponent<Rigidbody2D>().velocity, pc.Grounded,
				pc.GetComponent<Fuel>().CurrentFuel, pc.GetComponent<Health>().CurrentHealth, pc._hasCrystal,
				pc.GetComponentInChildren<SpriteRenderer>().transform.localScale, Flash(pc)));
		}
		// Unity's bool conversion makes a destroyed QuinJet test false and skips this line.
		if (QuinJet)
		{
			// Riders are listed by the colour of each SpringJoint2D's connected body. Each of
			// those bodies must carry a PlayerController with a Player.
			s.AppendLine(string.Format("quinjet pos {0} rot {1:F1} health {2:F0} pilot {3} riders {4} flash {5:F2}", QuinJet.transform.position,
				QuinJet.GetComponent<Rigidbody2D>().rotation, QuinJet.GetComponent<Health>().CurrentHealth, Pilot ? ColourName(Pilot.playerColour) : "-",
				string.Join(",", QuinJet.GetComponentsInChildren<SpringJoint2D>().Select(j => ColourName(j.connectedBody.GetComponent<PlayerController>().Player.playerColour))),
				Flash(QuinJet)));
		}
		foreach (EnemyControl e in UnityEngine.Object.FindObjectsOfType<EnemyControl>())
		{
			// The target shows "-" when currentEnemy is null or destroyed.
			s.AppendLine(string.Format("enemy {0} pos {1} health {2:F0} target {3} flash {4:F2}", e.GetType().Name, e.transform.position,
				e.GetComponent<Health>().CurrentHealth, e.currentEnemy ? e.currentEnemy.name : "-", Flash(e)));
		}
		if (Jumper)
		{
			s.AppendLine(string.Format("jumper pos {0} vel {1} scale {2}", Jumper.transform.position, Jumper.GetComponent<Rigidbody2D>().velocity,
				Jumper.GetComponentInChildren<SpriteRenderer>().transform.localScale));
		}
		// Prints a group name and count for each kind, such as "shots PlayerBullet 2", or just
		// "shots" when none exist.
		s.AppendLine("shots" + Count(UnityEngine.Object.FindObjectsOfType<Bullet>()));
		// Explosions and smoke puffs are counted on one line; debris and muzzle flashes are
		// SmokeParticles too.
		s.AppendLine("effects" + Count(UnityEngine.Object.FindObjectsOfType<BasicExplosion>()) + Count(UnityEngine.Object.FindObjectsOfType<SmokeParticle>()));
		foreach (PowerCrystal c in UnityEngine.Object.FindObjectsOfType<PowerCrystal>()) { s.AppendLine("crystal pos " + c.transform.position); }
		if (Island)
		{
			// The island is built kinematic, so "falling" reads true once its body stops being
			// kinematic.
			s.AppendLine(string.Format("island pos {0} falling {1} alpha {2:F2}", Island.transform.position,
				!Island.GetComponent<Rigidbody2D>().isKinematic, Island.islandVisual.GetComponent<SpriteRenderer>().color.a));
		}
		UnityEngine.Camera cam = UnityEngine.Camera.main;
		// The debug state appears only when the SmartCamera rig was built.
		s.AppendLine(string.Format("camera pos {0} size {1:F2}{2}", cam.transform.position, cam.orthographicSize,
			SmartCamera ? " debug " + (SmartCamera.IsDebugDrawEnabled ? "on" : "off") : ""));
		foreach (SpriteRenderer arrow in Arrows())
		{
			s.AppendLine(string.Format("arrow pos {0} colour {1}", arrow.transform.position, ColourName(arrow.color)));
		}
		s.Append("clouds");
		BackgroundCloud[] allClouds = UnityEngine.Object.FindObjectsOfType<BackgroundCloud>();
		foreach (var layer in new[] { ("near", Clouds.nearCloudSprites), ("mid", Clouds.midCloudSprites), ("far", Clouds.farCloudSprites) })
		{
			BackgroundCloud[] clouds = allClouds.Where(c => layer.Item2.Contains(c.GetComponent<SpriteRenderer>().sprite)).ToArray();
			// DefaultIfEmpty adds a single 0, so Min and Max do not throw on an empty layer. An
			// empty near layer prints "near 0 x 0.0..0.0 speed 0.00..0.00".
			float[] xs = clouds.Select(c => c.transform.position.x).DefaultIfEmpty().ToArray();
			// Speeds are absolute x velocities, so direction is ignored.
			float[] speeds = clouds.Select(c => Mathf.Abs(c.GetComponent<Rigidbody2D>().velocity.x)).DefaultIfEmpty().ToArray();
			s.Append(string.Format(" {0} {1} x {2:F1}..{3:F1} speed {4:F2}..{5:F2}", layer.Item1, clouds.Length, xs.Min(), xs.Max(), speeds.Min(), speeds.Max()));
		}
		s.AppendLine();
		s.AppendLine(string.Format("titlecard y {0:F1} prompt alpha {1:F2} completed \"{2}\" y {3:F1}", Titlecard.TitleCard.rectTransform.anchoredPosition.y,
			Titlecard.StartPrompt.color.a, Titlecard.GameCompletedText.text, Titlecard.GameCompletedText.rectTransform.anchoredPosition.y));
		return s.ToString();
	}

	/// <summary>The things counted by the template they were made from, e.g. " PlayerBullet 2".</summary>
	static string Count(IEnumerable<Component> things)
	{
		// Dropping "(Clone)" groups instances with their template name. For example, two
		// "PlayerBullet(Clone)" objects give " PlayerBullet 2". GroupBy keeps the groups in the
		// order they first appear.
		return string.Concat(things.GroupBy(t => t.name.Replace("(Clone)", "")).Select(g => " " + g.Key + " " + g.Count()));
	}

	/// <summary>The red of the sprite material's damage flash.</summary>
	static float Flash(Component c)
	{
		// Reads the first SpriteRenderer on the object or its children, which for characters is
		// the child Sprite.
		return c.GetComponentInChildren<SpriteRenderer>().sharedMaterials[0].GetColor("_Highlight").r;
	}

	/// <summary>The tracker's off-screen arrows.</summary>
	public static SpriteRenderer[] Arrows()
	{
		// The exact name match leaves out the "Arrow" template itself.
		return UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.gameObject.name == "Arrow(Clone)").ToArray();
	}

	public static string ColourName(Color c)
	{
		int i = Array.IndexOf(colours, c);
		// Array.IndexOf compares with Equals, so a colour with any channel changed, such as a
		// lower alpha, is not named. It falls through to magenta or to Color.ToString.
		return i >= 0 ? colourNames[i] : c == Color.magenta ? "magenta" : c.ToString();
	}

	static GameObject CharacterPrefab()
	{
		GameObject go = Engine.Template(Make("PlayerCharacter", Vector3.zero, null, Tags.PlayerCharacter, Layers.Players));
		// Full gravity 2 with a 1 by 1 box; health and fuel both start at 100.
		Body(go, false, 2);
		Box(go, 1, 1);
		go.AddComponent<AudioSource>();
		go.AddComponent<Health>().MaxHealth = 100;
		go.AddComponent<Fuel>().MaxFuel = 100;
		PlayerController pc = go.AddComponent<PlayerController>();
		pc.BounceHeight = 8;
		pc.Acceleration = 40;
		pc.MaxFallSpdThreshold = 16;
		pc.JumpSound = new AudioClip();
		pc.BounceSound = new AudioClip();
		pc.ShootSound = new AudioClip();
		pc.BulletPrefab = BulletPrefab<Bullet>("PlayerBullet", Layers.PlayerBullets);
		pc.ShotFX = PuffPrefab("ShotFX", 0.2f, 0.3f, false);
		// On the Players layer like its parent; this is the renderer that Screen reads for scale
		// and flash.
		GameObject sprite = Make("Sprite", Vector3.zero, go.transform, null, Layers.Players);
		Sprite(sprite);
		sprite.AddComponent<SpriteShaderHelper>();
		Make("JetBurst", Vector3.zero, go.transform).AddComponent<ParticleSystem>().maxParticles = 40;
		Make("JetTrail", Vector3.zero, go.transform).AddComponent<ParticleSystem>().emissionRate = 10;
		// Covers both jets made just above, JetBurst and JetTrail, giving each a Renderer and PMan
		// with the shared particle material.
		foreach (ParticleSystem jet in go.transform.GetComponentsInChildren<ParticleSystem>())
		{
			jet.gameObject.AddComponent<Renderer>();
			jet.gameObject.AddComponent<PMan>().materials = new[] { particles };
		}
		return Engine.Template(go);
	}

	static QuinJet QuinJetObject(Vector3 at)
	{
		// Its layer is named "Quinjet", which is not the same string as Tags.QuinJet.
		GameObject go = Make("QuinJet", at, null, Tags.QuinJet, "Quinjet");
		Body(go, false, 1).mass = 1000;
		Box(go, 4, 1);
		go.AddComponent<Health>().MaxHealth = 500;
		go.AddComponent<AudioSource>();
		Sprite(Make("Hull", at, go.transform)).gameObject.AddComponent<SpriteShaderHelper>();
		QuinJet jet = go.AddComponent<QuinJet>();
		jet.thrustFactor = 10000;
		jet.rollForce = 2000;
		jet.sfxChargeUp = new AudioClip();
		// The seats sit 1 above the given point: one in the centre and one 1.5 to each side. The
		// spawn position is 2 above.
		jet.centralSeat = Make("CentralSeat", at + new Vector3(0, 1), go.transform).transform;
		jet.leftWingSeat = Make("LeftWingSeat", at + new Vector3(-1.5f, 1), go.transform).transform;
		jet.rightWingSeat = Make("RightWingSeat", at + new Vector3(1.5f, 1), go.transform).transform;
		jet.PlayerSpawnPosition = Make("PlayerSpawnPosition", at + new Vector3(0, 2), go.transform).transform;
		Minigun gun = go.AddComponent<Minigun>();
		gun.BulletPrefab = BulletPrefab<Bullet>("MinigunBullet", Layers.PlayerBullets);
		gun.ShotFX = PuffPrefab("MinigunShotFX", 0.2f, 0.3f, false);
		gun.ShootSound = new AudioClip();
		gun.muzzleSpeed = 20;
		return jet;
	}

	static FloatingIsland IslandObject(Vector3 at)
	{
		GameObject go = Make("FloatingIsland", at, null, Tags.Terrain, Layers.Terrain);
		// Kinematic with zero gravity, so the island stays at (-10, 4) until something changes its
		// body.
		Body(go, true, 0);
		FloatingIsland island = go.AddComponent<FloatingIsland>();
		// A 6 by 1 box; the two crystals sit 1.5 either side of its centre and 1 above.
		island.collider = Box(go, 6, 1);
		island.islandVisual = Make("IslandVisual", at, go.transform);
		Sprite(island.islandVisual);
		island.fallParticles = Make("FallParticles", at, go.transform).AddComponent<ParticleSystem>();
		island.crystals = new List<PowerCrystal>();
		foreach (float x in new[] { -1.5f, 1.5f })
		{
			GameObject crystal = Make("PowerCrystal", at + new Vector3(x, 1), go.transform, Tags.Crystal);
			// A trigger, so Bullet, which ignores trigger colliders, never stops on a crystal.
			Box(crystal, 0.5f, 1).isTrigger = true;
			Sprite(crystal);
			island.crystals.Add(crystal.AddComponent<PowerCrystal>());
		}
		island.disableTime = 1;
		island.fadeTime = 1;
		return island;
	}

	static SpawnControl SpawnerObject(Level level, Vector3 at)
	{
		GameObject go = Make("SpawnControl", at);
		go.AddComponent<Animator>();
		go.AddComponent<ParticleSystem>();
		SpawnControl spawner = go.AddComponent<SpawnControl>();
		spawner.minEnemies = 4;
		spawner.spawnRate = 2;

		// Each enemy template is made at the origin with sense 8, which gives a 16 by 8 sensing
		// trigger.
		Goomba goomba = Enemy<Goomba>("Goomba", Vector3.zero, 8);
		goomba.ShotFX = PuffPrefab("GoombaShotFX", 0.2f, 0.3f, false);
		goomba.ShootSound = new AudioClip();
		goomba.ShootRange = 3;
		goomba.stopShootRange = 3.5f;
		goomba.DamageAmount = 10;

		shootingGoomba shooter = Enemy<shootingGoomba>("shootingGoomba", Vector3.zero, 8);
		shooter.BulletPrefab = BulletPrefab<Bullet>("EnemyBullet", Layers.EnemyBullets);
		// The shooter, turret and bat reuse the goomba's ShotFX, and the turret and bat share the
		// shooter's bullet.
		shooter.ShotFX = goomba.ShotFX;
		shooter.ShootRange = 6;
		shooter.stopShootRange = 7;

		Turret turret = Enemy<Turret>("Turret", Vector3.zero, 8);
		turret.turretBarrel = Make("Barrel", new Vector3(0, 0.5f), turret.transform).transform;
		turret.BulletPrefab = shooter.BulletPrefab;
		turret.ShotFX = goomba.ShotFX;
		turret.ShootRange = 6;
		turret.stopShootRange = 7;
		turret.maxMoveSpeed = 0;

		ShootingBat bat = Enemy<ShootingBat>("ShootingBat", Vector3.zero, 8);
		// Overrides the gravity scale of 1 that Enemy gives every enemy.
		bat.GetComponent<Rigidbody2D>().gravityScale = 0;
		bat.BulletPrefab = shooter.BulletPrefab;
		bat.ShotFX = goomba.ShotFX;
		bat.ShootRange = 5;
		bat.Speed = 3;
		bat.maxMoveSpeed = 1;

		// Each template is registered in Enemies under its name and added to the spawner's
		// spawnable list.
		foreach (EnemyControl enemy in new EnemyControl[] { goomba, shooter, turret, bat })
		{
			Engine.Template(enemy.gameObject);
			level.Enemies[enemy.name] = enemy.gameObject;
			spawner.spawnableEnemies.Add(enemy.gameObject);
		}
		spawner.batObject = bat.gameObject;
		return spawner;
	}

	/// <summary>An enemy with its body, health, flashing sprite, watch points and a sensing trigger of the given half width.</summary>
	static T Enemy<T>(string name, Vector3 at, float sense) where T : EnemyControl
	{
		GameObject go = Make(name, at, null, Tags.Enemy, Layers.Enemies);
		Body(go, false, 1);
		Box(go, 1, 1);
		go.AddComponent<AudioSource>();
		go.AddComponent<Health>().MaxHealth = 50;
		Sprite(go);
		go.AddComponent<SpriteShaderHelper>();
		T enemy = go.AddComponent<T>();
		// Loaded from the path Build registered earlier, so this fails to find the explosion if it
		// runs before that call.
		enemy.DeathFX = Explosion();
		enemy.maxMoveSpeed = 2;
		enemy.ShotTiming = 1;
		// The watch points sit 0.6 to each side and 0.4 below centre, just past the edges of the 1
		// by 1 box near its bottom.
		enemy.leftWatch = Make("LeftWatch", at + new Vector3(-0.6f, -0.4f), go.transform).transform;
		enemy.rightWatch = Make("RightWatch", at + new Vector3(0.6f, -0.4f), go.transform).transform;
		// The box is 2 × sense wide and sense high, so 8 gives 16 by 8. It sits on the Ignore
		// Raycast layer, and Bullet ignores triggers, so it never absorbs shots.
		Box(Make("Sense", at, go.transform, null, "Ignore Raycast"), sense * 2, sense).isTrigger = true;
		return enemy;
	}

	static GameObject Explosion() { return Resources.Load<GameObject>("Explosions/BasicExplosion/BasicExplosion"); }

	static GameObject ExplosionPrefab()
	{
		GameObject go = Engine.Template(Make("BasicExplosion"));
		BasicExplosion explosion = go.AddComponent<BasicExplosion>();
		explosion.sfxExplosion = new AudioClip();
		explosion.smokePrefab = PuffPrefab("Smoke", 1, 1, false);
		explosion.flamingDebrisPrefab = PuffPrefab("FlamingDebris", 1.5f, 0.3f, true);
		return go;
	}

	/// <summary>A sprite that shrinks and fades over its lifespan: smoke, debris and muzzle flashes.</summary>
	static GameObject PuffPrefab(string name, float lifespan, float radius, bool falls)
	{
		GameObject go = Engine.Template(Make(name, Vector3.zero, null, null, Layers.VisualFluff));
		Sprite(go);
		// Kinematic unless falls is true. Of the puffs made here, only FlamingDebris has falls
		// true, so only it falls, with gravity 1.
		Body(go, !falls, 1);
		SmokeParticle puff = go.AddComponent<SmokeParticle>();
		puff.lifespan = lifespan;
		puff.radius = radius;
		return go;
	}

	static GameObject BulletPrefab<T>(string name, string layer) where T : Bullet
	{
		// A kinematic, gravity-free 0.2 by 0.2 trigger. Bullet.Fire sets its velocity, and damage
		// is 10 for every kind.
		GameObject go = Engine.Template(Make(name, Vector3.zero, null, null, layer));
		Body(go, true, 0);
		Box(go, 0.2f, 0.2f).isTrigger = true;
		go.AddComponent<T>().Damage = 10;
		return go;
	}

	/// <summary>
	/// By default an object is made at the origin with no parent; a null tag or layer leaves that
	/// setting unchanged.
	/// </summary>
	static GameObject Make(string name, Vector3 position = default(Vector3), Transform parent = null, string tag = null, string layer = null)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		// worldPositionStays is true, so the position set above stays the world position after
		// parenting.
		go.transform.SetParent(parent, true);
		if (tag != null) { go.tag = tag; }
		if (layer != null) { go.layer = LayerMask.NameToLayer(layer); }
		return go;
	}

	static BoxCollider2D Box(GameObject go, float width, float height)
	{
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		return box;
	}

	static Rigidbody2D Body(GameObject go, bool kinematic, float gravityScale)
	{
		Rigidbody2D body = go.AddComponent<Rigidbody2D>();
		body.isKinematic = kinematic;
		body.gravityScale = gravityScale;
		return body;
	}

	static SpriteRenderer Sprite(GameObject go)
	{
		SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
		// Each sprite gets its own fresh Sprite object.
		sprite.sprite = new Sprite();
		sprite.sharedMaterials = new[] { harrisSprites };
		return sprite;
	}
}
