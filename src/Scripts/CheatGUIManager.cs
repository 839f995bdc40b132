/*
 * Draws an on-screen cheat menu with IMGUI. A Cheats toggle reveals a row of buttons, one per
 * CheatMode value, and the controls of the chosen mode are drawn below it. Some modes act directly
 * on time scale, saved data, resolution, textures, shaders or the HUD, while others hand off to
 * each manager's own cheat GUI. The component destroys itself whenever NTDSettings.Instance.drawUI
 * is false, which is checked in Start and in every OnGUI call.
 */
using UnityEngine;

public class CheatGUIManager : MonoBehaviour {

	private enum CheatMode {
		none,
		time,
		basic,
		items,
		resources,
		maps,
		IAP,
		Ads,
		Rating,
		Speed,
		Facebook,
	}

	bool displayCheats = false;
	CheatMode cheatMode = CheatMode.none;

	void Start() {
		// if we don't want an UI, destroy the GUI manager
		if (!NTDSettings.Instance.drawUI) {
			Destroy(this);
		}
	}

	void OnGUI() {
		// if playing and not wanted, don't draw the UI
		// and destory this object!
		if (!NTDSettings.Instance.drawUI) {
			// This way the "remove text" button below removes the menu on the next GUI event.
			Destroy(this);
			return;
		}

		// Changes the shared default skin, which affects every IMGUI button and label drawn
		// afterwards.
		GUI.skin.button.fontSize = 22;
		GUI.skin.label.fontSize = 22;
		if (GlobalBannerManager.Instance.IsAdDisplayed()
			&& GlobalBannerManager.Instance.placement == BannerAdPlacement.TopLeft) {

			Rect cameraRect = UICamera.mainCamera.pixelRect;
			// Pushes the menu down while a top-left banner is shown; for example, a screen height
			// of 1080 and a camera height of 800 leave 680 pixels of space.
			GUILayout.Space(Screen.height - cameraRect.height / 2);
		}

		if (GUILayout.Button("Cheats")) {
			displayCheats = !displayCheats;
		}

		if (displayCheats) {
			GUILayout.BeginHorizontal();

			// Enum.GetValues returns every value in declaration order, so a new CheatMode gets a
			// button automatically; choosing none shows no controls.
			CheatMode[] cheatModes = System.Enum.GetValues(typeof(CheatMode)) as CheatMode[];
			foreach (CheatMode mode in cheatModes) {
				if (GUILayout.Button(mode.ToString())) {
					cheatMode = mode;
				}
			}

			GUILayout.EndHorizontal();

			if (cheatMode == CheatMode.time) {
				// time controls
				if (GUILayout.Button("+")) {
					// Changes speed in steps of 0.1; reset returns to normal speed.
					ZalvovexTime.timeScale += 0.1f;
				}

				if (GUILayout.Button("-")) {
					ZalvovexTime.timeScale -= 0.1f;
				}

				if (GUILayout.Button("reset")) {
					ZalvovexTime.timeScale = 1.0f;
				}
			} else if (cheatMode == CheatMode.basic) {
				// basic controls
				if (GUILayout.Button("Reset Saved Data")) {
					// Stored values are cleared first, then OnSaveLoaded is broadcast so live
					// components read them again.
					ResourceManager.Instance.ResetAll();
					PlayerStatisticsManager.ResetAll();
					
					// all Player Prefs Enc
					PlayerPrefsEnc.Instance.DeleteAll();
					BroadcastedFunctions.OnSaveLoaded();
				}

				if (GUILayout.Button("Save Resources")) {
					ResourceManager.Instance.SaveValues();
				}

				if (GUILayout.Button("Restart Map")) {
					MapManager.Instance.RestartCurrentMap();
				}

				if (GUILayout.Button("drop res")) {
					// For example, 1920x1080 becomes 960x540 in fullscreen, and each press halves
					// it again.
					Screen.SetResolution(Screen.width / 2, Screen.height / 2, true);
				}

				if (GUILayout.Button("drop texture res")) {
					// Each step skips one more top mip level, halving texture resolution;
					// unloading then frees the larger data.
					QualitySettings.masterTextureLimit++;
					Resources.UnloadUnusedAssets();
				}

				if (GUILayout.Button("remove text")) {
					NTDSettings.Instance.drawUI = false;
				}
				
				if (GUILayout.Button("GOD mode")) {
					PlayerMover.Instance.godMode = !PlayerMover.Instance.godMode;
				}

				if (GUILayout.Button("simple shader")) {
					// The empty tag makes every object render with Unlit/Texture.
					Camera.main.SetReplacementShader(Shader.Find("Unlit/Texture"), string.Empty);
				}

				if (GUILayout.Button("Hide HUD")) {
					// FindGameObjectWithTag returns only active objects, so a second press finds
					// nothing.
					GameObject hud = GameObject.FindGameObjectWithTag("HUD");
					if (hud) {
						hud.SetActive(false);
					}
				}
			} else if (cheatMode == CheatMode.items) {
				Item.DrawCheatGUI();
			} else if (cheatMode == CheatMode.resources) {
				ResourceManager.Instance.DrawCheatGUI();
			} else if (cheatMode == CheatMode.maps) {
				MapManager.Instance.DrawCheatGUI();
			} else if (cheatMode == CheatMode.IAP) {
				GlobalIAPManager.Instance.OnCheatGUI();
			} else if (cheatMode == CheatMode.Ads) {
				AdManager.Instance.DrawCheatGUI();
			} else if (cheatMode == CheatMode.Rating) {
				AppRatingManager.Instance.DisplayCheatMenu();
			} else if (cheatMode == CheatMode.Speed) {
				ZalvovexUtils.Singleton<DeviceSpeedManager>.Instance.OnCheatGUI();
			} else if (cheatMode == CheatMode.Facebook) {
				ZalvovexUtils.Singleton<ZalvovexFacebookManager>.Instance.OnCheatGUI();
			}
		}
	}
}
