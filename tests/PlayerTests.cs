/*
 * Drives the player on built map scenes and checks sprinting, dodging and stamina, defeat with
 * continues paid in gold, the sergeant's talk, the HUD's tips and hurt units' bubbles. xUnit makes
 * a new instance for each test, so the constructor resets World and Checkpoint state and registers
 * the Map1 and Map3 builders every time. Load must run before the player field is read. Helpers
 * add objects inside Engine.Build, and each test ends by asserting the engine caught no
 * exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit does not run tests in the same collection in parallel, which the shared static engine
/// state needs.
/// </summary>
[Collection("Engine")]
public class PlayerTests
{
	/// <summary>
	/// Set by Load; after a map reload it still points at the old player, so reload checks read
	/// PlayerMover.Instance instead.
	/// </summary>
	PlayerMover player;

	public PlayerTests()
	{
		World.Reset();
		Checkpoint.Reset();
		Engine.RegisterScene("Map1", () => Level("Map1"));
		Engine.RegisterScene("Map3", () => Level("Map3"));
	}

	// A map scene as the start builds it, with the analytics the splash leaves behind.
	static void Level(string name)
	{
		MapScene.Build(name);
		new GameObject("Analytics").AddComponent<ZalvovexAnalytics>();
	}

	void Load(string map)
	{
		Engine.LoadFirst(map);
		player = PlayerMover.Instance;
		Engine.Run(3);
	}

	/// <summary>
	/// Map-local x, so the distances in the asserts are in the units TileBase.WorldToLocal returns.
	/// </summary>
	static float X(Component c) { return TileBase.WorldToLocal(c.transform.position).x; }

	[Fact]
	public void J15_HoldingTheRushKeySprintsAndUsesStaminaATapDodges()
	{
		Load("Map1");	// the HUD's rush button answers the X key
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.RunSeconds(0.25f);
		// The quarter second of plain walking is the base speed the sprint is compared with.
		float walked = X(player) - MapScene.playerStart.x;
		Assert.True(walked > 0.5f);

		Input.SetKey(KeyCode.X, true);
		float from = X(player);
		Engine.RunSeconds(0.25f);
		// With 0.75 walked, the sprint must cover 1.425 to 1.5 in the same time.
		Assert.InRange(X(player) - from, 1.9f * walked, 2 * walked);	// twice the speed, from the frame after the press
		Assert.True(ResourceManager.Instance.GetResource("stamina") < 100);
		Input.SetKey(KeyCode.X, false);
		Engine.Run(1);

		float stamina = ResourceManager.Instance.GetResource("stamina");
		// Held for two frames and then let go, the key counts as a tap and starts a dodge instead
		// of a sprint.
		Input.SetKey(KeyCode.X, true);
		Engine.Run(2);
		Input.SetKey(KeyCode.X, false);
		Engine.Run(1);
		Assert.True(player.dodging);
		Assert.InRange(ResourceManager.Instance.GetResource("stamina"), stamina - 40, stamina - 39.5f);	// less what came back meanwhile
		Engine.RunSeconds(0.5f);
		Assert.False(player.dodging);
		stamina = ResourceManager.Instance.GetResource("stamina");
		Engine.RunSeconds(3);
		Assert.True(ResourceManager.Instance.GetResource("stamina") > stamina + 5);	// it comes back
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Builds a checkpoint at a map-local spot with the given reach; the MeshRenderer and Diffuse
	/// material give it a color the test can read once it is touched.
	/// </summary>
	static Checkpoint CheckpointAt(Vector2 at, float radius)
	{
		Checkpoint checkpoint = null;
		Engine.Build(() => {
			var go = new GameObject("Checkpoint");
			go.transform.position = TileBase.LocalToWorld(at);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			checkpoint = go.AddComponent<Checkpoint>();
			checkpoint.radius = radius;
		});
		return checkpoint;
	}

	static NGUIPopupMenu Popup { get { return NGUIPopupMenu.Instance; } }

	/// <summary>
	/// A hit of 1000 is far past the 100 HP seen after a revive, so one frame later the player must
	/// be disabled.
	/// </summary>
	void Die()
	{
		PlayerMover.GetPlayerHitable().GotHit(new Damager(1000));
		Engine.Run(1);
		Assert.False(player.enabled);
	}

	[Fact]
	public void J16_DefeatThenContinueForGoldRevivesAtTheLastCheckpointBlinking()
	{
		Load("Map1");
		var checkpoint = CheckpointAt(new Vector2(4.5f, 2.5f), 1);
		ResourceManager.Instance.SetResource("gold", 100);
		World.Walk(KeyCode.RightArrow, 1.2f);
		// Walking through its radius of 1 makes it the last touched checkpoint and turns it red.
		Assert.Same(checkpoint, Checkpoint.lastTouchedCheckpoint);
		Assert.Equal(Color.red, checkpoint.renderer.material.color);
		Assert.True(X(player) > 5.5f);

		ResourceManager.Instance.SetResource("tutorial", 2);
		Die();
		Assert.Equal(0, ResourceManager.Instance.GetResource("tutorial"));	// the map's resource to reset on death
		// The defeat popup is up by 5.1 s after death.
		Engine.RunSeconds(5.1f);
		Assert.Equal(MenuManager.Menu.PopUp, MenuManager.Instance.currentMenu);
		Assert.Equal("Defeat", Popup.title.text);
		Assert.StartsWith("Would you like to continue for 40 #gold?", Popup.mainText.text);

		UICamera.Touch(Popup.yesButton.gameObject);
		Engine.Run(2);
		// The first continue costs 40, so 100 gold leaves 60.
		Assert.Equal(60, ResourceManager.Instance.GetResource("gold"));
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Assert.True(player.enabled);
		Assert.Equal(100, ResourceManager.Instance.GetResource("HP"));
		// Revival puts the player back on the checkpoint's centre, not where he fell after passing
		// it.
		Assert.Equal(new Vector2(4.5f, 2.5f), TileBase.WorldToLocal(player.transform.position));
		var model = player.playerAnim.GetComponent<Renderer>();
		PlayerMover.GetPlayerHitable().GotHit(new Damager(10));
		Assert.Equal(100, ResourceManager.Instance.GetResource("HP"));	// invulnerable for a second
		bool blinked = false;
		// Over 40 single frames at least one must show the blink color; Unity multiplies colors by
		// component, so green (0,1,0,1) times blue (0,0,1,1) gives (0,0,0,1).
		for (int i = 0; i < 40; i++) { Engine.Step(); blinked |= model.sharedMaterial.color == Color.green * Color.blue; }
		Assert.True(blinked);
		Engine.RunSeconds(1);
		// After another second the blinking has stopped and the model is plain green again.
		Assert.Equal(Color.green, model.sharedMaterial.color);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void WhenTheContinueTimerRunsOutOnlyRestartIsLeftAndItReloadsTheMap()
	{
		Load("Map1");
		ResourceManager.Instance.SetResource("gold", 100);
		var dead = player;
		Die();
		Engine.RunSeconds(5.1f);
		Assert.True(Popup.yesButton.gameObject.activeSelf);
		Assert.EndsWith("\n5", Popup.mainText.text);
		// After 5.5 more seconds the yes button is hidden and the text has lost its countdown
		// line.
		Engine.RunSeconds(5.5f);
		Assert.False(Popup.yesButton.gameObject.activeSelf);
		Assert.Equal("Would you like to continue for 40 #gold?", Popup.mainText.text);

		Assert.Equal("Restart", Popup.okButton.GetLabel().text);
		UICamera.Touch(Popup.okButton.gameObject);
		Engine.RunSeconds(4);
		// Unity's bool test of a destroyed object is false, so this shows that Restart reloaded
		// the map with a new player.
		Assert.False(dead);
		Assert.True(PlayerMover.Instance);
		Assert.Equal(MapScene.playerStart, TileBase.WorldToLocal(PlayerMover.Instance.transform.position));
		Assert.Equal(100, ResourceManager.Instance.GetResource("HP"));
		Assert.True(PlayerMover.Instance.enabled);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EachContinueCostsTwiceTheLastAndWithoutTheGoldTheStashIsOffered()
	{
		Load("Map1");
		ResourceManager.Instance.SetResource("gold", 100);
		Die();
		Engine.RunSeconds(5.1f);
		UICamera.Touch(Popup.yesButton.gameObject);
		Engine.Run(2);
		Assert.Equal(60, ResourceManager.Instance.GetResource("gold"));
		Assert.Equal(MapScene.playerStart, TileBase.WorldToLocal(player.transform.position));	// no checkpoint: where it fell

		// Two seconds pass before dying again, longer than the invulnerable second after a revive
		// seen in the checkpoint test, so the 1000 hit lands.
		Engine.RunSeconds(2);
		Die();
		Engine.RunSeconds(5.1f);
		// The second continue doubles the first: 40, then 80.
		Assert.StartsWith("Would you like to continue for 80 #gold?", Popup.mainText.text);
		UICamera.Touch(Popup.yesButton.gameObject);
		Engine.Run(2);
		// With 60 gold and 80 asked, the touch is refused: the gold stays, the player stays
		// disabled and a low gold popup is shown.
		Assert.Equal("Low on #gold", Popup.title.text);
		Assert.Equal(60, ResourceManager.Instance.GetResource("gold"));
		Assert.False(player.enabled);
		UICamera.Touch(Popup.okButton.gameObject);
		Engine.Run(2);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		Assert.Equal("button_green", GameObject.Find("GemsTab").GetComponent<UISprite>().spriteName);
		Assert.Empty(Engine.exceptions);
	}

	// The words in the bubbles shown (the map's sergeant keeps his).
	static List<string> Bubbles()
	{
		// Only bubbles whose object is active in the hierarchy count, so hidden ones are left out.
		return Object.FindObjectsOfType<NGUISpeechBubble>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.text.text).ToList();
	}

	[Fact]
	public void J26_TheSergeantCallsThePlayerThenTalksInAPopupAndLeavesHisLastWordInABubble()
	{
		Load("Map1");
		var sarge = OrcSargeant.Instance;
		// One second after load the sergeant's call is the only bubble, and the clip on his Speech
		// child is one of his sounds.
		Engine.RunSeconds(1);
		Assert.Equal(new[] { "Hey, you! Come here!" }, Bubbles());
		Assert.Contains(sarge.transform.Find("Speech").GetComponent<AudioSource>().clip, sarge.sounds);

		// Walking up and right for 1.2 s brings the player to him; that opens his popup, and his
		// bubble changes to his last word.
		Input.SetKey(KeyCode.UpArrow, true);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.RunSeconds(1.2f);
		Input.SetKey(KeyCode.UpArrow, false);
		Input.SetKey(KeyCode.RightArrow, false);
		Engine.RunSeconds(0.5f);
		Assert.Equal(MenuManager.Menu.PopUp, MenuManager.Instance.currentMenu);
		Assert.Equal("Orc Sergeant", Popup.title.text);
		Assert.Equal("Orcs follow you: lead them past the towers.", Popup.mainText.text);
		Assert.Equal(new[] { "Now go!" }, Bubbles());

		UICamera.Touch(Popup.yesButton.gameObject);
		Engine.Run(2);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Assert.Empty(Engine.exceptions);
	}

	// The sergeant's tip box in the HUD: a holder shown with the tip's label.
	static NGUIOrcTip Tips()
	{
		NGUIOrcTip tips = null;
		Engine.Build(() => {
			var go = new GameObject("OrcTip");
			var holder = new GameObject("TipHolder");
			holder.transform.parent = go.transform;
			tips = go.AddComponent<NGUIOrcTip>();
			tips.holder = holder;
			tips.label = holder.AddComponent<UILabel>();
			tips.lowHPTip = "Low on HP: step back!";
			tips.goldTip = "Much gold: buy something!";
			// A tipDisplayTime of 1 means a shown tip is hidden again after a second, as the tips
			// test checks.
			tips.tipDisplayTime = 1;
		});
		return tips;
	}

	[Fact]
	public void TipsShowOnLowHPOrMuchGoldOneAtATimeFromTheThirdMap()
	{
		Load("Map3");
		var tips = Tips();
		Engine.Run(3);
		// Losing 50 HP shows no tip but losing another 35 does, e.g. 100 to 50 to 15 from full
		// health.
		ResourceManager.Instance.AddResource("HP", -50, ResourceManager.AdditionSource.none);
		Engine.Run(2);
		Assert.False(tips.holder.activeSelf);
		ResourceManager.Instance.AddResource("HP", -35, ResourceManager.AdditionSource.none);
		Engine.Run(2);
		Assert.True(tips.holder.activeSelf);
		Assert.Equal("Low on HP: step back!", tips.label.text);

		ResourceManager.Instance.AddResource("gold", 700, ResourceManager.AdditionSource.none);	// while a tip is up: lost
		Engine.RunSeconds(1);
		Assert.False(tips.holder.activeSelf);
		Engine.RunSeconds(1.1f);
		// Once no tip is up, adding just 10 gold shows the gold tip.
		ResourceManager.Instance.AddResource("gold", 10, ResourceManager.AdditionSource.none);
		Engine.Run(2);
		Assert.True(tips.holder.activeSelf);
		Assert.Equal("Much gold: buy something!", tips.label.text);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void NoTipOnTheFirstMaps()
	{
		Load("Map1");
		var tips = Tips();
		Engine.Run(3);
		ResourceManager.Instance.AddResource("HP", -90, ResourceManager.AdditionSource.none);
		Engine.Run(2);
		Assert.False(tips.holder.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	// An orc near the player that says "Ouch!" when hit.
	static SimpleHPHolder HurtableOrc(System.Action<GameObject> more)
	{
		SimpleHPHolder orc = null;
		Engine.Build(() => {
			var go = new GameObject("Orc");
			go.transform.position = TileBase.LocalToWorld(new Vector2(4.5f, 4.5f));
			go.AddComponent<RareUpdateCaller>();
			go.AddComponent<Hitable>().targetableByTowerTeam = true;
			orc = go.AddComponent<SimpleHPHolder>();
			orc.hp = 10;
			go.AddComponent<SpeechBubble>().damagedText = "Ouch!";
			// The more callback runs inside the same build, so each test can add or change
			// components before the build ends.
			more(go);
		});
		return orc;
	}

	[Fact]
	public void AHurtUnitSaysSoInABubbleForItsTimeAndCriesOut()
	{
		Load("Map1");
		SimpleHPHolder orc = HurtableOrc(go => go.AddComponent<AudioController>().tookDamageSound = new AudioClip { name = "ouch" });
		Engine.RunSeconds(2.1f);	// a cry at most once per tookDamageTimeout (2 s), counted from the start
		orc.hitable.GotHit(new Damager(2));
		Assert.Contains("Ouch!", Bubbles());
		var speech = orc.transform.Find("Speech").GetComponent<AudioSource>();
		Assert.Equal("ouch", speech.clip.name);
		Assert.True(speech.isPlaying);
		// With damagedTime left as it is, the bubble is gone 1.5 s after the hit.
		Engine.RunSeconds(1.5f);
		Assert.DoesNotContain("Ouch!", Bubbles());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AUnitsBubbleHiddenWhileItIsFarFromThePlayerComesBackAndStillGoesAtItsTime()
	{
		Load("Map1");
		// A five-second bubble, so its time spans the move away and back.
		SimpleHPHolder orc = HurtableOrc(go => go.GetComponent<SpeechBubble>().damagedTime = 5);
		Engine.Run(3);
		orc.hitable.GotHit(new Damager(2));
		Assert.Contains("Ouch!", Bubbles());
		Vector3 at = orc.transform.position;
		orc.transform.position = at + new Vector3(40, 0, 0);	// beyond the player's update radius
		Engine.RunSeconds(2);
		// Out of range the bubble is hidden even though its time is not up.
		Assert.DoesNotContain("Ouch!", Bubbles());
		orc.transform.position = at;
		Engine.RunSeconds(1.5f);
		Assert.Contains("Ouch!", Bubbles());
		// Timing: hidden at 2 s, shown again at 3.5 s, and gone by 5.5 s, past the 5 s it was
		// given.
		Engine.RunSeconds(2);
		Assert.DoesNotContain("Ouch!", Bubbles());
		Assert.Empty(Engine.exceptions);
	}
}
