/*
 * Decides when banner and interstitial ads are shown, based on play statistics and a saved flag
 * for permanent ad removal, which OnSaveLoaded reloads. Once the flag is set, banners are not
 * started and every interstitial uses its placement name with "_noads" appended. Start enables
 * interstitials and runs a coroutine that may show the game-start interstitial, then caches the
 * map-start and death placements.
 */
using System.Collections;
using UnityEngine;

public class AdManager : ZalvovexUtils.Singleton<AdManager> {
	public static SavedValue.Bool removedAdsPermanently = new SavedValue.Bool("AdManager/removedAdsPermanently", false);

	public void OnSaveLoaded() {
		removedAdsPermanently.Load();
	}

	[GameVar("")]
	public bool displayInterstitials = true;
	[GameVar("")]
	public bool displayBanners = true;

	[GameVar("")]
	public string interstitialNameOnGameStart = "gamestart";
	[GameVar("")]
	public string interstitialNameOnMapStart = "mapstart";
	[GameVar("")]
	public string interstitialNameOnDeath = "death";
	[GameVar("")]
	public int minimumStartupCountBeforeGameStartInterstitial = 3;
	[GameVar("")]
	public int minimumMapStartCountBeforeInterstitial = 3;
	[GameVar("")]
	public int minimumSecondsBeforeBanners = 5 * 60;

	void Start() {
		TryStartAds();
	}

	public void TryShowMapStartAd() {
		// Map-start and death ads are both gated only on the map start count; with the default of
		// 3, a count of 2 shows nothing.
		if (PlayerStatisticsManager.mapStartCount >= minimumMapStartCountBeforeInterstitial) {
			if (!removedAdsPermanently) {
				ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnMapStart);
			}
			else {
				ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnMapStart + "_noads");
			}
		}
	}

	public void TryShowDeathAd() {
		if (PlayerStatisticsManager.mapStartCount >= minimumMapStartCountBeforeInterstitial) {
			if (!removedAdsPermanently) {
				ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnDeath);
			}
			else {
				ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnDeath + "_noads");
			}
		}
	}

	public void TryStartBanner() {
		// All three conditions must hold: ads not removed, banners enabled, and at least
		// minimumSecondsBeforeBanners (300 by default) of total play time.
		if (!removedAdsPermanently && displayBanners && PlayerStatisticsManager.totalGameTime >= minimumSecondsBeforeBanners) {
			ZalvovexUtils.Singleton<GlobalBannerManager>.Instance.ActivateBanner();
		}
	}

	void TryStartAds() {
		if (!removedAdsPermanently) {
			TryStartBanner();
		}

		if (displayInterstitials) {
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Enable();
			StartCoroutine(CacheAndStartInterstitials());
		}
	}

	public void CacheAll() {
		if (!removedAdsPermanently) {
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Cache(interstitialNameOnMapStart);
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Cache(interstitialNameOnDeath);
		}
		else {
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Cache(interstitialNameOnMapStart + "_noads");
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Cache(interstitialNameOnDeath + "_noads");
		}
	}

	IEnumerator CacheAndStartInterstitials() {
		// Returns at once when a TileBase singleton instance exists, so nothing is shown or cached
		// from here in that case.
		if (ZalvovexUtils.Singleton<TileBase>.Instance)
			yield break;

		// allow a few frames to execute other stuff so the app won't lag after resume
		for (int i = 0; i < 2; i++) {
			yield return null;
		}

		// The game-start ad needs at least minimumStartupCountBeforeGameStartInterstitial
		// startups, 3 by default.
		if (minimumStartupCountBeforeGameStartInterstitial <= PlayerStatisticsManager.startupCount) {
			if (!removedAdsPermanently) {
				ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnGameStart);
			}
			else {
				ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnGameStart + "_noads");
			}
		}

		// wait for 5 seconds to cache interstitials
		for (int i = 0; i < 60 * 5; i++) {
			yield return null;
		}

		CacheAll();
	}

	/// <summary>
	/// Only hides the banner and leaves the flag alone, so TryStartBanner can show it again.
	/// </summary>
	public void RemoveAdOnce() {
		ZalvovexUtils.Singleton<GlobalBannerManager>.Instance.DisableBanner();
	}

	public void RemoveAdsPermanently() {
		removedAdsPermanently.value = true;
		RemoveAdOnce();
	}

	/// <summary>
	/// The cheat buttons always use the plain placement names, whatever the removal flag says.
	/// </summary>
	public void DrawCheatGUI() {
		if (GUILayout.Button("Show banner")) {
			ZalvovexUtils.Singleton<GlobalBannerManager>.Instance.ActivateBanner();
		}
		if (GUILayout.Button("Hide banner")) {
			ZalvovexUtils.Singleton<GlobalBannerManager>.Instance.DisableBanner();
		}
		if (GUILayout.Button("Show interstitial gamestart")) {
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnGameStart);
		}
		if (GUILayout.Button("Show interstitial mapstart")) {
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnMapStart);
		}
		if (GUILayout.Button("Show interstitial death")) {
			ZalvovexUtils.Singleton<GlobalInterstitialManager>.Instance.Show(interstitialNameOnDeath);
		}
	}
}
