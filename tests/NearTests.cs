using System;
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
		World.Reset();
		Checkpoint.Reset();
		Engine.RegisterScene("Map1", Level);
	}

	// A map scene as the start builds it, with the analytics the splash leaves behind.
	static void Level()
	{
		MapScene.Build();
		new GameObject("Analytics").AddComponent<ZalvovexAnalytics>();
	}

	public void Dispose()
	{
		Application.platform = RuntimePlatform.LinuxPlayer;
		NGUIInvertedControls.invertedControls.value = false;
		GamepadCheckedAgain();
	}

	void Load()
	{
		Engine.LoadFirst("Map1");
		player = PlayerMover.Instance;
		Engine.Run(3);
	}

	static float X(Component c) { return TileBase.WorldToLocal(c.transform.position).x; }

	static void Touch(string name)
	{
		UICamera.Touch(GameObject.Find(name));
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
		Assert.Equal(0, OnScreen(pad).x, 1);

		UICamera.Press(pad, true);
		Input.SetTouches(new Touch { position = OnScreen(pad) + new Vector2(48, 0), phase = TouchPhase.Moved });	// half the pad: 96 px a inch at 96 dpi
		Engine.Run(1);
		float from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.InRange(X(player) - from, 0.7f, 0.8f);	// half of 3 a second
		Assert.Equal(OnScreen(pad).x + 48, OnScreen(GameObject.Find("TouchPadMarker")).x, 1);
		UICamera.Press(pad, false);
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
		Input.SetAxis("Horizontal", 0.5f);
		Load();
		float from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.Equal(from, X(player), 3);	// no pad plugged in

		World.Reset();
		Checkpoint.Reset();
		Engine.RegisterScene("Map1", Level);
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
		Assert.InRange(from - X(player), 0.7f, 0.8f);
		Input.SetAxis("Horizontal", 1);	// past the outer one: full speed
		from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.InRange(X(player) - from, 1.35f, 1.55f);
		Assert.Empty(Engine.exceptions);
	}
}
