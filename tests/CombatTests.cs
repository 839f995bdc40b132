using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one at a time, which these need because they share state
/// reached through static members such as Engine, Time and World.
/// </summary>
[Collection("Engine")]
public class CombatTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so this reset runs before each one, and the
	/// player's cached last position is set to minus the trigger radius on both axes before any
	/// unit is made.
	/// </summary>
	public CombatTests() { World.Reset(); World.Managers(); PlayerMover.cachedPlayerLastPosLL = -Vector2.one * PlayerMover.PlayerDistanceTriggerRadius; }

	/// <summary>
	/// Builds a shot prefab moving at speed 10 whose landing effect comes only from the components
	/// the caller's add puts on it; tests then fire it with Fire below.
	/// </summary>
	static GameObject ShotPrefab(System.Action<GameObject> add)
	{
		return Engine.Prefab(() => {
			var go = new GameObject("Shot");
			go.AddComponent<Shot>().speed = 10;
			add(go);
			return go;
		});
	}

	/// <summary>
	/// The trajectory holds just the two end points in world space, a straight line, while
	/// Shot.Fire itself gets the tile positions.
	/// </summary>
	static void Fire(GameObject shot, Vector2 from, Vector2 to)
	{
		var traj = new ZalvovexList<Vector3> { TileBase.LocalToWorld(from), TileBase.LocalToWorld(to) };
		Shot.Fire(from, to, shot.GetComponent<Shot>(), traj, null);
	}

	[Fact]
	public void J18_ShotLandsAndDamagesInItsRadius()
	{
		// The shot lands at tile (5, 0): Near is 0.5 away, inside radius 1, and loses 4 of its 10
		// to end at 6, while Far is 3 away and keeps 10.
		var near = World.Unit("Near", new Vector2(5, 0.5f), 10);
		var far = World.Unit("Far", new Vector2(5, 3), 10);
		var prefab = ShotPrefab(go => { var d = go.AddComponent<DamageInRadius>(); d.radius = 1; d.damager = new Damager(4); });
		Engine.Run(2);
		Fire(prefab, Vector2.zero, new Vector2(5, 0));
		Engine.RunSeconds(1);
		Assert.Empty(Engine.exceptions);
		Assert.Equal(6, near.hp);
		Assert.Equal(10, far.hp);
	}

	[Fact]
	public void J19_HitsWearDownHPThenDeathIsBroadcastAndTheCorpseRemoved()
	{
		Engine.Build(() => {
			var cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			new GameObject("UI Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
		});
		var bar = Engine.Prefab(() => { var go = new GameObject("HP Bar"); go.AddComponent<UISlider>(); return go; });
		var loot = Engine.Prefab(() => new GameObject("Loot"));
		var unit = World.Unit("Goblin", new Vector2(3, 3), 10);
		unit.HPBar = bar;
		unit.removeCorpseTime = 1;
		// Fire damage against this unit is scaled by the resistance's damageRatio of 0.5.
		unit.resistances = new System.Collections.Generic.List<SimpleHPHolder.Resistance> {
			new SimpleHPHolder.Resistance { type = Damager.ElementType.Fire, damageRatio = 0.5f } };
		Engine.Build(() => {
			var go = new GameObject("Spawner");
			go.transform.position = TileBase.LocalToWorld(new Vector2(2, 2));
			go.AddComponent<TargetMarker>().targets.Add(new Vector2(1, 1));
			go.AddComponent<AddRandomSpawnObject>().objectToSpawn = loot;
		});
		Engine.Run(3);
		Assert.NotNull(unit.GetComponent<RandomSpawnObject>());

		// A fire Damager of 4 at ratio 0.5 takes 2, so 10 becomes 8, and the bar reads 8 / 10 =
		// 0.8.
		unit.hitable.GotHit(new Damager(4) { damageType = Damager.ElementType.Fire });
		Assert.Equal(8, unit.hp);
		// The slider is looked up under NTDSettings' dynamicGUIElementsBack, so the bar made from
		// the prefab is expected to hang there.
		var slider = ShmUtils.Singleton<NTDSettings>.Instance.dynamicGUIElementsBack.GetComponentInChildren<UISlider>();
		Assert.Equal(0.8f, slider.sliderValue, 3);

		// An untyped Damager of 8 meets no resistance, so 8 − 8 = 0 and the unit dies; its
		// RandomSpawnObject, present since the spawner was built, must be gone, and a Loot object
		// must stand on the unit's tile (3, 3).
		unit.hitable.GotHit(new Damager(8));
		Engine.Run(2);
		Assert.True(unit.hitable.IsDead());
		Assert.Null(unit.GetComponent<RandomSpawnObject>());
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Loot") && t.position == TileBase.LocalToWorld(new Vector2(3, 3)));
		// Assert.True(unit) relies on Object's bool conversion, which is true while the object
		// lives: the corpse stays until removeCorpseTime of 1 second has passed and is gone after
		// 1.1.
		Assert.True(unit);
		Engine.RunSeconds(1.1f);
		Assert.False(unit);
		Assert.Empty(Engine.exceptions);
	}

	// The resource-driven bar (the player's HP in the HUD): its material is cut off at the resource's share of its max.
	[Fact]
	public void HealthBarCutsItsMaterialAtTheResourcesShareOfItsMax()
	{
		Renderer bar = null;
		Engine.Build(() => {
			var go = new GameObject("Health Bar");
			bar = go.AddComponent<MeshRenderer>();
			bar.sharedMaterial = new Material(Shader.Find("Unlit/Transparent Cutout"));
			go.AddComponent<HealthBar>().resource = "HP";
		});
		Engine.Run(2);
		Assert.Equal(1f, bar.material.GetFloat("_AlphaCutoff"), 3);
		// With HP set to 25 the cutoff becomes 0.25, so the bar's max is 100 here; a single
		// Engine.Step is enough for the bar to follow the change.
		ResourceManager.Instance.SetResource("HP", 25);
		Engine.Step();
		Assert.Equal(0.25f, bar.material.GetFloat("_AlphaCutoff"), 3);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Builds one object named after T at tile at and runs setup on the new component inside the
	/// same Build, so tests can configure T before the build ends.
	/// </summary>
	static T Hazard<T>(Vector2 at, System.Action<T> setup) where T : Component
	{
		T comp = null;
		Engine.Build(() => {
			var go = new GameObject(typeof(T).Name);
			go.transform.position = TileBase.LocalToWorld(at);
			comp = go.AddComponent<T>();
			setup(comp);
		});
		return comp;
	}

	[Fact]
	public void J20_FireAreaSetsAFireDebuffThatBurnsOnAfterLeaving()
	{
		var flames = Engine.Prefab(() => new GameObject("Flames"));
		var unit = World.Unit("Goblin", new Vector2(4, 4), 100);
		// The area's centre at (4.5, 4) is 0.5 from the unit at (4, 4), within radius 1.
		var area = Hazard<FireArea>(new Vector2(4.5f, 4), a => {
			a.radius = 1; a.damageRate = 2; a.effect = flames;
			a.lastingDamage = new Damager(3) { damageType = Damager.ElementType.Fire };
		});
		Engine.RunSeconds(1);
		var debuff = unit.hitable.fireDebuff;
		Assert.True(debuff.enabled);
		// A damageRate of 2 over one second takes 100 to 98; the unit's single child is the
		// effect, which must be gone again once the debuff ends.
		Assert.Equal(98, unit.hp, 0);
		Assert.Equal(1, unit.transform.childCount);

		Object.Destroy(area.gameObject);
		// With the area destroyed the debuff burns on: the lasting Damager of 3 brings 98 to 95
		// within three seconds, after which the debuff is off and the unit has no child.
		Engine.RunSeconds(3);
		Assert.False(debuff.enabled);
		Assert.Equal(95, unit.hp, 0);
		Assert.Equal(0, unit.transform.childCount);
		Assert.Empty(Engine.exceptions);
	}

	// Pushes a unit along the x axis at speed for the given seconds, frame by frame, as its mover would.
	static void Walk(Component unit, float speed, float seconds)
	{
		// Runs about seconds / frameTime frames, and the move comes before each Step, so every
		// frame sees the unit already shifted by speed × deltaTime; at speed 1 for 0.5 seconds an
		// unhindered unit moves 0.5.
		for (float t = 0; t < seconds; t += Engine.frameTime) {
			unit.transform.position += new Vector3(speed * Time.deltaTime, 0, 0);
			Engine.Step();
		}
	}

	[Fact]
	public void DpsInRadiusHurtsPerSecondWithinItsScaledRadiusButNotItself()
	{
		// The cloud's scale of 2 doubles its radius of 0.5 to 1: Inside at 0.8 is reached, Outside
		// at 1.5 is not, and the cloud itself is spared; 5 per second over one second leaves
		// Inside at 5.
		var inside = World.Unit("Inside", new Vector2(0.8f, 0), 10);
		var outside = World.Unit("Outside", new Vector2(1.5f, 0), 10);
		var self = World.Unit("Cloud", Vector2.zero, 10);
		Engine.Build(() => {
			self.transform.localScale = Vector3.one * 2;
			var dps = self.gameObject.AddComponent<DPSInRadius>();
			dps.radius = 0.5f;
			dps.dps = new Damager(5);
		});
		Engine.RunSeconds(1);
		Assert.Equal(5, inside.hp, 0);
		Assert.Equal(10, outside.hp);
		Assert.Equal(10, self.hp);
	}

	[Fact]
	public void DelayedDpsHitsEachUnitOncePerDelay()
	{
		// A hit every 0.3 seconds gives three hits in one second, 10 − 3 = 7, so no hit is
		// expected at the very start.
		var unit = World.Unit("Goblin", new Vector2(0.2f, 0), 10);
		Hazard<DelayedDpsInRadius>(Vector2.zero, d => { d.damage = new Damager(1); d.damageDelay = 0.3f; });
		Engine.RunSeconds(1);
		Assert.Equal(7, unit.hp);
	}

	[Fact]
	public void DamageOnHitOpensAndHurtsOnlyWhileThePlayersTeamIsNear()
	{
		// Alone with a unit of the tower's side at 0.2, the hazard must stay shut, with open at 0,
		// and do no harm.
		var tower = World.Unit("Tower", new Vector2(0.2f, 0), 10, towerTeam: true);
		var anim = Engine.Prefab(() => new GameObject("Anim")).AddComponent<Animator>();
		Hazard<DamageOnHit>(Vector2.zero, d => { d.damager = new Damager(1); d.damageOpenRadius = 2; d.openAnimator = anim; });
		Engine.Run(5);
		Assert.Equal(10, tower.hp);
		Assert.Equal(0, anim.GetFloat("open"));

		// An Orc made without towerTeam, 1.5 away and so within the open radius of 2, opens it to
		// 1; the tower's unit then takes hits while the Orc does not.
		var orc = World.Unit("Orc", new Vector2(1.5f, 0), 10);
		Engine.Run(5);
		Assert.Equal(1, anim.GetFloat("open"));
		Assert.True(tower.hp < 10);
		Assert.Equal(10, orc.hp);
	}

	[Fact]
	public void IceSlowingHoldsAMovingUnitBackUntilItExpiresAndFireBreaksIt()
	{
		var unit = World.Unit("Goblin", Vector2.zero, 10);
		var shot = ShotPrefab(go => { var a = go.AddComponent<ApplyIceSlowingDebuff>(); a.duration = 1; a.speedRatio = 0.5f; });
		Engine.Run(2);
		// The shot flies from tile (0, −2) onto the unit; the 0.3 seconds let it land and apply a
		// slowing of 1 second at half speed.
		Fire(shot, new Vector2(0, -2), Vector2.zero);
		Engine.RunSeconds(0.3f);
		var slowing = unit.hitable.iceSlowingDebuff;
		Assert.True(slowing.enabled);

		float x = unit.transform.position.x;
		// At speedRatio 0.5 a walk at speed 1 for 0.5 seconds covers about 0.25, hence the range
		// of 0.2 to 0.4.
		Walk(unit, 1, 0.5f);
		Assert.InRange(unit.transform.position.x - x, 0.2f, 0.4f);

		// About 1.3 seconds have now passed since the shot (0.3 + 0.5 + 0.5), beyond the duration
		// of 1, so the next walk covers the full 0.5.
		Engine.RunSeconds(0.5f);
		Assert.False(slowing.enabled);
		x = unit.transform.position.x;
		Walk(unit, 1, 0.5f);
		Assert.Equal(0.5f, unit.transform.position.x - x, 2);

		slowing.Reset();
		// After Reset, a fire hit of 3 must leave the slowing off and hp at 10, so that hit does
		// no damage.
		unit.hitable.GotHit(new Damager(3) { damageType = Damager.ElementType.Fire });
		Assert.False(slowing.enabled);
		Assert.Equal(10, unit.hp);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void IcePutsOutFireInsteadOfSlowingOrHurting()
	{
		var unit = World.Unit("Goblin", Vector2.zero, 10);
		var flames = Engine.Prefab(() => new GameObject("Flames"));
		// The fire area sits on the unit; after it is destroyed the fire debuff is expected to go
		// on.
		var fire = Hazard<FireArea>(Vector2.zero, a => { a.effect = flames; a.damageRate = 1; a.lastingDamage = new Damager(5); });
		Engine.Run(3);
		Object.Destroy(fire.gameObject);
		Engine.Run(1);
		Assert.True(unit.hitable.fireDebuff.enabled);

		var shot = ShotPrefab(go => go.AddComponent<ApplyIceSlowingDebuff>());
		// The ice shot must put the fire out and never create a slowing debuff, so
		// iceSlowingDebuff stays null.
		Fire(shot, new Vector2(0, -1), Vector2.zero);
		Engine.RunSeconds(0.3f);
		Assert.False(unit.hitable.fireDebuff.enabled);
		Assert.Null(unit.hitable.iceSlowingDebuff);

		unit.hitable.fireDebuff.Reset();
		float hp = unit.hp;
		// An ice hit likewise turns the fire debuff off with no loss of hp.
		unit.hitable.GotHit(new Damager(3) { damageType = Damager.ElementType.Ice });
		Assert.False(unit.hitable.fireDebuff.enabled);
		Assert.Equal(hp, unit.hp);
	}

	[Fact]
	public void IceAreaKeepsAUnitSlidingAfterItStopsAndLetsGoOutside()
	{
		var unit = World.Unit("Goblin", Vector2.zero, 10);
		// With radius 3 around tile (1, 0) the walk to about x 1 stays inside, and the unit must
		// still be sliding half a second after Walk stops.
		Hazard<IceArea>(new Vector2(1, 0), a => { a.radius = 3; a.descriptor = new IceDebuff.IceDebuffDescriptor { slideFactor = 1, slideChangeSpeed = 1, movementMultiplier = 1 }; });
		Walk(unit, 1, 1);
		Assert.True(unit.hitable.iceDebuff.enabled);
		float x = unit.transform.position.x;
		Engine.RunSeconds(0.5f);
		Assert.True(unit.transform.position.x - x > 0.05f);

		// World x 10 is set directly, far from the area; once the debuff is off the unit must not
		// drift at all.
		unit.transform.position = new Vector3(10, 0, 0);
		Engine.RunSeconds(0.5f);
		Assert.False(unit.hitable.iceDebuff.enabled);
		x = unit.transform.position.x;
		Engine.RunSeconds(0.5f);
		Assert.Equal(x, unit.transform.position.x);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LightningMineStrikesMineGoldableUnitsUntilTheyDie()
	{
		var bolt = Engine.Prefab(() => { var go = new GameObject("Bolt"); go.AddComponent<LineRenderer>(); return go; });
		var coin = Engine.Prefab(() => new GameObject("Coin"));
		var plain = World.Unit("Plain", new Vector2(1, 0), 10);
		var goldable = World.Unit("Goldable", new Vector2(2, 0), 10);
		goldable.hitable.mineGoldable = true;
		var mine = World.Unit("Mine", Vector2.zero, 10);
		Engine.Build(() => {
			var mg = mine.gameObject.AddComponent<MineGolder>();
			mg.lightning = bolt; mg.spawnOnDeath = coin; mg.dpsDamager = new Damager(20);
		});
		Engine.Run(2);
		// MineGold with 3 reaches the mine's MineGolder; at 20 damage per second the goldable
		// unit's 10 hp last half a second, while the plain unit keeps all 10.
		mine.BroadcastMessage("MineGold", 3f);
		Engine.RunSeconds(1);
		Assert.False(goldable);
		Assert.Equal(10, plain.hp);
		// A coin must lie on the dead unit's tile (2, 0), and no bolt may still be active.
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Coin") && t.position == TileBase.LocalToWorld(new Vector2(2, 0)));
		Assert.DoesNotContain(Object.FindObjectsOfType<LineRenderer>(), l => l.gameObject.activeInHierarchy);
		Assert.Empty(Engine.exceptions);
	}

	// An orc as its prefab holds it: a hitable on the orcs' side, a path follower, a targeter looking for towers, the attack.
	static Orc OrcAt(Vector2 at)
	{
		// The orc starts from World.Unit's 10 hp and strikes for 3 once a second with no start
		// delay.
		var unit = World.Unit("Orc", at, 10);
		Orc orc = null;
		Engine.Build(() => {
			var go = unit.gameObject;
			go.AddComponent<TargetFollower>();
			var targeter = go.AddComponent<CombinedTargeter>();
			targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			targeter.targetPlayerTeam = false;
			targeter.leadTarget = false;
			orc = go.AddComponent<Orc>();
			orc.attackAnimator = go.AddComponent<Animator>();
			orc.damagePerAttack = new Damager(3);
			orc.startDelay = 0;
			orc.attackInterval = 1;
		});
		return orc;
	}

	[Fact]
	public void AnOrcHitsOnlyTheTowersSideInReachEveryInterval()
	{
		var tower = World.Unit("Tower", new Vector2(1.5f, 0), 10, towerTeam: true);
		var friend = World.Unit("Friend", new Vector2(1.5f, 0), 10);
		OrcAt(Vector2.zero);
		// The first strike lands between 1.3 and 1.5 seconds (10 → 7) and the next one a second
		// later (7 → 4); Friend on the same spot is never hit.
		Engine.RunSeconds(1.3f);
		Assert.Equal(10, tower.hp);
		Engine.RunSeconds(0.2f);
		Assert.Equal(7, tower.hp);
		Engine.RunSeconds(1);
		Assert.Equal(4, tower.hp);
		Assert.Equal(10, friend.hp);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J25_WhistleCallsOrcsThatFollowThePlayerUntilTheyDie()
	{
		// Each call of the prefab's factory builds a full orc through OrcAt with local avoidance
		// on, plus an Orcontrolable of priority 2.
		var orcPrefab = Engine.Prefab(() => {
			var go = OrcAt(Vector2.zero).gameObject;
			go.GetComponent<TargetFollower>().localAvoidance = true;
			var control = go.AddComponent<Orcontrolable>();
			control.priority = 2;
			control.disableLocalAvoidance = true;	// while it follows the player
			return go;
		});
		GameObject player = null, whistle = null;
		Engine.Build(() => {
			player = new GameObject("Player");
			player.AddComponent<Hitable>();
			// the player's own movement and sounds are held still; the test moves the player
			player.AddComponent<AudioController>().enabled = false;
			var mover = player.AddComponent<PlayerMover>();
			mover.sprintTrail = player.AddComponent<TrailRenderer>();
			mover.enabled = false;
			player.AddComponent<Orcontroler>().orc = orcPrefab;
			whistle = new GameObject("Whistle");
			var call = whistle.AddComponent<CallPlayerFunction>();
			call.functionName = "Orcontrol";
			call.arg = 2;
		});
		Engine.Run(2);
		// The whistle's CallPlayerFunction calls Orcontrol with 2 when used; two orcs are then
		// expected in controledOrcs, each of them controlling.
		whistle.BroadcastMessage("UseItem");
		Engine.Run(2);
		var called = new System.Collections.Generic.List<Orcontrolable>(Orcontroler.Instance.controledOrcs);
		Assert.Equal(2, called.Count);
		Assert.All(called, o => Assert.True(o.IsOrcontroling()));

		// After the player jumps to tile (4, 0), four seconds must be enough for both orcs to come
		// within 2 world units of it.
		player.transform.position = TileBase.LocalToWorld(new Vector2(4, 0));
		Engine.RunSeconds(4);
		Assert.All(called, o => Assert.InRange(Vector3.Distance(o.transform.position, player.transform.position), 0, 2));

		Assert.All(called, o => Assert.False(o.GetComponent<TargetFollower>().localAvoidance));

		// The dead orc must leave controledOrcs and get its local avoidance back, while the living
		// one keeps it off.
		called[0].GetComponent<SimpleHPHolder>().Die();
		Engine.Run(2);
		Assert.Single(Orcontroler.Instance.controledOrcs);
		Assert.True(called[0].GetComponent<TargetFollower>().localAvoidance);	// its own again
		Assert.False(called[1].GetComponent<TargetFollower>().localAvoidance);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AUnitSwitchedOffAndOnAgainIsHitAgainAndItsInvulnerabilityHoldsOffHits()
	{
		var unit = World.Unit("Goblin", Vector2.zero, 10);
		SimpleHPHolder still = null;
		Engine.Build(() => {
			still = World.Unit("Statue", new Vector2(0.5f, 0), 10);
			still.GetComponent<Hitable>().blinkOnHit = false;
		});
		Engine.Run(2);
		// The goblin is switched off and on, two frames each, and must still be reached by
		// GlobalHit within radius 1 of the origin; the statue at 0.5 is never switched off and has
		// blinkOnHit off.
		unit.gameObject.SetActive(false);
		Engine.Run(2);
		unit.gameObject.SetActive(true);
		Engine.Run(2);
		Hitable.GlobalHit(Vector2.zero, 1, new Damager(1), Hitable.PlayerTeam);
		Assert.Equal(9, unit.hp);
		Assert.Equal(9, still.hp);

		// One second of invulnerability holds both at 9; after 1.1 seconds the next hit brings
		// each to 8.
		unit.hitable.SetInvulnerabilitySeconds(1);
		still.hitable.SetInvulnerabilitySeconds(1);
		Hitable.GlobalHit(Vector2.zero, 1, new Damager(1), Hitable.PlayerTeam);
		Assert.Equal(new float[] { 9, 9 }, new[] { unit.hp, still.hp });
		Engine.RunSeconds(1.1f);
		Hitable.GlobalHit(Vector2.zero, 1, new Damager(1), Hitable.PlayerTeam);
		Assert.Equal(new float[] { 8, 8 }, new[] { unit.hp, still.hp });
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J21_SpikeTrapHidesFromOrcsAndStrikesThoseThatStepOnIt()
	{
		var trap = World.Unit("Spike Trap", Vector2.zero, 10, towerTeam: true);
		SpikeTrap spikes = null;
		Engine.Build(() => {
			trap.gameObject.AddComponent<AudioController>();
			spikes = trap.gameObject.AddComponent<SpikeTrap>();
			spikes.animator = trap.gameObject.AddComponent<Animator>();
			spikes.damager = new Damager(4);
			spikes.enemyDetectionRadius = 5;
			spikes.maxAttacks = 2;
			trap.GetComponent<TargetFollower>().enabled = false;
		});
		Engine.RunSeconds(1);
		Assert.False(trap.hitable.IsHiding());

		var orc = World.Unit("Orc", new Vector2(3, 0), 10);
		// The Orc at tile 3 is inside the detection radius of 5, so the trap hides, sets the
		// animator's hidden flag and deals nothing yet.
		Engine.RunSeconds(0.5f);
		Assert.True(trap.hitable.IsHiding());
		Assert.True(spikes.animator.GetBool("hidden"));
		Assert.Equal(10, orc.hp);

		// Stepping onto the trap at 0.3 costs the orc 4 (10 → 6), while the trap's own hp stays at
		// 10.
		orc.transform.position = TileBase.LocalToWorld(new Vector2(0.3f, 0));
		Engine.RunSeconds(0.5f);
		Assert.Equal(6, orc.hp);
		Assert.Equal(10, trap.hp);
		// A second strike brings 6 → 2, and with maxAttacks of 2 spent the trap object is gone
		// even though it took no damage.
		Engine.RunSeconds(1.5f);
		Assert.Equal(2, orc.hp);
		Assert.False(trap);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void CrawlerWaitsHiddenThenBlowsUpNextToAnOrc()
	{
		var crawler = World.Unit("Crawler", Vector2.zero, 10, towerTeam: true);
		Animator anim = null;
		Engine.Build(() => {
			var go = crawler.gameObject;
			var targeter = go.AddComponent<CombinedTargeter>();
			targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			targeter.leadTarget = false;
			var c = go.AddComponent<Crawler>();
			c.animator = anim = go.AddComponent<Animator>();
			c.hideDelayAfterSpawn = 0.5f;
			var blast = go.AddComponent<DamageInRadius>();
			blast.radius = 1.5f;
			blast.damager = new Damager(5);
		});
		// With hideDelayAfterSpawn of 0.5 it is not hidden at 0.3 seconds but is hidden at 0.8.
		Engine.RunSeconds(0.3f);
		Assert.False(anim.GetBool("hidden"));
		Engine.RunSeconds(0.5f);
		Assert.True(anim.GetBool("hidden"));

		// An orc appearing 3 away must bring it out of hiding within 0.3 seconds.
		var orc = World.Unit("Orc", new Vector2(3, 0), 10);
		Engine.RunSeconds(0.3f);
		Assert.False(anim.GetBool("hidden"));
		Engine.RunSeconds(3);
		// Within three more seconds the blast of 5 in radius 1.5 must have hit the orc (10 → 5)
		// and the crawler must be gone.
		Assert.Equal(5, orc.hp);
		Assert.False(crawler);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void BurstCrawlerChargesRollsAtAnOrcAndIsStunnedWhenItRollsIntoAWall()
	{
		var crawler = World.Unit("Burst Crawler", Vector2.zero, 10, towerTeam: true);
		BurstCrawler burst = null;
		Engine.Build(() => {
			var go = crawler.gameObject;
			go.AddComponent<AudioController>().movementSound = new AudioClip();
			var targeter = go.AddComponent<CombinedTargeter>();
			targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			targeter.leadTarget = false;
			burst = go.AddComponent<BurstCrawler>();
			burst.animator = go.AddComponent<Animator>();
			burst.burstSpeed = 4;
			burst.burstCharge = 0.5f;
			burst.burstTime = 0.5f;
			burst.burstCooldown = 1;
			burst.wallRadius = 0.3f;
			go.AddComponent<TargetFollower>().enabled = false;
		});
		var orc = World.Unit("Orc", new Vector2(4, 0), 10);
		// At 0.3 seconds the charge of 0.5 is still going: rollstart is set and the crawler is
		// still at tile x 0.
		Engine.RunSeconds(0.3f);
		Assert.True(burst.animator.GetBool("rollstart"));
		Assert.Equal(0, TileBase.WorldToLocal(crawler.transform.position).x, 2);
		Engine.RunSeconds(0.5f);
		Assert.True(burst.animator.GetBool("rolling"));
		// The roll, from about 0.5 to 1.0 seconds at burstSpeed 4 for burstTime 0.5, covers about
		// 2 tiles, hence 1.8 to 2.2, and it has ended by 1.2 seconds.
		Engine.RunSeconds(0.4f);
		float x = TileBase.WorldToLocal(crawler.transform.position).x;
		Assert.InRange(x, 1.8f, 2.2f);
		Assert.False(burst.animator.GetBool("rolling"));

		Engine.Build(() => {
			var wall = new GameObject("Wall");
			// The wall is set 0.8 ahead of where the roll stopped; over the next 1.5 seconds, a
			// cooldown of 1 and another charge of 0.5, the crawler rolls into it, is stunned and
			// stops no further than 0.4 past x.
			wall.transform.position = TileBase.LocalToWorld(new Vector2(x + 0.8f, 0));
			wall.AddComponent<BoxCollider>();
		});
		Engine.RunSeconds(1.5f);
		Assert.True(burst.isStunned);
		Assert.True(burst.animator.GetBool("stunned"));
		Assert.InRange(TileBase.WorldToLocal(crawler.transform.position).x, x, x + 0.4f);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void FalloffDamageIsFullNearTheCentreAndFadesToTheEdge()
	{
		var centre = World.Unit("Centre", new Vector2(0.3f, 0), 20);
		var middle = World.Unit("Middle", new Vector2(0, 1.25f), 20);
		var beyond = World.Unit("Beyond", new Vector2(2.5f, 0), 20);
		// The shot lands at tile (0, 0): Centre at 0.3 is within the full-damage radius of 0.5 and
		// loses all 10 of its 20, while Beyond at 2.5 lies past radius 2 and keeps 20.
		var shot = ShotPrefab(go => { var d = go.AddComponent<DamageWithFalloffRadius>(); d.radius = 2; d.fullDamageRadius = 0.5f; d.damager = new Damager(10); });
		Engine.Run(2);
		Fire(shot, new Vector2(-2, 0), Vector2.zero);
		Engine.RunSeconds(0.5f);
		Assert.Equal(10, centre.hp);
		// Middle at 1.25 is halfway from 0.5 to 2, since (1.25 − 0.5) / (2 − 0.5) = 0.5, so it
		// takes half of 10 and goes 20 → 15.
		Assert.Equal(15, middle.hp, 3);
		Assert.Equal(20, beyond.hp);
	}

	[Fact]
	public void HitsReachOnlyTheTeamsTheFlagsName()
	{
		var orc = World.Unit("Orc", Vector2.zero, 10);
		var tower = World.Unit("Tower", Vector2.zero, 10, towerTeam: true);
		var prop = World.Unit("Prop", Vector2.zero, 10);
		var hidden = World.Unit("Hidden", Vector2.zero, 10);
		// All four units stand on tile (0, 0), so every GlobalHit of radius 1 is in range of all
		// of them and only the team flags and the hitables' settings decide.
		Engine.Build(() => {
			prop.hitable.targetableByTowerTeam = false;
			prop.hitable.affectedByAOE = false;
			hidden.hitable.mineGoldable = true;
			orc.hitable.affectedByAOE = tower.hitable.affectedByAOE = hidden.hitable.affectedByAOE = false;
		});
		Engine.Run(2);
		hidden.hitable.Disable();
		var one = new Damager(1);
		Hitable.GlobalHit(Vector2.zero, 1, one, Hitable.TowerTeam);
		Hitable.GlobalHit(Vector2.zero, 1, one, Hitable.PlayerTeam, orc.hitable);
		Hitable.GlobalHit(Vector2.zero, 1, one, Hitable.NoTeam);
		Hitable.GlobalHit(Vector2.zero, 1, one, Hitable.MineGoldableTeam);
		// After the four hits the orc, passed as the fifth argument of the PlayerTeam hit, is
		// still at 10, and each of the others has lost exactly 1.
		Assert.Equal(new float[] { 10, 9, 9, 9 }, new[] { orc.hp, tower.hp, prop.hp, hidden.hp });

		// An AOETeam hit spares the orc while its affectedByAOE is false and takes 1 from it once
		// it is true.
		Hitable.GlobalHit(Vector2.zero, 1, one, Hitable.AOETeam);
		Assert.Equal(10, orc.hp);
		orc.hitable.affectedByAOE = true;
		Hitable.GlobalHit(Vector2.zero, 1, one, Hitable.AOETeam);
		Assert.Equal(9, orc.hp);
	}

	[Fact]
	public void TargeterPicksThePriorityTargetLeadsMoversAndFollowsMarkersInTurn()
	{
		var near = World.Unit("Near", new Vector2(1, 0), 10);
		var important = World.Unit("Important", new Vector2(0, 3), 10);
		important.hitable.priority = 2;
		CombinedTargeter targeter = null;
		Engine.Build(() => {
			var go = new GameObject("Tower");
			go.AddComponent<TargetMarker>();
			targeter = go.AddComponent<CombinedTargeter>();
			targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			targeter.hitRadius = 2;
		});
		Engine.Run(2);
		// Important, with priority 2, wins over Near even though it is 3 away and Near only 1; it
		// counts as attackable, but canFire is false.
		var info = Targeter.GetBestTargetPosition(targeter.gameObject, 10);
		Assert.Equal(new Vector2(0, 3), info.position);
		Assert.True(info.attackableTarget);
		Assert.False(info.canFire);

		// At equal priority and with findNearest on, Near at (1, 0) is chosen.
		important.hitable.priority = 1;
		targeter.findNearest = true;
		for (int i = 0; i < 10; i++) important.hitable.AddVelocity(Vector2.zero);
		Assert.Equal(new Vector2(1, 0), Targeter.GetBestTargetPosition(targeter.gameObject, 10).position);

		// Once Near has been given velocity (0, 5) ten times, the aim point keeps x at 1 and moves
		// ahead in y, past 0.3.
		for (int i = 0; i < 10; i++) near.hitable.AddVelocity(new Vector2(0, 5));
		Vector2 led = Targeter.GetBestTargetPosition(targeter.gameObject, 10).position;
		Assert.Equal(1, led.x, 3);
		Assert.True(led.y > 0.3f);

		var marker = targeter.GetComponent<TargetMarker>();
		marker.targets.Add(new Vector2(4, 4));
		marker.targets.Add(new Vector2(-4, 4));
		// With markers overriding, the first marker (4, 4) is taken; each ResetTargeters moves on
		// to the next, and after the last it comes back to the first.
		targeter.targetingMode = CombinedTargeter.TargetingMode.MarkerOverridesHitable;
		Assert.Equal(new Vector2(4, 4), Targeter.GetBestTargetPosition(targeter.gameObject, 10).position);
		Targeter.ResetTargeters(targeter.gameObject);
		Assert.Equal(new Vector2(-4, 4), Targeter.GetBestTargetPosition(targeter.gameObject, 10).position);
		Targeter.ResetTargeters(targeter.gameObject);
		Assert.Equal(new Vector2(4, 4), Targeter.GetBestTargetPosition(targeter.gameObject, 10).position);

		// units within its detection radius but none within its aim radius: the markers are followed
		targeter.targetingMode = CombinedTargeter.TargetingMode.HitableOverridesMarker;
		targeter.aimRadius = 0.5f;
		info = Targeter.GetBestTargetPosition(targeter.gameObject, 10);
		Assert.Equal(new Vector2(4, 4), info.position);
		Assert.False(info.attackableTarget);
	}

	[Fact]
	public void J17_TowerFiresItsBurstThenReloadsWhileItsAimArrowPlaysAimAndReload()
	{
		var tower = World.Unit("Tower", Vector2.zero, 10, towerTeam: true);
		var orc = World.Unit("Orc", new Vector2(3, 0), 100);
		// The orc stands 3 tiles east, and with targetRandomRadius 0 each shot of 1 damage in
		// radius 1 lands on it.
		var shot = ShotPrefab(go => { var d = go.AddComponent<DamageInRadius>(); d.radius = 1; d.damager = new Damager(1); });
		var arrow = Engine.Prefab(() => {
			var go = new GameObject("Aim Arrow");
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<NGUIInGameSprite>();
			go.AddComponent<NGUIAnimatedSprite>().animations = new List<NGUIAnimatedSprite.SpriteAnimation> {
				new NGUIAnimatedSprite.SpriteAnimation { name = "aim", frames = new List<string> { "aim0", "aim1", "aim2" } },
				new NGUIAnimatedSprite.SpriteAnimation { name = "reload", frames = new List<string> { "reload0", "reload1", "reload2" } },
			};
			return go;
		});
		Engine.Build(() => {
			var go = tower.gameObject;
			go.AddComponent<TargetMarker>();
			go.AddComponent<CombinedTargeter>().targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			go.AddComponent<LinearTrajectory>();
			var t = go.AddComponent<Tower>();
			t.shot = shot.GetComponent<Shot>();
			t.aimArrowPrefab = arrow;
			t.aimTime = 0.5f;
			t.shots = 3;
			t.reloadTime = 2;
			t.targetRandomRadius = 0;
		});
		// At 0.3 seconds the aim arrow, found among the tower's children, shows an aim frame
		// during the aimTime of 0.5.
		Engine.RunSeconds(0.3f);
		var sprite = tower.GetComponentInChildren<NGUIInGameSprite>();
		Assert.StartsWith("aim", sprite.spriteName);
		Engine.RunSeconds(2.2f);
		// By 2.5 seconds the burst of 3 shots has hit (100 → 97) and the arrow plays reload.
		Assert.Equal(97, orc.hp);
		Assert.StartsWith("reload", sprite.spriteName);
		Engine.RunSeconds(1);
		Assert.Equal(97, orc.hp);
		// At 3.5 seconds the reload of 2 is not over: there is no new hit, and the arrow rests on
		// the last reload frame, reload2.
		Assert.Equal("reload2", sprite.spriteName);
		Engine.RunSeconds(1.2f);
		// By 4.7 seconds a new burst has begun, and its first shot takes 97 → 96.
		Assert.Equal(96, orc.hp);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LineMoverGoesToTheEndOfItsLineWaitsAndComesBack()
	{
		var mover = Hazard<TargetMarker>(Vector2.zero, m => {
			m.targets.Add(Vector2.zero);
			m.targets.Add(new Vector2(2, 0));
			m.gameObject.AddComponent<SimpleLineMover>().speed = 2;
		});
		// At speed 2 the mover is halfway, at about x 1, after 0.52 seconds, and at the end, x 2,
		// by 1.02.
		Engine.RunSeconds(0.52f);
		Assert.Equal(1, mover.transform.position.x, 1);
		Engine.RunSeconds(0.5f);
		Assert.Equal(2, mover.transform.position.x, 1);
		Engine.RunSeconds(0.25f);
		// It waits at the end for at least 0.25 seconds, and by 1.77 it is on its way back at
		// about 1.5.
		Assert.Equal(2, mover.transform.position.x, 1);
		Engine.RunSeconds(0.5f);
		Assert.Equal(1.5f, mover.transform.position.x, 1);
	}

	[Fact]
	public void BounceAndDieHopsAlongItsDirectionThenDiesWithItsOnDeathEffects()
	{
		var unit = World.Unit("Goblin", new Vector2(1, 0), 10);
		var bomb = Hazard<BounceAndDie>(Vector2.zero, b => {
			b.bounceTime = 1;
			var d = b.gameObject.AddComponent<DamageInRadius>();
			d.radius = 0.5f; d.damager = new Damager(3);
		});
		// SetDirection gives the bomb its direction (3, 0); halfway through a bounceTime of 1 it
		// must be in the air at about x 0.5.
		BroadcastedFunctions.SetDirection(bomb.gameObject, new Vector2(3, 0));
		Engine.RunSeconds(0.5f);
		Assert.True(bomb.transform.position.y > 0);
		Assert.Equal(0.5f, bomb.transform.position.x, 1);
		Engine.RunSeconds(0.6f);
		Assert.False(bomb);
		// By 1.1 seconds it has died, and its DamageInRadius of 3 has hit the unit at (1, 0),
		// taking it from 10 to 7.
		Assert.Equal(7, unit.hp);
	}
}
