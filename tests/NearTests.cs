using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// What the player does by walking or touching on a map scene as the start builds it: touch pad, gamepad,
// swapped controls, reaching areas, things that go or start a tutorial when the player comes close.
[Collection("Engine")]
public class NearTests : IDisposable
{
	PlayerMover player;

	public NearTests()
	{
		// Each test starts from a reset world and no touched checkpoint, and registers the map so
		// Load can build it.
		World.Reset();
		Checkpoint.Reset();
		Engine.RegisterScene("Map1", () => Level("Map1"));
	}

	// A map scene as the start builds it, with the analytics the splash leaves behind.
	static void Level(string name)
	{
		MapScene.Build(name);
		new GameObject("Analytics").AddComponent<ZalvovexAnalytics>();
	}

	public void Dispose()
	{
		// This undoes what single tests change in static state: the Android platform, the
		// swap-controls toggle and the cached gamepad check.
		Application.platform = RuntimePlatform.LinuxPlayer;
		NGUIInvertedControls.invertedControls.value = false;
		GamepadCheckedAgain();
	}

	void Load()
	{
		Engine.LoadFirst("Map1");
		player = PlayerMover.Instance;
		// Three frames let the scene's objects run their first updates before a test measures
		// anything.
		Engine.Run(3);
	}

	static float X(Component c) { return TileBase.WorldToLocal(c.transform.position).x; }

	static void Touch(string name)
	{
		UICamera.Touch(GameObject.Find(name));
		// Half a second lets the menu switch finish before the next touch.
		Engine.RunSeconds(0.5f);
	}

	static Vector2 OnScreen(GameObject go) { return UICamera.mainCamera.WorldToScreenPoint(go.transform.position); }

	[Fact]
	public void J14_AFingerHeldOnThePadMovesThePlayerByHowFarItWentAndSwappingPutsThePadRight()
	{
		Application.platform = RuntimePlatform.Android;
		Load();
		var pad = GameObject.Find("TouchPad");
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Assert.True(pad.activeInHierarchy);
		// Unswapped, the pad sits at the screen's left edge; after the swap it is at the right
		// edge.
		Assert.Equal(0, OnScreen(pad).x, 1);

		UICamera.Press(pad, true);
		Input.SetTouches(new Touch { position = OnScreen(pad) + new Vector2(48, 0), phase = TouchPhase.Moved });	// half the pad: 96 px a inch at 96 dpi
		// One frame is run before taking the start point, so the measured half second has the
		// input applied throughout.
		Engine.Run(1);
		float from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.InRange(X(player) - from, 0.7f, 0.8f);	// half of 3 a second
		Assert.Equal(OnScreen(pad).x + 48, OnScreen(GameObject.Find("TouchPadMarker")).x, 1);
		Input.SetTouches(new Touch { position = OnScreen(pad) + new Vector2(72, 0), phase = TouchPhase.Moved });	// past half the pad: full speed
		Engine.Run(1);
		from = X(player);
		Engine.RunSeconds(0.5f);
		// Full speed is 3 a second, so half a second gives 1.5.
		Assert.InRange(X(player) - from, 1.35f, 1.55f);
		UICamera.Press(pad, false);
		// No touches at all is the lifted finger; two frames let the release take effect before
		// checking that the player stands still.
		Input.SetTouches();
		Engine.Run(2);
		from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.Equal(from, X(player), 3);

		Touch("PauseButton");
		Touch("PauseOptionsButton");
		Assert.Equal("SWAP CONTROLS: OFF", GameObject.Find("SwapControlsButtonLabel").GetComponent<UILabel>().text);
		Touch("SwapControlsButton");
		Assert.Equal("SWAP CONTROLS: ON", GameObject.Find("SwapControlsButtonLabel").GetComponent<UILabel>().text);
		Touch("BackButton");
		Touch("ResumeButton");
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Assert.Equal(Screen.width, OnScreen(pad).x, 1);
		Assert.True(NGUIInvertedControls.invertedControls);
		Assert.Empty(Engine.exceptions);
	}

	// The game looks for a 360 pad once, when first asked.
	static void GamepadCheckedAgain()
	{
		typeof(ZalvovexInput).GetField("_isX360Gamepad", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
	}

	[Fact]
	public void AGamepadStickMovesThePlayerPastItsDeadZonesOnlyWhenAPadIsThere()
	{
		// The axis is set before the load, so with no joystick listed the stick must not move the
		// player.
		Input.SetAxis("Horizontal", 0.5f);
		Load();
		float from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.Equal(from, X(player), 3);	// no pad plugged in

		// The world is rebuilt as in the constructor, so the second load starts clean in the same
		// test.
		World.Reset();
		Checkpoint.Reset();
		Engine.RegisterScene("Map1", () => Level("Map1"));
		// Without this, the answer cached on the first load (no pad) would be kept and the
		// joystick below ignored.
		GamepadCheckedAgain();
		Input.SetJoysticks("Controller (XBOX 360 For Windows)");
		Load();
		Assert.Equal(ZalvovexInput.InputMode.X360, ZalvovexInput.Instance.GetInputMode());
		Input.SetAxis("Horizontal", 0.05f);	// inside the inner dead zone
		from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.Equal(from, X(player), 3);
		Input.SetAxis("Horizontal", -0.5f);	// half way from the inner (0.1) to the outer (0.9) dead zone: half speed
		from = X(player);
		Engine.RunSeconds(0.5f);
		// (0.5 - 0.1) / (0.9 - 0.1) = 0.5, half of 3 a second, so about 0.75 in half a second, to
		// the left.
		Assert.InRange(from - X(player), 0.7f, 0.8f);
		Input.SetAxis("Horizontal", 1);	// past the outer one: full speed
		from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.InRange(X(player) - from, 1.35f, 1.55f);
		Assert.Empty(Engine.exceptions);
	}

	static List<string> Notifications()
	{
		var texts = new List<string>();
		foreach (UILabel l in GameObject.Find("DynamicGUIFront").GetComponentsInChildren<UILabel>()) texts.Add(l.text);
		return texts;
	}

	// A mission on the map: reach an area and dodge twice.
	static Mission Mission()
	{
		Mission mission = null;
		Engine.Build(() => {
			mission = new GameObject("Scout") { transform = { parent = MissionManager.Instance.transform } }.AddComponent<Mission>();
			mission.description = "Scout";
			// The fixed guid makes the mission built again after a reload the same mission, so its
			// kept progress applies to it.
			mission.GetComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = "mission-scout";
			var reach = mission.gameObject.AddComponent<ReachAreaRequirement>();
			reach.position = new Vector2(5.5f, 2.5f);
			reach.orderString = "first";
			// The reached area is kept under this key until the mission is done; the key is gone
			// afterwards.
			reach.requirementGuid = "req-reach";
			var dodges = mission.gameObject.AddComponent<EventCountRequirement>();
			dodges.eventToHandle = new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 2 };
			dodges.requirementGuid = "req-dodges";
		});
		return mission;
	}

	[Fact]
	public void J35_ReachingTheAreaCountsOnceAndIsKeptTillTheMissionIsDone()
	{
		Load();
		Mission();
		World.Walk(KeyCode.RightArrow, 0.5f);
		Engine.RunSeconds(0.6f);
		Assert.DoesNotContain("Completed: Reach the first designated area", Notifications());
		World.Walk(KeyCode.RightArrow, 0.6f);
		Engine.RunSeconds(0.6f);
		Assert.Contains("Completed: Reach the first designated area", Notifications());

		// After the reload the objects are built again, since the load replaces the scene.
		Engine.LoadFirst("Map1");	// the map again: the area stays reached, without a second notice
		player = PlayerMover.Instance;
		var mission = Mission();
		Engine.RunSeconds(0.6f);
		Assert.DoesNotContain("Completed: Reach the first designated area", Notifications());
		player.Dodge();
		Engine.RunSeconds(0.3f);
		player.Dodge();
		Engine.RunSeconds(0.6f);
		// A finished mission is destroyed, and a destroyed Unity object tests false.
		Assert.False(mission);
		Assert.Contains("Scout completed.", Notifications());
		Assert.False(PlayerPrefsEnc.Instance.HasKey("req-reach"));
		Assert.Empty(Engine.exceptions);
	}

	static GameObject At(string name, Vector2 at)
	{
		var go = new GameObject(name);
		go.transform.position = TileBase.LocalToWorld(at);
		// The caller makes the object's proximity checks run, as on objects that are placed on the
		// map.
		go.AddComponent<RareUpdateCaller>();
		return go;
	}

	[Fact]
	public void J36_AThingGoesWhenThePlayerIsCloseUnlessAWallIsBetween()
	{
		Load();
		GameObject onPath = null, behindWall = null;
		Engine.Build(() => {
			onPath = At("Bush", new Vector2(4.5f, 2.5f));
			onPath.AddComponent<DestroyWhenPlayerClose>();
			behindWall = At("Crate", new Vector2(11.5f, 2.5f));
			// The radius of 2 reaches the player's path, yet the crate must stay.
			behindWall.AddComponent<DestroyWhenPlayerClose>().radius = 2;
		});
		Engine.Run(3);
		Assert.True(onPath.activeSelf);
		World.Walk(KeyCode.RightArrow, 0.8f);
		// A destroyed Unity object tests false; one only deactivated would still test true.
		Assert.False(onPath);	// not from a pool: destroyed
		World.Walk(KeyCode.RightArrow, 2);
		Assert.True(X(player) > 9.5f);
		Assert.True(behindWall);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J36_AThingHiddenAndShownAgainStillGoesWhenThePlayerIsClose()
	{
		Load();
		GameObject bush = null;
		Engine.Build(() => {
			bush = At("Bush", new Vector2(4.5f, 2.5f));
			bush.AddComponent<DestroyWhenPlayerClose>();
		});
		Engine.Run(3);
		// Hiding and showing again must leave the proximity check in place.
		bush.SetActive(false);
		Engine.Run(3);
		bush.SetActive(true);
		Engine.Run(3);
		World.Walk(KeyCode.RightArrow, 0.8f);
		Assert.False(bush);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J34_ComingCloseMovesTheTutorialOnOnlyFromItsStep()
	{
		Load();
		ActivateTutorialWhenPlayerClose next = null, later = null;
		Engine.Build(() => {
			next = At("TutorialSpot", new Vector2(4.5f, 2.5f)).AddComponent<ActivateTutorialWhenPlayerClose>();
			next.radius = 1;
			later = At("LaterSpot", new Vector2(4.5f, 2.5f)).AddComponent<ActivateTutorialWhenPlayerClose>();
			later.radius = 1;
			// This one acts only when the tutorial step is 3; at step 1 it must stay enabled and
			// leave the value alone.
			later.startAt = 3;
			later.setTo = 4;
		});
		ResourceManager.Instance.SetResource("tutorial", 1);
		Engine.Run(3);
		Assert.Equal(1, ResourceManager.Instance.GetResource("tutorial"));
		World.Walk(KeyCode.RightArrow, 0.5f);
		Assert.Equal(2, ResourceManager.Instance.GetResource("tutorial"));
		Assert.False(next.enabled);
		Assert.True(later.enabled);
		Assert.Empty(Engine.exceptions);
	}

	// The hitables in a square on the map are those standing in it: the player in one round him, no one in one
	// over a corner of the map's lookup where no one stands.
	[Fact]
	public void TheHitablesInASquareAreOnlyThoseStandingInIt()
	{
		Load();
		Hitable me = PlayerMover.GetPlayerHitable();
		var found = new ZalvovexList<QuadTree.QuadTreeElement>();
		// A square of side 1 whose corner is half a unit below and left of the player, so he is in
		// its middle.
		Hitable.hitableTree.CollectIntersectors(me.GetPosition() - Vector2.one * 0.5f, 1, found);
		Assert.Equal(new QuadTree.QuadTreeElement[] { me }, found);
		found.Clear();
		// No one stands round this point, so both the collect and the check find nothing.
		Hitable.hitableTree.CollectIntersectors(new Vector2(9.5f, 9.5f), 1, found);
		Assert.Empty(found);
		Assert.False(Hitable.hitableTree.CheckIntersectors(new Vector2(9.5f, 9.5f), 1, null));
		Assert.Empty(Engine.exceptions);
	}

	static int Bubbles(string text)
	{
		int n = 0;
		foreach (NGUISpeechBubble b in UnityEngine.Object.FindObjectsOfType(typeof(NGUISpeechBubble)))
			if (b.gameObject.activeInHierarchy && b.text.text == text) n++;
		return n;
	}

	// In-game tutorials on the map, with the tutorial bubble prefab the settings hold.
	static InGameTutorial[] Tutorials()
	{
		var made = new InGameTutorial[3];
		Engine.Build(() => {
			NTDSettings.Instance.tutorialBubble = Engine.Prefab(() => {
				var bubble = new GameObject("TutorialBubble");
				bubble.AddComponent<NGUISpeechBubble>().text = bubble.AddComponent<UILabel>();
				return bubble;
			}).GetComponent<NGUISpeechBubble>();
			string[] texts = { "Orcs follow you.", "Towers shoot orcs.", "Towers shoot orcs." };
			Vector2[] places = { new Vector2(4.5f, 2.5f), new Vector2(7.5f, 8.5f), new Vector2(8.5f, 8.5f) };
			for (int i = 0; i < 3; i++) {
				var go = At("Tutorial" + i, places[i]);
				made[i] = go.AddComponent<InGameTutorial>();
				go.GetComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = "tut-" + Mathf.Min(i, 1);	// the last a copy of the second
				made[i].tutorialText = texts[i];
				made[i].detachedTutorialText = "";	// as Unity's serialization leaves it
				made[i].noticeInRadius = 1;
			}
		});
		return made;
	}

	[Fact]
	public void J34_InGameTipsShowTillThePlayerComesCloseThenUntilATutorialResetAndNearOnesMerge()
	{
		Load();
		Tutorials();
		Engine.Run(3);
		Assert.Equal(1, Bubbles("Orcs follow you."));
		// The two copies are 1 apart.
		Assert.Equal(1, Bubbles("Towers shoot orcs."));	// the copy within 3 of it keeps quiet
		World.Walk(KeyCode.RightArrow, 0.5f);
		Assert.Equal(0, Bubbles("Orcs follow you."));

		Engine.LoadFirst("Map1");
		Engine.Run(3);
		// The tutorials are built again after the load; the one already reached stays hidden.
		Tutorials();
		Engine.Run(3);
		Assert.Equal(0, Bubbles("Orcs follow you."));
		Assert.Equal(1, Bubbles("Towers shoot orcs."));

		// the options' reset brings the seen tips back on the next load
		MenuManager.Instance.ChangeMenu(MenuManager.Menu.Options);
		Engine.RunSeconds(0.5f);
		UICamera.Touch(GameObject.Find("ResetTutorialsButton"));
		Engine.RunSeconds(0.5f);
		Engine.LoadFirst("Map1");
		Engine.Run(3);
		Tutorials();
		Engine.Run(3);
		Assert.Equal(1, Bubbles("Orcs follow you."));
		Assert.Empty(Engine.exceptions);
	}
}
