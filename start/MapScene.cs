// A small map, built in code as the map scenes hold it; one builder serves every map name (the TileBase's saveName).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// BuildMap sets up a map scene in order: the managers on one object, the TileBase with its ground
/// and two model planes (walls and objects), the player start, the player, a camera that follows
/// it, and last the A* object. Each private helper returns a prefab made through Engine.Prefab, and
/// the objects plane keys each prefab by its tile position.
/// </summary>
public static class MapScene
{
	/// <summary>
	/// The player, the orcs, the tower, the chest and the model children of the player and orcs all
	/// go on this one layer.
	/// </summary>
	public const int HitableLayer = NTDSettings.PhysicsValues.HitableBit;
	public const int GUILayer = NTDSettings.PhysicsValues.GUIBit;

	// Where things stand on the 20x20 map (local x, y = world x, z).
	public static readonly Vector2 playerStart = new Vector2(2.5f, 2.5f);
	public static readonly Vector2 spawnerPos = new Vector2(2.5f, 2.5f);
	/// <summary>
	/// Four tiles right of the spawner; the spawner's marker points here.
	/// </summary>
	public static readonly Vector2 rallyPos = new Vector2(6.5f, 2.5f);
	/// <summary>
	/// It lies 2 tiles left of the tower, which is inside the orcs' 2.5 detection radius set in
	/// OrcPrefab.
	/// </summary>
	public static readonly Vector2 rallyTarget = new Vector2(15.5f, 13.5f);	// within the orcs' reach of the tower
	public static readonly Vector2 towerPos = new Vector2(17.5f, 13.5f);
	public static readonly Vector2 gemPos = new Vector2(4.5f, 8.5f);
	public static readonly Vector2 chestPos = new Vector2(4.5f, 12.5f);
	public static readonly Vector2 sergeantPos = new Vector2(6.5f, 5.5f);
	public static readonly Vector2 merchantPos = new Vector2(7.5f, 16.5f);
	public static readonly Vector2 endPos = new Vector2(17.5f, 19.5f);	// the top row, so a player walking up stops in it
	/// <summary>
	/// The crossing wall stands at x 10.5, between the rally point at x 6.5 and the tower at x
	/// 17.5.
	/// </summary>
	public const float wallX = 10.5f;
	/// <summary>
	/// The wall covers y 0.5 to 13.5, so rows 14.5 to 19.5 stay open as the way round.
	/// </summary>
	public const int wallLength = 14;

	// The scene of the map saved under name.
	public static void Build(string name)
	{
		// The GUI is built before the map, because the notification manager looks up the
		// DynamicGUIFront object by name.
		MenuScene.BuildGUI();
		BuildMap(name);
	}

	public static void BuildMap(string saveName)
	{
		// Each Mat call makes a new Material, so these two are shared only by the things built
		// with them here.
		Material ground = Mat(new Color(0.4f, 0.6f, 0.3f));
		Material stone = Mat(new Color(0.5f, 0.5f, 0.5f));

		GameObject mapManagers = new GameObject("MapManagers");
		mapManagers.AddComponent<ShmPool>();
		mapManagers.AddComponent<MissionManager>();
		NotificationManager notes = mapManagers.AddComponent<NotificationManager>();
		notes.panel = GameObject.Find("DynamicGUIFront");
		// The bar prefab is a NotificationBar object with a UILabel child for its text.
		notes.notificationBar = Engine.Prefab(() =>
		{
			GameObject bar = new GameObject("NotificationBar");
			new GameObject("NotificationLabel") { transform = { parent = bar.transform } }.AddComponent<UILabel>();
			return bar;
		});
		mapManagers.AddComponent<DeviceSpeedManager>();
		mapManagers.AddComponent<DynamicLightMap>();
		mapManagers.AddComponent<RVOSimulator>();
		mapManagers.AddComponent<InGameTutorialManager>();

		// the map: TileBase, its painted ground and its model planes
		GameObject map = new GameObject("TileBase");
		TileBase tileBase = map.AddComponent<TileBase>();
		tileBase.saveName = saveName;
		// 20 by 20 tiles, which matches the positions above and the border built below at -0.5 and
		// 20.5.
		tileBase.dimensions = new Vector2(20, 20);
		tileBase.maxOrcCount = 5;
		tileBase.timeForStar = 100;
		// an exported map: the level editor's TileBase is off, the scene holds the A* object
		tileBase.enabled = false;

		tileBase.AddTerrainPlane();
		// If neither the TileBase nor AddTerrainPlane has put an OrcSpeechData on map,
		// GetComponent gives null and this assignment throws.
		map.GetComponent<OrcSpeechData>().speech = new List<string> { "Hey, you! Come here!", "Orcs follow you: lead them past the towers.", "Now go!" };
		// the speech bubble the sergeant's and the units' words show in
		(Object.FindObjectOfType(typeof(NTDSettings)) as NTDSettings).speechBubble = Engine.Prefab(() =>
		{
			// The bubble prefab holds both the NGUISpeechBubble and the UILabel it writes to, on
			// one object. An NTDSettings must already be in the scene, or the as-cast gives null
			// and the assignment throws.
			GameObject bubble = new GameObject("SpeechBubble");
			bubble.AddComponent<NGUISpeechBubble>().text = bubble.AddComponent<UILabel>();
			return bubble;
		}).GetComponent<NGUISpeechBubble>();

		// The ground sits at the map's origin on layer 0, knows its TileBase, and renders with the
		// green ground material.
		GameObject groundGo = Child("Ground", map, Vector3.zero, 0);
		PaintablePlane paint = groundGo.AddComponent<PaintablePlane>();
		paint.tileBase = tileBase;
		groundGo.AddComponent<MeshFilter>();
		groundGo.AddComponent<MeshRenderer>().sharedMaterial = ground;

		ModelPlane walls = Child("Walls", map, Vector3.zero, 0).AddComponent<ModelPlane>();
		walls.layerName = "walls";
		// One static wall prefab with a BoxCollider serves every border tile and every tile of the
		// crossing wall.
		GameObject wall = Engine.Prefab(() =>
		{
			GameObject w = new GameObject("Wall");
			w.isStatic = true;
			w.AddComponent<BoxCollider>();
			w.AddComponent<MeshFilter>();
			w.AddComponent<MeshRenderer>().sharedMaterial = stone;
			return w;
		});
		// a border round the map's bounds, and a wall across it that the orcs must go round
		for (int i = 0; i < 22; i++)
		{
			// Rows below and above the map: 22 tiles each, from x -0.5 to 20.5.
			walls.models.Add(new Vector2(i - 0.5f, -0.5f), Model(wall));
			walls.models.Add(new Vector2(i - 0.5f, 20.5f), Model(wall));
			// The corners were already placed by the rows, so the sides skip i 0 and 21 and cover
			// only y 0.5 to 19.5: 20 tiles each, 84 border tiles in all.
			if (i == 0 || i == 21) continue;
			walls.models.Add(new Vector2(-0.5f, i - 0.5f), Model(wall));
			walls.models.Add(new Vector2(20.5f, i - 0.5f), Model(wall));
		}
		// The crossing wall has 14 tiles, at y 0.5 to 13.5 on x 10.5.
		for (int i = 0; i < wallLength; i++) walls.models.Add(new Vector2(wallX, i + 0.5f), Model(wall));

		ModelPlane objects = Child("Objects", map, Vector3.zero, 0).AddComponent<ModelPlane>();
		objects.layerName = "objects";
		// This orc prefab goes to the spawner; the player's whistled orcs come from a second
		// OrcPrefab call.
		GameObject orc = OrcPrefab();
		objects.models.Add(spawnerPos, Model(SpawnerPrefab(orc)));
		objects.models.Add(rallyPos, Model(RallyPrefab()));
		objects.models.Add(towerPos, Model(TowerPrefab()));
		objects.models.Add(gemPos, Model(GemPrefab()));
		objects.models.Add(chestPos, Model(ChestPrefab()));
		objects.models.Add(endPos, Model(EndPrefab()));
		objects.models.Add(sergeantPos, Model(SergeantPrefab()));
		objects.models.Add(merchantPos, Model(MerchantPrefab()));

		GameObject start = new GameObject("PlayerStart");
		// PlayerStart and the player both stand on playerStart, converted to the world through
		// TileBase.LocalToWorld.
		start.transform.position = TileBase.LocalToWorld(playerStart);
		start.AddComponent<PlayerStart>();

		GameObject player = BuildPlayer();

		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		// The camera starts 10 up from the player and 6 behind it on z.
		camera.transform.position = player.transform.position + new Vector3(0, 10, -6);
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		CameraLookAtPlayer look = camera.AddComponent<CameraLookAtPlayer>();
		look.target = player.transform;
		// The camera's look-at gets the player's transform, and the mover gets the camera's
		// transform, so each refers to the other.
		player.GetComponent<PlayerMover>().playerCamera = camera.transform;

		// AstarPath.active is read only after TileBase.CreateAstar, and the graph is set to be
		// scanned when it starts, not here.
		TileBase.CreateAstar();
		AstarPath.active.scanOnStartup = true;
	}

	static GameObject BuildPlayer()
	{
		GameObject player = new GameObject("Player");
		player.layer = HitableLayer;
		player.transform.position = TileBase.LocalToWorld(playerStart);
		Hitable hitable = player.AddComponent<Hitable>();
		hitable.targetableByTowerTeam = true;
		hitable.priority = 2;
		player.AddComponent<RareUpdateCaller>();
		player.AddComponent<AudioController>().movementSound = new AudioClip { name = "run" };
		GameObject model = Child("PlayerModel", player, Vector3.zero, HitableLayer);
		model.AddComponent<MeshFilter>();
		model.AddComponent<MeshRenderer>().sharedMaterial = Mat(Color.green);
		model.AddComponent<OutfitRenderer>();
		PlayerMover mover = player.AddComponent<PlayerMover>();
		// One Animator, on the model, is shared: the mover plays it and the death handler below is
		// given the same one.
		mover.playerAnim = model.AddComponent<Animator>();
		mover.sprintTrail = Child("SprintTrail", player, Vector3.zero, HitableLayer).AddComponent<TrailRenderer>();
		mover.sprintTrail.sharedMaterial = Mat(Color.white);
		mover.moveEvent = new NTDEvent { name = NTDEvent.Event.PlayerMove, count = 1 };
		mover.rushEvent = new NTDEvent { name = NTDEvent.Event.PlayerRush, count = 1 };
		mover.dodgeEvent = new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 };
		mover.dodgeTime = 0.2f;
		LooterAura looter = player.AddComponent<LooterAura>();
		looter.radiusResource = "LooterRadius";
		PlayerDeathHandler death = player.AddComponent<PlayerDeathHandler>();
		death.playerAnimator = mover.playerAnim;
		death.resourceToReset = "tutorial";
		player.AddComponent<PlayerDeathReporter>();
		player.AddComponent<Blinkable>();
		player.AddComponent<ColorCanChange>();
		// what the whistle and the bomb items call on the player: orcs that follow it, a bomb thrown where it aims
		player.AddComponent<Orcontroler>().orc = OrcPrefab(true);
		player.AddComponent<PlayerBombTargeter>();
		player.AddComponent<LinearTrajectory>();
		player.AddComponent<Tower>().shot = BombPrefab();
		return player;
	}

	/// <summary>
	/// Each call builds its own prefab. With whistled set, the orc also gets an Orcontrolable.
	/// </summary>
	static GameObject OrcPrefab(bool whistled = false)
	{
		return Engine.Prefab(() =>
		{
			GameObject orc = new GameObject("Orc");
			orc.layer = HitableLayer;
			Hitable hitable = orc.AddComponent<Hitable>();
			hitable.targetableByTowerTeam = true;
			orc.AddComponent<RareUpdateCaller>();
			SimpleHPHolder hp = orc.AddComponent<SimpleHPHolder>();
			// With 6 hp, an orc falls to three Damager(2) tower shots or to one Damager(10) bomb,
			// if each damager takes away its number.
			hp.hp = 6;
			hp.removeCorpseTime = 1;
			GameObject model = Child("OrcModel", orc, Vector3.zero, HitableLayer);
			model.AddComponent<MeshFilter>();
			model.AddComponent<MeshRenderer>().sharedMaterial = Mat(new Color(0.2f, 0.5f, 0.1f));
			Animator anim = model.AddComponent<Animator>();
			orc.AddComponent<TargetMarker>();
			// The orc does not target the player's team, and it uses one radius of 2.5 for
			// detecting, aiming and hitting. The tower, 2 tiles from rallyTarget, lies inside that
			// radius.
			CombinedTargeter targeter = orc.AddComponent<CombinedTargeter>();
			targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOverridesMarker;
			targeter.targetPlayerTeam = false;
			targeter.detectionRadius = 2.5f;
			targeter.aimRadius = 2.5f;
			targeter.hitRadius = 2.5f;
			targeter.leadTarget = false;
			TargetFollower follower = orc.AddComponent<TargetFollower>();
			follower.speed = 2;
			follower.localAvoidance = true;
			// The follower turns the model child, not the root that holds the Hitable and the
			// targeter.
			follower.objectToRotate = model.transform;
			follower.walkAnimator = anim;
			Orc o = orc.AddComponent<Orc>();
			o.attackAnimator = anim;
			// Against the tower's 30 hp, Damager(2) takes 15 attacks, if each takes 2.
			o.damagePerAttack = new Damager(2);
			o.startDelay = 1;
			orc.AddComponent<AudioController>();
			if (whistled) orc.AddComponent<Orcontrolable>();
			return orc;
		});
	}

	static Shot BombPrefab()
	{
		// One crosshair prefab is made per BombPrefab call, and the shot prefab captures it.
		GameObject crosshair = Engine.Prefab(() => new GameObject("Crosshair"));
		return Engine.Prefab(() =>
		{
			GameObject s = new GameObject("BombShot");
			Shot shot = s.AddComponent<Shot>();
			shot.speed = 8;
			shot.crosshair = crosshair;
			DamageInRadius damage = s.AddComponent<DamageInRadius>();
			damage.radius = 1;
			// Damager(10) within radius 1 can hit several orcs at once.
			damage.damager = new Damager(10);
			return s;
		}).GetComponent<Shot>();
	}

	static GameObject SpawnerPrefab(GameObject orc)
	{
		return Engine.Prefab(() =>
		{
			GameObject spawner = new GameObject("OrcSpawner");
			spawner.AddComponent<MeshFilter>();
			spawner.AddComponent<MeshRenderer>().sharedMaterial = Mat(Color.white);
			// The targets are offsets from the spawner: (4, 0) leads to rallyPos.
			spawner.AddComponent<TargetMarker>().targets = new List<Vector2> { rallyPos - spawnerPos };
			OrcSpawner s = spawner.AddComponent<OrcSpawner>();
			s.orcToSpawn = orc.GetComponent<Orc>();
			// A new orc every 3 seconds.
			s.interval = 3;
			spawner.AddComponent<Checkpoint>();
			return spawner;
		});
	}

	static GameObject RallyPrefab()
	{
		return Engine.Prefab(() =>
		{
			GameObject rally = new GameObject("OrcRallyPoint");
			// The offset (9, 11) leads from the rally point to rallyTarget, on the far side of the
			// crossing wall.
			rally.AddComponent<TargetMarker>().targets = new List<Vector2> { rallyTarget - rallyPos };
			rally.AddComponent<OrcRallyPoint>().radius = 2;
			return rally;
		});
	}

	static GameObject TowerPrefab()
	{
		// The shot prefab is built first so the tower's builder below can capture it.
		GameObject shot = Engine.Prefab(() =>
		{
			GameObject s = new GameObject("Shot");
			s.AddComponent<MeshFilter>();
			s.AddComponent<MeshRenderer>().sharedMaterial = Mat(Color.red);
			s.AddComponent<Shot>().speed = 8;
			DamageInRadius damage = s.AddComponent<DamageInRadius>();
			damage.radius = 1;
			damage.damager = new Damager(2);
			return s;
		});
		return Engine.Prefab(() =>
		{
			GameObject tower = new GameObject("Tower");
			tower.layer = HitableLayer;
			Hitable hitable = tower.AddComponent<Hitable>();
			// The tower takes the same flags as the chest: only the player's team may target it,
			// and it never moves.
			hitable.targetableByTowerTeam = false;
			hitable.targetableByPlayerTeam = true;
			hitable.staticPosition = true;
			tower.AddComponent<RareUpdateCaller>();
			// 30 hp, which is 15 orc attacks of Damager(2).
			tower.AddComponent<SimpleHPHolder>().hp = 30;
			tower.AddComponent<MeshFilter>();
			tower.AddComponent<MeshRenderer>().sharedMaterial = Mat(new Color(0.5f, 0.5f, 0.5f));
			tower.AddComponent<TargetMarker>();
			CombinedTargeter targeter = tower.AddComponent<CombinedTargeter>();
			targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			SkewedParaboleTrajectory trajectory = tower.AddComponent<SkewedParaboleTrajectory>();
			// Shots rise at most 2 units above a start raised 1 unit off the tower.
			trajectory.maxHeight = 2;
			trajectory.startYOffset = 1;
			Tower t = tower.AddComponent<Tower>();
			t.shot = shot.GetComponent<Shot>();
			return tower;
		});
	}

	static GameObject GemPrefab()
	{
		GameObject zone = Engine.Prefab(() =>
		{
			GameObject z = new GameObject("GemZone");
			// The gem's zone prefab has a radius of 3.
			z.AddComponent<GemZone>().radius = 3;
			return z;
		});
		GameObject empty = Engine.Prefab(() => new GameObject("EmptyGemPlace"));	// what stands there once the gem is collected
		return Engine.Prefab(() =>
		{
			GameObject gem = new GameObject("Gem");
			gem.AddComponent<MeshFilter>();
			gem.AddComponent<MeshRenderer>().sharedMaterial = Mat(new Color(0, 1, 1));
			Gem g = gem.AddComponent<Gem>();
			g.gemZone = zone;
			g.replacement = empty;
			// picked up as a collectable: its death marks the map's gem collected
			Collectable c = gem.AddComponent<Collectable>();
			c.type = "gem";
			// Equal bounds fix the amount at 1.
			c.randomMin = c.randomMax = 1;
			gem.AddComponent<SoundOnDeath>().sound = new AudioClip { name = "gem" };
			return gem;
		});
	}

	static GameObject ChestPrefab()
	{
		GameObject gold = Engine.Prefab(() =>
		{
			GameObject g = new GameObject("Gold");
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>().sharedMaterial = Mat(Color.yellow);
			Collectable c = g.AddComponent<Collectable>();
			c.type = "gold";
			// Equal bounds make each gold worth 5.
			c.randomMin = c.randomMax = 5;
			return g;
		});
		return Engine.Prefab(() =>
		{
			GameObject chest = new GameObject("Chest");
			chest.layer = HitableLayer;
			Hitable hitable = chest.AddComponent<Hitable>();
			hitable.targetableByTowerTeam = false;
			hitable.targetableByPlayerTeam = true;
			hitable.staticPosition = true;
			chest.AddComponent<RareUpdateCaller>();
			// 1 hp, so one hit is enough for the chest.
			chest.AddComponent<SimpleHPHolder>().hp = 1;
			// OpenWhenPlayerClose drives the Animator on the chest itself.
			chest.AddComponent<OpenWhenPlayerClose>().openAnimator = chest.AddComponent<Animator>();
			chest.AddComponent<MeshFilter>();
			chest.AddComponent<MeshRenderer>().sharedMaterial = Mat(new Color(0.5f, 0.3f, 0.1f));
			// the gold falls on the chest's left, where the player comes from
			chest.AddComponent<TargetMarker>().targets = new List<Vector2> { new Vector2(-1, 0), new Vector2(-1, 0.5f), new Vector2(-1, -0.5f) };
			chest.AddComponent<LinearTrajectory>();
			RandomChest c = chest.AddComponent<RandomChest>();
			// A count of 3 matches the three landing targets on the chest's TargetMarker, at y
			// offsets 0, 0.5 and -0.5.
			c.packets = new List<RandomChest.Packet> { new RandomChest.Packet { obj = gold, count = 3, chance = 1 } };
			return chest;
		});
	}

	static GameObject SergeantPrefab()
	{
		return Engine.Prefab(() =>
		{
			GameObject sarge = new GameObject("OrcSargeant");
			sarge.AddComponent<MeshFilter>();
			sarge.AddComponent<MeshRenderer>().sharedMaterial = Mat(new Color(0.3f, 0.4f, 0.1f));
			sarge.AddComponent<AudioController>();
			// Vector3.up is handed to the SpeechBubble as its target.
			sarge.AddComponent<SpeechBubble>().target = Vector3.up;
			sarge.AddComponent<OrcSargeant>().sounds = new[] { new AudioClip { name = "sgt1" }, new AudioClip { name = "sgt2" } };
			return sarge;
		});
	}

	static GameObject MerchantPrefab()
	{
		return Engine.Prefab(() =>
		{
			GameObject merchant = new GameObject("Merchant");
			merchant.AddComponent<MeshFilter>();
			merchant.AddComponent<MeshRenderer>().sharedMaterial = Mat(Color.blue);
			merchant.AddComponent<Merchant>();
			return merchant;
		});
	}

	static GameObject EndPrefab()
	{
		return Engine.Prefab(() =>
		{
			GameObject end = new GameObject("EndOfMap");
			end.AddComponent<EndOfMap>().radius = 1.5f;
			return end;
		});
	}

	// a model as the level editor keeps it: the prefab and its per-instance values (DetatchedSerialization)
	static ModelMap.ModelInstance Model(GameObject prefab)
	{
		return new ModelMap.ModelInstance(prefab, DetatchedSerialization.Serialize(prefab));
	}

	/// <summary>
	/// The parent is set before localPosition, so the position is taken relative to the parent.
	/// Every call here passes Vector3.zero, so each child sits at its parent's origin.
	/// </summary>
	static GameObject Child(string name, GameObject parent, Vector3 localPosition, int layer)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	public static Material Mat(Color color)
	{
		// Each call makes a new Material with the "Diffuse" shader and the given color.
		return new Material(Shader.Find("Diffuse")) { color = color };
	}
}
