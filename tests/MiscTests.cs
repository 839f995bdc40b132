/*
 * Checks single components, each built into a small scene with Engine.Build after MiscWorld.Fresh:
 * update throttling, pooling, event and timeout lifetimes, debug overlays, missions, sound,
 * display, cosmetic parts, tutorial steps and the level editor's saved per-instance values. Tests
 * advance time with Engine.Step, Run and RunSeconds, then read results from the built objects,
 * statics and saved preferences. Every class is in the Engine collection, so none runs in parallel
 * with another test using the engine's shared state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class UpdateAndPoolTests
{
	/// <summary>
	/// cachedPlayerLastPosLL is set to minus the trigger radius on both axes, the corner of a
	/// square of that radius around the origin, where the next test's comment places the player.
	/// </summary>
	public UpdateAndPoolTests() { MiscWorld.Fresh(); PlayerMover.cachedPlayerLastPosLL = -Vector2.one * PlayerMover.PlayerDistanceTriggerRadius; }

	// The player stands at (0, 0); what is within its square turns every frame, what is far does not.
	[Fact]
	public void NearComponentsUpdateEveryFrameFarOnesSlowly()
	{
		AutoRotate near = null, far = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			near = new GameObject("near torch") { transform = { position = new Vector3(5, 0, 5) } }.AddComponent<AutoRotate>();
			far = new GameObject("far torch") { transform = { position = new Vector3(100, 0, 100) } }.AddComponent<AutoRotate>();
		});
		// Ten frames first, so the starting angles are read with both components running.
		Engine.Run(10);
		float nearAngle = near.transform.localRotation.eulerAngles.y, farAngle = far.transform.localRotation.eulerAngles.y;
		Engine.RunSeconds(2);
		// Two seconds turn the near torch by about 20 degrees, about 10 degrees a second; the far
		// one's angle is unchanged to three decimals.
		Assert.InRange(near.transform.localRotation.eulerAngles.y - nearAngle, 19.5f, 20.5f);
		Assert.Equal(farAngle, far.transform.localRotation.eulerAngles.y, 3);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void PooledObjectIsReusedAndRestarted()
	{
		Engine.Build(() => MiscWorld.Settings());
		// One-second lifespan: active at 0.5 s, inactive by 1.1 s, deactivated rather than
		// destroyed, since the next spawn hands the same object back.
		GameObject prefab = Engine.Prefab(() => { var p = new GameObject("spark"); p.AddComponent<SimpleTimeout>().lifeSpan = 1; return p; });
		GameObject first = ShmPool.Spawn(prefab);
		Engine.RunSeconds(0.5f);
		Assert.True(first.activeSelf);
		Engine.RunSeconds(0.6f);
		Assert.False(first.activeSelf);

		GameObject second = ShmPool.Spawn(prefab);
		// The pool returns the same object; two frames later it is active again and its timeout
		// restarts, ending it 1.1 s later.
		Assert.Same(first, second);
		Engine.Run(2);
		Assert.True(second.activeSelf);
		Engine.RunSeconds(1.1f);
		Assert.False(second.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ReviverStartsTheObjectAgainAndLeaves()
	{
		AudioSource source = null;
		Engine.Build(() => {
			var go = new GameObject("fountain");
			source = go.AddComponent<AudioSource>();
			source.clip = new AudioClip();
			go.AddComponent<StartAudioOnStart>();
			go.AddComponent<Reviver>().enableTime = 1;
		});
		Engine.Step();
		Assert.True(source.isPlaying);
		// The death broadcast stops the audio; 1.1 s later it plays again and the Reviver has
		// removed itself.
		BroadcastedFunctions.OnDeath(source.gameObject);
		Assert.False(source.isPlaying);
		Engine.RunSeconds(1.1f);
		Assert.True(source.isPlaying);
		Assert.Null(source.GetComponent<Reviver>());
	}
}

[Collection("Engine")]
public class EventAndLifetimeTests
{
	public EventAndLifetimeTests() { MiscWorld.Fresh(); }

	// A door goes when the player has dodged more than twice; a spark goes by its timeout.
	[Fact]
	public void ObjectsGoOnEventAndOnTimeout()
	{
		DestroyOnEvent door = null;
		SimpleTimeout spark = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			door = new GameObject("door").AddComponent<DestroyOnEvent>();
			door.eventToTrigger = NTDEvent.Event.PlayerDodge;
			// The threshold is strict: the door stays after two dodges and goes on the third.
			door.greaterThan = 2;
			spark = new GameObject("spark").AddComponent<SimpleTimeout>();
			spark.lifeSpan = 1;
		});
		Engine.Step();
		// Two single dodges and a rush of count 5: the door must survive, so only dodges are
		// counted.
		for (int i = 0; i < 2; i++) NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 });
		NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerRush, count = 5 });
		Engine.Step();
		Assert.True(door);
		NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 });
		Engine.Step();
		Assert.False(door);
		Assert.True(spark);
		Engine.RunSeconds(1.1f);
		Assert.False(spark);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ObjectGoesWhenResourcePassesThreshold()
	{
		DestroyOnResource wall = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			wall = new GameObject("wall").AddComponent<DestroyOnResource>();
			wall.resource = "gold";
			// Strict here too: 10 gold keeps the wall, 11 removes it.
			wall.greaterThan = 10;
		});
		Engine.Step();
		ResourceManager.Instance.AddResource("gold", 10, ResourceManager.AdditionSource.none);
		Engine.Step();
		Assert.True(wall);
		ResourceManager.Instance.AddResource("gold", 1, ResourceManager.AdditionSource.none);
		Engine.Step();
		Assert.False(wall);
	}

	[Fact]
	public void DeathStopsTheTimeout()
	{
		SimpleTimeout spark = null;
		Engine.Build(() => {
			spark = new GameObject("spark").AddComponent<SimpleTimeout>();
			spark.removeOnDeath = true;
		});
		Engine.Step();
		// spark is the component: after four seconds it is gone while its GameObject still exists.
		BroadcastedFunctions.OnDeath(spark.gameObject);
		Engine.RunSeconds(4);
		Assert.False(spark);
		Assert.True(spark.gameObject);
	}
}

[Collection("Engine")]
public class DebugOverlayTests
{
	public DebugOverlayTests() { MiscWorld.Fresh(); }

	// The scene holds the cheat menu and both FPS watchers; drawUI is off so they remove themselves.
	[Fact]
	public void DebugOverlaysRemoveThemselves()
	{
		UILabel label = null;
		Engine.Build(() => {
			GameObject s = MiscWorld.Settings();
			s.AddComponent<CheatGUIManager>();
			s.AddComponent<FPSWatcher>();
			var fps = new GameObject("fps");
			label = fps.AddComponent<UILabel>();
			fps.AddComponent<NGUIFPSWatcher>();
		});
		// Two frames are enough for all three to remove themselves and for the FPS label to be
		// disabled.
		Engine.Run(2);
		Assert.Null(NTDSettings.Instance.GetComponent<CheatGUIManager>());
		Assert.Null(NTDSettings.Instance.GetComponent<FPSWatcher>());
		Assert.Null(label.GetComponent<NGUIFPSWatcher>());
		Assert.False(label.enabled);
		Assert.Empty(Engine.exceptions);
	}
}

[Collection("Engine")]
public class MissionTests
{
	public MissionTests() { MiscWorld.Fresh(); }

	/// <summary>
	/// Static so the scene builder, which runs when the scene loads, can hand the missions back;
	/// each load replaces them, so the load test reads them again.
	/// </summary>
	static Mission goldMission, dodgeMission;

	/// <summary>
	/// Registers a missions scene with notifications, a mission manager and two child missions:
	/// gold needs 10 gold, and dodge needs two dodges and waits for gold. The scene is loaded at
	/// once and the built missions returned.
	/// </summary>
	static void BuildMissions(out Mission gold, out Mission dodge)
	{
		Engine.RegisterScene("missions", () => {
			MiscWorld.Settings();
			GameObject bar = Engine.Prefab(() => {
				var p = new GameObject("Notification bar");
				new GameObject("Label") { transform = { parent = p.transform } }.AddComponent<UILabel>();
				return p;
			});
			var nm = new GameObject("Notifications").AddComponent<NotificationManager>();
			nm.panel = new GameObject("Panel");
			nm.notificationBar = bar;
			var manager = new GameObject("Missions").AddComponent<MissionManager>();

			goldMission = new GameObject("Gold digger") { transform = { parent = manager.transform } }.AddComponent<Mission>();
			goldMission.description = "Gold digger";
			// The key the mission's completion is saved under, as the tests check with HasKey.
			goldMission.GetComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = "mission-gold";
			var collect = goldMission.gameObject.AddComponent<CollectResourceRequirement>();
			collect.resourceType = "gold";
			collect.amount = 10;
			collect.requirementGuid = "req-gold";

			dodgeMission = new GameObject("Dodger") { transform = { parent = manager.transform } }.AddComponent<Mission>();
			dodgeMission.description = "Dodger";
			dodgeMission.GetComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = "mission-dodge";
			dodgeMission.activateAfter.Add(goldMission);
			var count = dodgeMission.gameObject.AddComponent<EventCountRequirement>();
			count.eventToHandle = new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 2 };
			count.requirementGuid = "req-dodge";
		});
		Engine.LoadFirst("missions");
		gold = goldMission; dodge = dodgeMission;
	}

	/// <summary>
	/// Texts of labels whose parent's name starts with Notification bar, which also matches copies
	/// of the bar whose names have something appended.
	/// </summary>
	static List<string> Notifications()
	{
		var texts = new List<string>();
		foreach (UILabel l in Object.FindObjectsOfType(typeof(UILabel))) if (l.transform.parent.name.StartsWith("Notification bar")) texts.Add(l.text);
		return texts;
	}

	static void Dodge() { NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 }); }

	// Collecting gold completes the first mission, which is saved and opens the chained one.
	[Fact]
	public void CollectingGoldCompletesMissionAndOpensTheNext()
	{
		BuildMissions(out Mission gold, out Mission dodge);
		// Two frames start the missions: gold is active, dodge waits.
		Engine.Run(2);
		Assert.True(gold.gameObject.activeSelf);
		Assert.False(dodge.gameObject.activeSelf);

		ResourceManager.Instance.AddResource("gold", 10, ResourceManager.AdditionSource.none);
		// After 0.6 s the finished gold mission is destroyed, its key saved, and dodge activated.
		Engine.RunSeconds(0.6f);
		Assert.False(gold);
		Assert.True(dodge.gameObject.activeSelf);
		Assert.True(PlayerPrefsEnc.Instance.HasKey("mission-gold"));
		// Two notifications: the requirement with the amount in brackets, then the mission.
		Assert.Contains("Completed: Collect 10 gold (10)", Notifications());
		Assert.Contains("Gold digger completed.", Notifications());

		// Two dodges meet the dodge mission's count of 2.
		Dodge(); Dodge();
		Engine.RunSeconds(0.6f);
		Assert.False(dodge);
		Assert.True(PlayerPrefsEnc.Instance.HasKey("mission-dodge"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ProgressAndCompletionSurviveTheNextLoad()
	{
		BuildMissions(out Mission gold, out Mission dodge);
		Engine.Run(2);
		ResourceManager.Instance.AddResource("gold", 4, ResourceManager.AdditionSource.none);
		Engine.RunSeconds(0.6f);
		// Reloading rebuilds the missions, so the references are taken again from the statics.
		Engine.LoadFirst("missions");
		gold = goldMission; dodge = dodgeMission;
		Engine.Run(2);
		// 6 more reach 10 only if the 4 from before the reload were kept.
		ResourceManager.Instance.AddResource("gold", 6, ResourceManager.AdditionSource.none);
		Engine.RunSeconds(0.6f);
		Assert.False(gold);
		Assert.True(dodge.gameObject.activeSelf);

		// On a third load the finished gold mission is gone at once and dodge is active; gold
		// added now brings no second completion notice.
		Engine.LoadFirst("missions");
		Engine.Run(2);
		Assert.False(goldMission);
		Assert.True(dodgeMission.gameObject.activeSelf);
		ResourceManager.Instance.AddResource("gold", 10, ResourceManager.AdditionSource.none);
		Engine.RunSeconds(0.6f);
		Assert.DoesNotContain("Gold digger completed.", Notifications());
	}

	[Fact]
	public void ChainedMissionWaitsForAllItFollows()
	{
		BuildMissions(out Mission gold, out Mission dodge);
		Engine.Run(2);
		// Meeting the dodge count while gold is unfinished neither activates nor saves the dodge
		// mission.
		Dodge(); Dodge();
		Engine.RunSeconds(1);
		Assert.False(dodge.gameObject.activeSelf);
		Assert.False(PlayerPrefsEnc.Instance.HasKey("mission-dodge"));
	}
}

[Collection("Engine")]
public class SoundTests
{
	public SoundTests() { MiscWorld.Fresh(); }

	/// <summary>
	/// Filled by BuildOptions' scene builder so the tests can reach the built objects.
	/// </summary>
	static UISlider slider;
	static NGUIButtonChecker musicButton;
	static UILabel musicLabel;
	static AudioClip song = new AudioClip();

	/// <summary>
	/// Options scene: a volume manager with default 0.8 and mute threshold 0.1, analytics, a volume
	/// slider, a music toggle with its sprite and label, and level music playing song.
	/// </summary>
	static void BuildOptions()
	{
		Engine.Build(() => {
			GameObject s = MiscWorld.Settings();
			var vm = s.AddComponent<VolumeManager>();
			vm.defaultVolume = 0.8f;
			vm.muteThreshold = 0.1f;
			s.AddComponent<ZalvovexAnalytics>();
			var sl = new GameObject("Volume slider");
			slider = sl.AddComponent<UISlider>();
			sl.AddComponent<NGUIVolumeSlider>();
			musicButton = MiscWorld.Button("Music");
			var toggle = musicButton.gameObject.AddComponent<NGUIMusicToggleButton>();
			toggle.sbutton = new GameObject("Music sprite") { transform = { parent = musicButton.transform } }.AddComponent<NGUISelectableButton>();
			musicLabel = toggle.label = new GameObject("Music label").AddComponent<UILabel>();
			new GameObject("Level music").AddComponent<BackgroundMusic>().music = song;
		});
	}

	// The slider sets and saves the volume; the music comes in and the toggle fades it out, saved.
	[Fact]
	public void VolumeSliderAndMusicToggle()
	{
		BuildOptions();
		Engine.Run(3);
		// The slider starts at the default 0.8, and setting it changes the listener volume at
		// once, without a frame.
		Assert.Equal(0.8f, slider.sliderValue, 3);
		Assert.Equal(0.8f, AudioListener.volume, 3);
		slider.sliderValue = 0.5f;
		Assert.Equal(0.5f, AudioListener.volume, 3);

		// Three more seconds let the level music come in to full volume.
		Engine.RunSeconds(3);
		AudioSource music = MusicManager.Instance.GetComponent<AudioSource>();
		Assert.Same(song, music.clip);
		Assert.Equal(1f, music.volume, 3);
		Assert.True(music.isPlaying);
		Assert.Equal("MUSIC: ON", musicLabel.text);

		UICamera.Touch(musicButton.gameObject);
		Engine.RunSeconds(1);
		Assert.Equal("MUSIC: OFF", musicLabel.text);
		// One second after the toggle the music is at 0 and stopped.
		Assert.Equal(0f, music.volume);
		Assert.False(music.isPlaying);

		// Read back after reassigning the preferences path: volume 0.5 and the stopped flag 1 are
		// both saved.
		PlayerPrefs.path = PlayerPrefs.path;
		Assert.Equal(0.5f, PlayerPrefsEnc.Instance.GetFloat("Volume"), 3);
		Assert.Equal(1, PlayerPrefsEnc.Instance.GetInt("MusicManager/stopped"));
		Assert.Empty(Engine.exceptions);
	}

	// A one-shot sound object (as spawned on a death) plays its clip once and goes back to the pool when it is over.
	[Fact]
	public void SoundAndDespawnPlaysItsClipOnceThenGoesBackToThePool()
	{
		var boom = new AudioClip();
		// Set by reflection so the clip has a known length of one second.
		typeof(AudioClip).GetProperty("length").SetValue(boom, 1f);
		Engine.Build(() => MiscWorld.Settings().AddComponent<VolumeManager>());
		var prefab = Engine.Prefab(() => {
			var go = new GameObject("Boom");
			go.AddComponent<SoundAndDespawn>().sound = boom;
			return go;
		});
		GameObject sound = ShmPool.Spawn(prefab);
		Engine.Run(3);
		// SoundAndDespawn plays through a child named Speech.
		AudioSource speech = sound.transform.Find("Speech").GetComponent<AudioSource>();
		Assert.Same(boom, speech.clip);
		Assert.True(speech.isPlaying);
		// Still active at 0.8 s; by 1.1 s, past the clip's one second, it is back in the pool.
		Engine.RunSeconds(0.8f);
		Assert.True(sound.activeSelf);
		Engine.RunSeconds(0.3f);
		Assert.False(sound.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LowVolumeMutesAndMusicOnUnmutes()
	{
		BuildOptions();
		Engine.Run(3);
		// 0.05 is under the 0.1 mute threshold: the volume mutes, the listener pauses and the
		// music stops.
		slider.sliderValue = 0.05f;
		Assert.True(VolumeManager.Instance.muted);
		Assert.True(AudioListener.pause);
		Assert.True(MusicManager.Instance.stopped);

		// Turning the music back on lifts the mute and restores the 0.8 default, not the 0.05 that
		// muted it.
		MusicManager.Instance.stopped = false;
		Assert.False(VolumeManager.Instance.muted);
		Assert.Equal(0.8f, AudioListener.volume, 3);
		Assert.False(AudioListener.pause);
	}
}

[Collection("Engine")]
public class DisplayTests
{
	public DisplayTests() { MiscWorld.Fresh(); }

	// The overscan buttons shrink the camera's viewport, kept for the next start.
	[Fact]
	public void OverscanButtonsShrinkTheViewport()
	{
		Camera cam = null;
		NGUIButtonChecker[] buttons = new NGUIButtonChecker[3];
		Engine.Build(() => {
			MiscWorld.Settings().AddComponent<AdjustableViewportManager>().minSize = 0.8f;
			cam = new GameObject("Main Camera").AddComponent<Camera>();
			cam.gameObject.AddComponent<AdjustableViewport>();
			var area = new GameObject("Overscan").AddComponent<NGUIOverscanArea>();
			for (int i = 0; i < 3; i++) buttons[i] = MiscWorld.Button("Overscan " + i, area.transform);
			area.overscanButtons = buttons;
		});
		Engine.Run(2);
		Assert.Equal(new Rect(0, 0, 1, 1), cam.rect);
		// With minSize 0.8 the largest margin is (1 - 0.8) / 2 = 0.1: button 2 gives x 0.1 and
		// width 0.8.
		UICamera.Touch(buttons[2].gameObject);
		Engine.Run(2);
		Assert.Equal(0.1f, cam.rect.x, 3);
		Assert.Equal(0.8f, cam.rect.width, 3);
		// Button 1 gives half that margin, 0.05, saved as an overscan compensation of 0.5.
		UICamera.Touch(buttons[1].gameObject);
		Engine.Run(2);
		Assert.Equal(0.05f, cam.rect.y, 3);
		Assert.Equal(0.5f, new SavedValue.Float("AdjustableViewportManager/overscanComp", 0).value, 3);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void UiScalesToANarrowScreenAndGrowsForTouch()
	{
		Screen.SetResolution(1024, 768, true);
		Transform ui = null, button = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			ui = new GameObject("UI Root").AddComponent<NGUIMaximizeResolution>().transform;
			var r = new GameObject("Big button").AddComponent<NGUIResizeOnTouch>();
			r.touchScale = new Vector3(1.5f, 1.5f, 1);
			button = r.transform;
		});
		ZalvovexInput.Instance.SetInput(ZalvovexInput.InputMode.Touch);
		Engine.Run(2);
		// The expected 0.75 equals 768 / 1024; the button grows to its 1.5 touch scale in touch
		// mode.
		Assert.Equal(0.75f, ui.localScale.x, 3);
		Assert.Equal(1.5f, button.localScale.x, 3);
	}
}

[Collection("Engine")]
public class CosmeticTests
{
	public CosmeticTests() { MiscWorld.Fresh(); PlayerMover.cachedPlayerLastPosLL = -Vector2.one * PlayerMover.PlayerDistanceTriggerRadius; }

	// A torch that blinks, faces the camera, turns, lights and shadows, with its name from the strings table
	// and a sign drawn from an atlas sprite twice as wide as high.
	[Fact]
	public void CosmeticComponentsRun()
	{
		Blinkable torch = null;
		NGUIInGameSprite sign = null;
		Engine.Build(() => {
			GameObject s = MiscWorld.Settings();
			// The shadow prefab HasShadow clones under the torch, expected at shadowSize 2.
			s.GetComponent<NTDSettings>().shadow = Engine.Prefab(() => new GameObject("Shadow"));
			var strings = s.AddComponent<StringManager>();
			// The text holds a backslash and n; the lookup must return it with a real newline.
			strings.stringDatas = new List<StringManager.StringData> { new StringManager.StringData { name = "torch", text = "Burning\\ntorch" } };
			new GameObject("Main Camera") { tag = "MainCamera", transform = { position = new Vector3(0, 10, -10) } }.AddComponent<Camera>();
			var go = new GameObject("Torch") { transform = { position = new Vector3(2, 0, 2) } };
			go.AddComponent<MeshRenderer>();
			torch = go.AddComponent<Blinkable>();
			go.AddComponent<AutoRotate>();
			go.AddComponent<HasShadow>().shadowSize = 2;
			go.AddComponent<ParticleSystem>();
			go.AddComponent<ParticleDistanceController>();
			go.AddComponent<Light>();
			go.AddComponent<RandomLight>();
			var bb = new GameObject("Sign") { transform = { parent = go.transform } }.AddComponent<SimpleBillboard>();
			var atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
			atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored")) { mainTexture = new Texture2D(64, 64) };
			// A 32 by 16 sprite; the in-game sprite's mesh must measure 2 by 1, keeping its 2:1
			// shape.
			atlas.spriteList.Add(new UIAtlas.Sprite { name = "sign", outer = new Rect(0, 0, 32, 16), inner = new Rect(0, 0, 32, 16) });
			sign = bb.gameObject.AddComponent<NGUIInGameSprite>();
			sign.atlas = atlas;
			sign.spriteName = "sign";
			var anim = new GameObject("Flame") { transform = { parent = go.transform } }.AddComponent<Animator>();
			anim.gameObject.AddComponent<AnimatorEqualWeights>().animatorToUse = anim;
			anim.gameObject.AddComponent<AnimatorIgnoreTimeScale>();
		});
		Engine.Run(3);
		// A bad blink of 0.5 s adds a ColorModifier within 0.1 s.
		torch.Blink(new Blinkable.BlinkData { good = false, time = 0.5f });
		Engine.RunSeconds(0.1f);
		Assert.NotNull(torch.GetComponent<ColorModifier>());
		Engine.RunSeconds(1);
		Assert.Equal(2f, torch.transform.Find("Shadow(Clone)").localScale.x);
		Assert.True(torch.GetComponent<ParticleSystem>().isPlaying);
		Assert.InRange(torch.GetComponent<Light>().range, 1f, 10f);
		Assert.Equal("Burning\ntorch", (string)(StringManager.String)"torch");
		// The bounds start at the origin with no size, so the measured quad always includes (0, 0,
		// 0).
		Bounds quad = new Bounds(Vector3.zero, Vector3.zero);
		foreach (Vector3 v in sign.GetComponent<MeshFilter>().sharedMesh.vertices) quad.Encapsulate(v);
		Assert.Equal(new Vector3(2, 1, 0), quad.size);
		Assert.Empty(Engine.exceptions);
	}
}

[Collection("Engine")]
public class TutorialTests
{
	public TutorialTests() { MiscWorld.Fresh(); }

	/// <summary>
	/// A tutorial step shown from tutorial level enableAt to disableAt, with an arrow sprite child
	/// and an invalid continue event, so no event moves it on.
	/// </summary>
	static TutorialEventObject Step(string name, float enableAt, float disableAt)
	{
		var t = new GameObject(name).AddComponent<TutorialEventObject>();
		t.enableAt = enableAt;
		t.disableAt = disableAt;
		t.continueOnEvent = new NTDEvent { name = NTDEvent.Event.invalid };
		new GameObject(name + " arrow") { transform = { parent = t.transform } }.AddComponent<UISprite>();
		return t;
	}

	// Step one blinks an arrow and blocks input until the shop button is touched; step two goes on a dodge.
	[Fact]
	public void TutorialStepsAdvanceOnTouchAndOnEvent()
	{
		TutorialEventObject touchStep = null, dodgeStep = null;
		GameObject shop = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			new GameObject("UI Camera") { transform = { position = new Vector3(0, 0, -10) } }.AddComponent<Camera>().gameObject.AddComponent<UICamera>();
			shop = new GameObject("Shop button");
			BoxCollider col = shop.AddComponent<BoxCollider>();
			touchStep = Step("Touch the shop", 0, 1);
			// Blocks other colliders and advances on a touch, leaving the shop button's collider
			// usable.
			touchStep.blockColliders = touchStep.advanceOnTouch = true;
			touchStep.enabledCollider = col;
			dodgeStep = Step("Dodge", 1, 2);
			dodgeStep.continueOnEvent = new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 };
		});
		Engine.Run(2);
		Transform arrow = touchStep.transform.GetChild(0);
		Assert.True(arrow.gameObject.activeSelf);
		Assert.NotNull(arrow.GetComponent<TweenAlpha>());
		// The blocking collider sits on the step's own object.
		Assert.NotNull(touchStep.GetComponent<BoxCollider>());
		Assert.False(dodgeStep.transform.GetChild(0).gameObject.activeSelf);

		// A touch in the first second does not advance the step; the one after 1.1 s raises
		// tutorial to 1, hides step one and shows step two's arrow.
		UICamera.Touch(shop);
		Assert.True(touchStep.gameObject.activeSelf);
		Engine.RunSeconds(1.1f);
		UICamera.Touch(shop);
		Engine.Run(2);
		Assert.Equal(1f, ResourceManager.Instance.GetResource("tutorial"));
		Assert.False(touchStep.gameObject.activeSelf);
		Assert.True(dodgeStep.transform.GetChild(0).gameObject.activeSelf);

		// One dodge meets step two's count, bringing the tutorial to 2.
		NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 });
		Engine.Step();
		Assert.Equal(2f, ResourceManager.Instance.GetResource("tutorial"));
		Assert.False(dodgeStep.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	// A trigger listens only while the tutorial is inside its range and moves it on after its count of events;
	// with the tutorial off, or past its range, it goes at once. A touch moves it on only after its first second.
	[Fact]
	public void TriggerEventsAndTouchesSetTheTutorialLevel()
	{
		// One trigger for two dodges, enabled from tutorial level enableAt to disableAt, stepped
		// once so it can decide whether to stay.
		TutorialTriggerEvent Trigger(float enableAt, float disableAt)
		{
			TutorialTriggerEvent t = null;
			Engine.Build(() => {
				t = new GameObject("Trigger").AddComponent<TutorialTriggerEvent>();
				t.enableAt = enableAt;
				t.disableAt = disableAt;
				t.triggerEvent = new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 2 };
			});
			Engine.Step();
			return t;
		}
		void Dodge() { NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 }); Engine.Step(); }

		Engine.Build(() => MiscWorld.Settings());
		// With no tutorial level set, the trigger goes at once even for a range starting at 0.
		Assert.False(Trigger(0, 2));

		// At level 3 the 1 to 2 trigger is past its range and goes, 4 to 5 waits, and 2 to 4
		// listens.
		ResourceManager.Instance.SetResource("tutorial", 3);
		Assert.False(Trigger(1, 2));
		var later = Trigger(4, 5);
		var now = Trigger(2, 4);
		now.gameObject.SetActive(false);	// hidden and shown again by a menu, it listens again
		Engine.Step();
		now.gameObject.SetActive(true);
		// The trigger wants two dodges: the first leaves the level at 3, the second moves it to 4.
		Dodge();
		Assert.Equal(3f, ResourceManager.Instance.GetResource("tutorial"));
		Dodge();
		Assert.Equal(4f, ResourceManager.Instance.GetResource("tutorial"));
		// Two more dodges leave the level at 4 and the 4 to 5 trigger still there.
		Dodge();
		Dodge();
		Assert.True(later);
		Assert.Equal(4f, ResourceManager.Instance.GetResource("tutorial"));
		Object.Destroy(now.gameObject);	// as the level's end does: it stops listening (the event list is static)

		ContinueTutorialOnTouch touch = null;
		Engine.Build(() => {
			touch = new GameObject("Got it").AddComponent<ContinueTutorialOnTouch>();
			touch.targetTutorialLevel = 6;
		});
		// A touch half a second after it appears does nothing; at 1.1 s it sets the level to 6 and
		// the component is destroyed.
		Engine.RunSeconds(0.5f);
		UICamera.Touch(touch.gameObject);
		Assert.Equal(4f, ResourceManager.Instance.GetResource("tutorial"));
		Engine.RunSeconds(0.6f);
		UICamera.Touch(touch.gameObject);
		Assert.Equal(6f, ResourceManager.Instance.GetResource("tutorial"));
		Assert.False(touch);
		Assert.Empty(Engine.exceptions);
	}
}

[Collection("Engine")]
public class LevelEditorTests
{
	public LevelEditorTests() { MiscWorld.Fresh(); }

	// A model placed on the plane keeps its own value: saved from the live object, given back when rebuilt.
	[Fact]
	public void PerInstanceValuesAreSavedAndLoadedBack()
	{
		// The prefab's speed is 10; the placed copy must be able to differ without changing the
		// prefab.
		GameObject fan = Engine.Prefab(() => { var p = new GameObject("Fan"); p.AddComponent<AutoRotate>().rotationSpeed = 10; return p; });
		ModelPlane plane = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			var tb = new GameObject("Map").AddComponent<TileBase>();
			tb.enabled = false;
			plane = new GameObject("Models") { transform = { parent = tb.transform } }.AddComponent<ModelPlane>();
			// rotation 1 gives a 90 degree turn about y.
			plane.models.Add(new Vector2(2.5f, 3.5f), new ModelMap.ModelInstance(fan, string.Empty) { rotation = 1 });
		});
		Engine.Step();
		GameObject live = plane.FindLiveObjectAtPosition(new Vector2(2.5f, 3.5f));
		Assert.Equal(90f, live.transform.rotation.eulerAngles.y, 2);
		AutoRotate rotor = live.GetComponent<AutoRotate>();
		Assert.Equal(10f, (float)rotor.rotationSpeed);

		// Detached from the prefab, the live object holds its own value 45.
		rotor.rotationSpeed.detached = true;
		rotor.rotationSpeed.detachedData = 45;
		// Saving writes the copy's differences from the prefab into its serialized data, which
		// must hold 45.
		plane.SavePrefabDifferences();
		Assert.Contains("45", plane.models.At(2.5f, 3.5f).serializedData);

		// Rebuilding makes a new live object that takes 45 back from the saved data, while the
		// prefab still has 10.
		plane.CreateAllChildren(true);
		rotor = plane.FindLiveObjectAtPosition(new Vector2(2.5f, 3.5f)).GetComponent<AutoRotate>();
		Assert.NotSame(live, rotor.gameObject);
		Assert.Equal(45f, (float)rotor.rotationSpeed);
		Assert.Equal(10f, (float)fan.GetComponent<AutoRotate>().rotationSpeed);
	}

	// The scripts of a kind, as an editor lists them: those implementing an interface and those inheriting a class.
	[Fact]
	public void ScriptsAreFoundByTheirInterfaceAndTheirBaseClass()
	{
		Assert.Contains(typeof(InGameTutorial), ZalvovexAssets.GetScriptsOfType<QuadTree.QuadTreeElement>());
		Assert.Contains(typeof(InGameTutorial), ZalvovexAssets.GetScriptsOfType<RareUpdateable>());
	}
}
