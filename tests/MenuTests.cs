/*
 * Plays the game's menu flows end to end through the scenes Scenes registers: the splash and its
 * additive menu load, fading menu changes, back key and pause, map select, loading popups, the
 * debug map list, typed start commands, profile reset and the gem gate. Each test starts from a
 * reset engine with preferences in its own temporary file, loads the last-unlocked-map value from
 * it and registers the scenes. Dispose stops the scenes and deletes the file. Helpers touch a
 * named object or press a key, then run half a second so the fade of a menu change is over before
 * the next assertion.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The boot and menu jobs through the scenes the start builds: splash, menus, map select, play.
[Collection("Engine")]
public class MenuTests : IDisposable
{
	/// <summary>
	/// Unique per test instance; the progress a test saves lives only in this file.
	/// </summary>
	readonly string prefs = Path.Combine(Path.GetTempPath(), "MenuTests-" + Path.GetRandomFileName() + ".json");

	public MenuTests()
	{
		Engine.Reset();
		PlayerPrefs.path = prefs;
		// Loaded after the path is set, so the static value comes from this test's file rather
		// than what an earlier test left in memory.
		MapManager.lastUnlockedMap.Load();
		Scenes.Register();
	}

	public void Dispose()
	{
		Scenes.Stop();
		File.Delete(prefs);
	}

	static void Boot()
	{
		Engine.LoadFirst("Splash");
		// Eight seconds pass the 7.5 by which the first test sees the splash gone and the main
		// menu current.
		Engine.RunSeconds(8);
	}

	static void Touch(string name)
	{
		UICamera.Touch(GameObject.Find(name));
		// Half a second lets a menu change's fade finish; the second test shows the old menu held
		// until then.
		Engine.RunSeconds(0.5f);
	}

	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.RunSeconds(0.5f);
	}

	static string Text(string label)
	{
		return GameObject.Find(label).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// The menu the MenuManager singleton is showing now.
	/// </summary>
	static MenuManager.Menu Current
	{
		get { return MenuManager.Instance.currentMenu; }
	}

	[Fact]
	public void J1_SplashFadesInLoadsTheMenusAdditivelyAndRemovesItself()
	{
		Engine.LoadFirst("Splash");
		UITexture texture = GameObject.Find("SplashTexture").GetComponent<UITexture>();
		Engine.RunSeconds(1);
		// One second into the fade-in the texture is part way, neither clear nor full.
		Assert.InRange(texture.alpha, 0.05f, 0.95f);
		// The menus are absent at 1 s and present at 2.5 s while SplashRoot still exists, so they
		// come in beside the splash.
		Assert.Null(MenuManager.Instance);
		Engine.RunSeconds(1.5f);
		Assert.NotNull(MenuManager.Instance);
		Assert.NotNull(GameObject.Find("SplashRoot"));

		Engine.RunSeconds(5);
		Assert.Null(GameObject.Find("SplashRoot"));
		// The loaded level name stays Splash after SplashRoot is removed, since the menus were
		// added to it.
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("Managers"));
		Assert.Equal(MenuManager.Menu.MainMenu, Current);
		Assert.Equal("Play!", Text("PlayButtonLabel"));
		Assert.Empty(Engine.exceptions);

		// launched again soon after (no periodic download due yet): the splash itself loads the server's new variables
		Scenes.Stop();
		Engine.Reset();
		Scenes.Register();
		Scenes.server.gameVars["MessageOfTheDay/NGUIMOTD/text"] = "Relaunched";
		Boot();
		Assert.Equal("Relaunched", Text("MessageOfTheDayText"));
	}

	[Fact]
	public void J2_MenusFollowButtonsBackKeyAndPause()
	{
		Boot();
		Assert.Null(GameObject.Find("BackButton"));
		Assert.Null(GameObject.Find("Options"));

		// the change fades the screen out and holds the old menu till the fade is over, then the fade goes
		UICamera.Touch(GameObject.Find("OptionsButton"));
		// One step after the touch, both the fade and the old main menu exist.
		Engine.Step();
		Assert.NotNull(GameObject.Find("fade"));
		Assert.NotNull(GameObject.Find("MainMenu"));
		Engine.RunSeconds(0.5f);
		Assert.Null(GameObject.Find("fade"));
		Assert.Equal(MenuManager.Menu.Options, Current);
		Assert.NotNull(GameObject.Find("BackButton"));
		Assert.Null(GameObject.Find("MainMenu"));
		Assert.Equal("MUSIC: ON", Text("MusicToggleLabel"));
		Touch("BackButton");
		Assert.Equal(MenuManager.Menu.MainMenu, Current);
		Assert.Null(GameObject.Find("BackButton"));

		Touch("StoreButton");
		Assert.Equal(MenuManager.Menu.Store, Current);
		Press(KeyCode.Escape);
		Assert.Equal(MenuManager.Menu.MainMenu, Current);

		// The HUD is entered directly, without a map, to test pause: time scale is 1 before, 0
		// while paused and 1 again after Escape.
		MenuManager.Instance.ChangeMenu(MenuManager.Menu.HUD, true);
		Engine.RunSeconds(0.5f);
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(GameObject.Find("GrayGround"));
		Touch("PauseButton");
		Assert.Equal(MenuManager.Menu.Pause, Current);
		Assert.Equal(0f, Time.timeScale);
		Assert.NotNull(GameObject.Find("GrayGround"));
		Press(KeyCode.Escape);
		Assert.Equal(MenuManager.Menu.HUD, Current);
		Assert.Equal(1f, Time.timeScale);
		// Escape from the HUD opens pause again, so Resume is tested as the other way back.
		Press(KeyCode.Escape);
		Touch("ResumeButton");
		Assert.Equal(MenuManager.Menu.HUD, Current);

		MenuManager.Instance.ChangeMenu(MenuManager.Menu.MainMenu, true);
		Engine.RunSeconds(0.5f);
		// Escape on the main menu asks to quit; Yes sets the engine's quit flag.
		Press(KeyCode.Escape);
		Touch("PopupYes");
		Assert.True(Engine.quit);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J6_MapSelectShowsProgressAndPlaysAnUnlockedMap()
	{
		Boot();
		// Progress set directly: map index 1 unlocked, two stars on Map1 and its gem taken.
		MapManager.lastUnlockedMap.value = 1;
		RewardManager.ApplyStarCount("Map1", 2);
		Gem.MarkGemCollected("Map1");

		Touch("EpisodesButton");
		Assert.Equal(MenuManager.Menu.Episodes, Current);
		// Expected on the map select: two of three star objects for map 1, its gem shown and map
		// 2's not, map 2 enabled and map 4 not, a gate at slot 3 priced 4, and no fifth slot.
		Assert.Equal("#star 2 / 6", Text("StarCounter"));
		Assert.Equal(2, Enumerable.Range(1, 3).Count(s => GameObject.Find("MapStar1_" + s) != null));
		Assert.NotNull(GameObject.Find("MapGem1"));
		Assert.Null(GameObject.Find("MapGem2"));
		Assert.True(GameObject.Find("MapButton2").GetComponent<UIButton>().isEnabled);
		Assert.False(GameObject.Find("MapButton4").GetComponent<UIButton>().isEnabled);
		Assert.NotNull(GameObject.Find("StarGate3"));
		Assert.Equal("4", Text("GatePrice3"));
		Assert.Null(GameObject.Find("MapSlot5"));

		Touch("BackButton");
		// Leaving and opening the map select again must not add connectors: exactly 3 remain.
		Touch("EpisodesButton");
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<GameObject>().Count(g => g.name == "Connector(Clone)"));

		// A touch on the locked map 4 keeps the map select; map 2 opens the loading popup for map
		// 2 of 4.
		Touch("MapButton4");
		Assert.Equal(MenuManager.Menu.Episodes, Current);
		Touch("MapButton2");
		Assert.Equal(MenuManager.Menu.PopUp, Current);
		Assert.Equal("Loading 2/4", Text("PopupTitle"));
		Engine.RunSeconds(3.5f);
		Assert.Equal("Map2", Application.loadedLevelName);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J7_PlayRestartAndNextShowTheLoadingPopupWithATipThenLoadTheMap()
	{
		Boot();
		Touch("PlayButton");
		Assert.Equal(MenuManager.Menu.PopUp, Current);
		Assert.Equal("Loading 1/4", Text("PopupTitle"));
		// The popup text must start with one of the known tip prefixes followed by a space.
		Assert.Contains(AboutAndHelpManager.Instance.tipPrefixes, p => Text("PopupText").StartsWith(p + " "));
		Engine.RunSeconds(2);
		// At two seconds the load has not happened yet; by 3.5 s Map1 is loaded.
		Assert.Equal("Splash", Application.loadedLevelName);
		Engine.RunSeconds(1.5f);
		Assert.Equal("Map1", Application.loadedLevelName);

		// restart from the pause menu, then Next at the end of each map, up to a gate
		TileBase first = TileBase.Instance;
		Touch("PauseButton");
		Touch("RestartButton");
		Assert.Equal("Loading 1/4", Text("PopupTitle"));
		Engine.RunSeconds(3.5f);
		Assert.False(first);
		Assert.Equal(MenuManager.Menu.HUD, Current);
		WalkToTheEnd();
		Touch("EndNextButton");
		Assert.Equal("Loading 2/4", Text("PopupTitle"));
		Engine.RunSeconds(3.5f);
		Assert.Equal("Map2", Application.loadedLevelName);
		WalkToTheEnd();
		Touch("EndNextButton");
		// After Map2, Next meets a gate instead of loading; OK returns to the map select with Map2
		// still loaded.
		Assert.Equal("Gate", Text("PopupTitle"));
		Touch("PopupOk");
		Assert.Equal(MenuManager.Menu.Episodes, Current);
		Assert.Equal("Map2", Application.loadedLevelName);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Holds up for eight seconds, enough on these maps to cross the end line, then expects the
	/// end-of-map menu.
	/// </summary>
	static void WalkToTheEnd()
	{
		Input.SetKey(KeyCode.UpArrow, true);
		Engine.RunSeconds(8);
		Input.SetKey(KeyCode.UpArrow, false);
		Engine.RunSeconds(0.5f);
		Assert.Equal(MenuManager.Menu.EndOfMap, Current);
	}

	[Fact]
	public void J7_DebugMapListLoadsTheClickedMapOnceAndEscapeReloadsTheList()
	{
		Engine.LoadFirst("MapChooser");
		// The debug map list is the first scene; one step runs before the first click.
		Engine.Step();
		GUILayout.Click("Map2");
		Engine.RunSeconds(1);
		Assert.Equal("Map2", TileBase.Instance.saveName);
		Assert.NotNull(GameObject.Find("MapChooser"));
		// A second click while Map2 is loaded must not add a map: only one TileBase exists.
		GUILayout.Click("Map3");
		Engine.RunSeconds(1);
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(TileBase)));

		// Escape reloads the list, with the music manager the map left behind: the click the hidden list missed loads Map3
		TileBase map2 = TileBase.Instance;
		Press(KeyCode.Escape);
		Engine.RunSeconds(1);
		// The Escape reload destroys Map2.
		Assert.False(map2);
		Assert.Equal("Map3", TileBase.Instance.saveName);
		Assert.Empty(Engine.exceptions);
	}

	// The start's typed words: a line with a missing or mistyped number is passed over and the next one runs.
	[Fact]
	public void TheStartPassesOverAWordWithoutItsNumberAndGoesOn()
	{
		Boot();
		// The first four lines must neither throw nor stop the run; the fifth still opens the
		// store.
		Program.Command("wait");
		Program.Command("wait 1,5s");
		Program.Command("axis Horizontal");
		Program.Command("type PlayButton hello");
		Program.Command("touch StoreButton");
		Assert.Equal(MenuManager.Menu.Store, Current);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void J39_ResetProfileInTheOptionsClearsTheProgressAfterAsking()
	{
		Boot();
		// Progress for the reset to wipe: map index 1 unlocked, three stars on Map1 and 50 gold
		// saved.
		MapManager.lastUnlockedMap.value = 1;
		RewardManager.ApplyStarCount("Map1", 3);
		ResourceManager.Instance.AddResource("gold", 50, ResourceManager.AdditionSource.extra);
		ResourceManager.Instance.SaveGold();
		Touch("OptionsButton");
		// Swap controls is touched before the reset; afterwards it reads OFF and the HUD's touch
		// pad is anchored bottom left.
		Touch("SwapControlsButton");
		Touch("ResetProfileButton");
		Assert.StartsWith("If you continue you will permanently lose", Text("PopupText"));
		Touch("PopupYes");
		Assert.Equal(MenuManager.Menu.MainMenu, Current);
		Assert.Equal(0, RewardManager.GetStarCount("Map1"));
		Assert.Equal(0, (int)MapManager.lastUnlockedMap);
		Assert.Equal(0, ResourceManager.Instance.GetResource("gold"));
		Assert.Equal("Play!", Text("PlayButtonLabel"));
		Touch("OptionsButton");
		Assert.Equal("SWAP CONTROLS: OFF", Text("SwapControlsButtonLabel"));
		MenuManager.Instance.ChangeMenu(MenuManager.Menu.HUD, true);
		Engine.RunSeconds(0.5f);
		Assert.Equal(UIAnchor.Side.BottomLeft, GameObject.Find("TouchPad").GetComponent<UIAnchor>().side);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ContinueOnALockedGateOpensTheMapSelectAndTooFewGemsForTheGateTheStash()
	{
		Boot();
		// With map index 2 unlocked the play button reads CONTINUE, and it opens the map select
		// instead of loading a map.
		MapManager.lastUnlockedMap.value = 2;
		Engine.Step();
		Assert.Equal("CONTINUE", Text("PlayButtonLabel"));
		Touch("PlayButton");
		Assert.Equal(MenuManager.Menu.Episodes, Current);
		Assert.Equal("Splash", Application.loadedLevelName);

		Touch("GateButton3");
		// Opening gate 3 with too few gems gives the low-gems popup; OK goes to the store on the
		// gems tab with the 10 gems item selected, and Back returns to the map select.
		Touch("PopupYes");
		Assert.Equal("Low on #gem", Text("PopupTitle"));
		Touch("PopupOk");
		Assert.Equal(MenuManager.Menu.Store, Current);
		Assert.Equal("button_green", GameObject.Find("GemsTab").GetComponent<UISprite>().spriteName);
		Assert.Equal("10 gems", NGUIItemSelectArea.Instance.activeItem.name);
		Touch("BackButton");
		Assert.Equal(MenuManager.Menu.Episodes, Current);
		Assert.Empty(Engine.exceptions);
	}
}
