/*
 * Drives one built map through the engine's stepped clock and checks the game on it: the
 * walkability grid around the wall, the rectangle packer, player movement, the tower, orc
 * spawning, pathing and local avoidance, the end of the map, the chest and the tower taking blows.
 * The constructor gives each test a reset engine and registers a boot scene whose persistent
 * managers point analytics at a local game server. It then loads Map1 on top, steps once and
 * raises the save-loaded broadcast. Dispose releases held keys, stops the server and puts back the
 * player's cached static positions. It then fails the test if the engine recorded exceptions or
 * any error was logged. The Engine collection keeps these tests from running in parallel with
 * others that share the engine's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The map scene MapScene builds, entered as the game enters a map (a level load after the splash's managers).
[Collection("Engine")]
public class MapTests : IDisposable
{
	/// <summary>
	/// Started in the constructor, where the URL it returns goes to the analytics component;
	/// stopped in Dispose.
	/// </summary>
	readonly GameServer server = new GameServer();
	/// <summary>
	/// Collects the text of every Error or Exception log message; Dispose asserts it is empty, so
	/// any error logged during a test fails it.
	/// </summary>
	readonly List<string> errors = new List<string>();

	/// <summary>
	/// Field initializers run before the constructor body, so these hold the static cached player
	/// positions as found, for Dispose to write back.
	/// </summary>
	readonly Vector2 playerPos = PlayerMover.cachedPlayerLastPos, playerPosLL = PlayerMover.cachedPlayerLastPosLL;

	public MapTests()
	{
		// Clears whatever the previous test left in the engine before anything is registered.
		Engine.Reset();
		// A unique temporary preferences file per test, so no test reads progress saved by
		// another.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "map-tests-" + Guid.NewGuid() + ".prefs");
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); });
		string url = server.Start(0);
		// The boot scene holds only the managers object, kept across level loads by
		// DontDestroyOnLoad, so the map loaded after it still finds them.
		Engine.RegisterScene("Boot", () =>
		{
			GameObject managers = new GameObject("Managers");
			UnityEngine.Object.DontDestroyOnLoad(managers);
			managers.AddComponent<ZalvovexAnalytics>().baseURL = url;
		});
		Engine.RegisterScene("Map1", () => MapScene.Build("Map1"));
		// Order matters: boot must be the first scene so its managers exist, then Map1 is loaded
		// as a level, and one engine step runs before the save-loaded broadcast is raised.
		Engine.LoadFirst("Boot");
		Application.LoadLevel("Map1");
		Engine.Step();
		BroadcastedFunctions.OnSaveLoaded();
	}

	public void Dispose()
	{
		// Keys set by a test stay held in the static input state, so they are released here even
		// when an assertion failed part way.
		Input.SetKey(KeyCode.RightArrow, false);
		Input.SetKey(KeyCode.UpArrow, false);
		server.Stop();
		// the player's cached position is a static the game keeps across scenes: leave it as it was found
		PlayerMover.cachedPlayerLastPos = playerPos;
		PlayerMover.cachedPlayerLastPosLL = playerPosLL;
		// Checked last, after the statics are restored, so a failure here still leaves the next
		// test a clean start.
		Assert.Empty(Engine.exceptions);
		Assert.Empty(errors);
	}

	/// <summary>
	/// Player position in the map's local tile coordinates, the same space as the MapScene
	/// positions the tests compare with.
	/// </summary>
	static Vector2 PlayerPos()
	{
		return TileBase.WorldToLocal(PlayerMover.GetPlayerHitable().transform.position);
	}

	[Fact]
	public void MapWorldIsScannedIntoAnAstarGridRoundItsWalls()
	{
		// After one second the world has been scanned: the rally point is walkable, while the wall
		// column at y 5.5 and a point left of x 0 are not, on the tile graph and for a 0.3 radius.
		Engine.RunSeconds(1);
		Assert.Equal("Map1", TileBase.Instance.saveName);
		Assert.True(NTDSettings.IsTileGraphWalkable(MapScene.rallyPos));
		Assert.False(NTDSettings.IsTileGraphWalkable(new Vector2(MapScene.wallX, 5.5f)));
		Assert.False(NTDSettings.IsPointWalkable(new Vector2(MapScene.wallX, 5.5f), 0.3f));
		Assert.False(NTDSettings.IsTileGraphWalkable(new Vector2(-0.5f, 5.5f)));
	}

	// Filled cells given as a map go into rectangles, the largest first: a one-cell-wide row of 8 stays whole,
	// and the 2x2 block standing on it is the second.
	[Fact]
	public void FilledCellsGoIntoRectanglesTheLargestFirst()
	{
		// An 8 by 3 grid stored row by row at index y * 8 + x: row 0 is all filled, and cells x 3
		// and 4 are filled in rows 1 and 2.
		var cells = new System.Collections.BitArray(8 * 3);
		for (int x = 0; x < 8; x++) cells[x] = true;
		for (int y = 1; y < 3; y++) cells[y * 8 + 3] = cells[y * 8 + 4] = true;
		var r = new Rectangulator(8, 3, cells);
		r.RectangulateFindMaximum();
		// Each expected Rect's size is one less than the cells it covers: (0, 0, 7, 0) is the
		// 8-cell row, (3, 1, 1, 1) the 2 by 2 block, and the row comes first as the larger.
		Assert.Equal(new[] { new Rect(0, 0, 7, 0), new Rect(3, 1, 1, 1) }, r.GetRectangles());
	}

	[Fact]
	public void PlayerMovesWhileAKeyIsHeldAndStopsAtAWall()
	{
		Engine.RunSeconds(1);
		Vector2 start = PlayerPos();
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.RunSeconds(1);
		// Expected distance for one second held: base speed times one plus the run-speed
		// multiplier; speed 4 with multiplier 0.25 gives 5, accepted from 4.5 to 5.1.
		float speed = NTDSettings.Instance.playerSettings.playerSpeed * (1 + ResourceManager.Instance.GetResource("RunSpeedMultiplier"));
		Assert.InRange(PlayerPos().x - start.x, speed - 0.5f, speed + 0.1f);
		// Moving right must not drift vertically: y is compared to two decimal places.
		Assert.Equal(start.y, PlayerPos().y, 2);

		Engine.RunSeconds(5);
		// Five more seconds reach the wall, and the player must stop between wallX - 1.3 and wallX
		// - 0.8, short of it.
		Assert.InRange(PlayerPos().x, MapScene.wallX - 1.3f, MapScene.wallX - 0.5f - 0.3f);

		// Once the key is released the position must not change at all over the next second.
		Input.SetKey(KeyCode.RightArrow, false);
		Vector2 stopped = PlayerPos();
		Engine.RunSeconds(1);
		Assert.Equal(stopped, PlayerPos());
	}

	[Fact]
	public void TowerFiresShotsThatHurtTheOrcs()
	{
		Tower tower = GameObject.Find("Tower(Clone)").GetComponent<Tower>();	// not the player's bomb thrower
		bool fired = false, hurt = false;
		// At most 3000 steps (60 * 50), leaving early once this tower's shot and a hurt orc have
		// both been seen.
		for (int i = 0; i < 60 * 50 && !(fired && hurt); i++)
		{
			Engine.Step();
			foreach (Shot shot in UnityEngine.Object.FindObjectsOfType<Shot>()) fired |= shot.tower == tower;
			// Any orc below 6 hp counts as hurt; the flags are or-ed, so a hit seen once stays
			// recorded even if that orc is later gone.
			foreach (Orc orc in UnityEngine.Object.FindObjectsOfType<Orc>()) hurt |= orc.GetComponent<SimpleHPHolder>().hp < 6;
		}
		Assert.True(fired);
		Assert.True(hurt);
	}

	[Fact]
	public void OrcsSpawnAtTheCheckpointSpawnerUpToTheMapsCount()
	{
		Engine.RunSeconds(1);
		// One second in, no orc has spawned yet, and the spawner's checkpoint is already the last
		// one touched.
		Assert.Equal(0, OrcSpawner.orcCount);
		Assert.Equal(GameObject.Find("OrcSpawner(Clone)").GetComponent<Checkpoint>(), Checkpoint.lastTouchedCheckpoint);

		Engine.RunSeconds(4);
		// By five seconds at least one orc exists, and the one found is within 4 cells of the
		// spawner.
		Assert.True(OrcSpawner.orcCount >= 1);
		Orc first = UnityEngine.Object.FindObjectOfType(typeof(Orc)) as Orc;
		Assert.True(Vector2.Distance(TileBase.WorldToLocal(first.transform.position), MapScene.spawnerPos) < 4);

		// The most living orcs seen at once over 2750 steps must equal the map's maxOrcCount: the
		// spawner reaches the cap and never passes it.
		int most = 0;
		for (int i = 0; i < 55 * 50; i++)
		{
			Engine.Step();
			most = Math.Max(most, UnityEngine.Object.FindObjectsOfType<Orc>().Count(o => !o.hitable.IsDead()));
		}
		Assert.Equal(TileBase.Instance.maxOrcCount, most);
	}

	[Fact]
	public void OrcsFollowAnAstarPathRoundTheWallToTheRallyPointsTarget()
	{
		// Four seconds let orcs spawn; the orc followed is whichever FindObjectOfType returns.
		Engine.RunSeconds(4);
		Orc orc = UnityEngine.Object.FindObjectOfType(typeof(Orc)) as Orc;
		float crossedAt = -1;
		for (int i = 0; i < 20 * 50; i++)
		{
			Engine.Step();
			Vector2 pos = TileBase.WorldToLocal(orc.transform.position);
			// Records the y at which the orc first passes right of the wall column; above
			// wallLength - 2 means it went round the wall's end.
			if (crossedAt < 0 && pos.x > MapScene.wallX) crossedAt = pos.y;
			// Leaves the loop as soon as the orc is within one cell of the rally target.
			if (Vector2.Distance(pos, MapScene.rallyTarget) < 1) break;
		}
		Assert.True(Vector2.Distance(TileBase.WorldToLocal(orc.transform.position), MapScene.rallyTarget) < 1, orc.transform.position + " " + Time.time + " " + orc.GetComponent<SimpleHPHolder>().hp);
		Assert.True(crossedAt > MapScene.wallLength - 2, crossedAt.ToString());
	}

	[Fact]
	public void OrcsKeepLocalAvoidanceWhileWalkingAndTheirRadiiApartWhileItIsInForce()
	{
		// avoidance runs only near the player: it stands where the whole map is near enough
		Engine.RunSeconds(1);
		GameObject.Find("Player").transform.position = TileBase.LocalToWorld(new Vector2(3.5f, 12.5f));
		// Two orcs count as apart when their centres are more than twice this radius, less a 0.001
		// tolerance.
		float radius = NTDSettings.Instance.seekerSettings.localAvoidanceRadius;
		TargetFollower first = null;
		Vector3 last = Vector3.zero;
		// stretch counts consecutive steps the followed orc walks at full speed with avoidance
		// active, longest keeps the best run, checks counts the kept-apart pairs tested.
		int stretch = 0, longest = 0, checks = 0;
		// Ordered pairs found apart on the previous step; each is tested again on the next.
		var apart = new List<(TargetFollower, TargetFollower)>();
		for (int i = 0; i < 40 * 50; i++)
		{
			Engine.Step();
			var orcs = UnityEngine.Object.FindObjectsOfType<Orc>().Select(o => o.GetComponent<TargetFollower>()).ToList();
			// the first orc, alone ahead of the others: the longest stretch it walks at full speed with avoidance in force
			if (first && (first.transform.position - last).magnitude / Time.deltaTime > first.speed - 0.01f && first.IsLocalAvoidanceActive()) longest = Math.Max(longest, ++stretch);
			else stretch = 0;
			// The orc is picked only after the speed check, so its first step is never measured
			// against the starting zero position.
			if (!first && orcs.Count > 0) first = orcs[0];
			// Saved after the check, so the next step's speed is this step's distance over
			// deltaTime.
			if (first) last = first.transform.position;
			// two in force and apart stay apart, away from the tower (an orc attacking it keeps only attackableTargetAvoidanceRadius)
			var now = new List<(TargetFollower, TargetFollower)>();
			// Only orcs with avoidance active and more than 3 cells from the tower are compared.
			var inForce = orcs.Where(o => o.IsLocalAvoidanceActive() && Vector2.Distance(TileBase.WorldToLocal(o.transform.position), MapScene.towerPos) > 3).ToList();
			foreach (TargetFollower a in inForce)
				foreach (TargetFollower b in inForce.Where(o => o != a))
				{
					float d = Vector3.Distance(a.transform.position, b.transform.position);
					// A pair that was apart on the last step must still be apart now; pairs that
					// were already close are not held to it.
					if (apart.Contains((a, b)))
					{
						checks++;
						Assert.True(d > 2 * radius - 0.001f, a.transform.position + " " + b.transform.position);
					}
					if (d > 2 * radius - 0.001f) now.Add((a, b));
				}
			// Replaced every step, so a pair is tested only across consecutive steps in which both
			// stay in force.
			apart = now;
		}
		// The followed orc must keep full speed with avoidance active for more than 2 seconds in
		// one run, so avoidance does not slow an orc walking alone.
		Assert.True(longest * Time.deltaTime > 2, longest.ToString());
		// Makes sure the pair check actually compared something.
		Assert.True(checks > 0);
	}

	[Fact]
	public void J9_ReachingTheEndOfTheMapGivesStarsUnlocksTheNextMapAndShowsThePopupWithTimeAndStars()
	{
		Engine.RunSeconds(1);
		// Gems before the walk; finishing the map must add exactly one.
		float gems = ResourceManager.Instance.GetResource("gem");
		Input.SetKey(KeyCode.UpArrow, true);
		// Eight seconds holding up carry the player across the end line.
		Engine.RunSeconds(8);
		Input.SetKey(KeyCode.UpArrow, false);
		Engine.RunSeconds(1);

		Assert.Equal(MenuManager.Menu.EndOfMap, MenuManager.Instance.currentMenu);
		Assert.True(GameObject.Find("EndOfMap").activeInHierarchy);
		Assert.Equal(3, RewardManager.GetStarCount("Map1"));
		Assert.Equal(gems + 1, ResourceManager.Instance.GetResource("gem"));
		// lastUnlockedMap is cast to int and must read 1 after Map1 is finished.
		Assert.Equal(1, (int)MapManager.lastUnlockedMap);

		// the popup counts the time up, then lights the stars one by one; Restart loads the map again
		Engine.RunSeconds(3);
		// Three seconds after the end, the popup's time label shows the reward timer in the game's
		// format and the required time reads 1:40.
		Assert.Equal(ZalvovexUtils.FormatTime(RewardManager.Instance.CurrentTime()), Label("EndTime"));
		Assert.Equal("1:40", Label("EndRequiredTime"));
		foreach (string star in new[] { "DeathStar", "TimeStar", "GemStar" })
			Assert.Equal("star_on", GameObject.Find(star).GetComponent<UISprite>().spriteName);
		// Kept to show that Restart destroys this map: a destroyed Unity object compares false.
		TileBase finished = TileBase.Instance;
		UICamera.Touch(GameObject.Find("EndRestartButton"));
		Engine.RunSeconds(0.5f);
		// Half a second after Restart the loading popup for map 1 of 4 is up; four seconds in all
		// finish the reload into the HUD.
		Assert.Equal("Loading 1/4", Label("PopupTitle"));
		Engine.RunSeconds(3.5f);
		Assert.False(finished);
		Assert.Equal("Map1", TileBase.Instance.saveName);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
	}

	// The end line is checked every 0.6 s, so it lies where a player walking up stops: the map ends even if the walk crosses it between two checks.
	[Fact]
	public void APlayerWalkingUpStopsOnTheEndLine()
	{
		Engine.RunSeconds(1);
		EndOfMap end = (EndOfMap)UnityEngine.Object.FindObjectOfType(typeof(EndOfMap));
		// With the end check off during the walk, only where the walk stops is tested, not a check
		// that fired on the way.
		end.enabled = false;
		World.Walk(KeyCode.UpArrow, 8);
		end.enabled = true;
		Engine.RunSeconds(1);
		Assert.Equal(MenuManager.Menu.EndOfMap, MenuManager.Instance.currentMenu);
	}

	[Fact]
	public void J28_TheChestOpensNearThePlayerWhoCollectsItsGold()
	{
		Engine.RunSeconds(1);
		Animator lid = GameObject.Find("Chest(Clone)").GetComponent<Animator>();
		// The first walk ends short of the chest: the lid is shut and no gold is held; half a
		// second to the right brings it close enough to open and give 15 gold.
		World.Walk(KeyCode.UpArrow, 10 / 3f);
		Assert.False(lid.GetBool("open"));
		Assert.Equal(0, ResourceManager.Instance.GetResource("gold"));
		World.Walk(KeyCode.RightArrow, 0.5f);
		Engine.RunSeconds(3);
		Assert.True(lid.GetBool("open"));
		Assert.Equal(15, ResourceManager.Instance.GetResource("gold"));
	}

	[Fact]
	public void J24_OrcsAtTheRallyTargetHitTheTower()
	{
		SimpleHPHolder tower = GameObject.Find("Tower(Clone)").GetComponent<SimpleHPHolder>();
		// Steps until the tower's hp leaves 30, for at most 3000 steps; stopping at the first
		// change means exactly one blow is seen, taking 2 hp.
		for (int i = 0; i < 60 * 50 && tower.hp == 30; i++) Engine.Step();
		Assert.Equal(28, tower.hp);	// one orc's blow
	}

	/// <summary>
	/// Text of the UILabel on the named object, as shown on the end-of-map popup.
	/// </summary>
	static string Label(string name)
	{
		return GameObject.Find(name).GetComponent<UILabel>().text;
	}
}
