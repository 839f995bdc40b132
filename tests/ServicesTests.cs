/*
 * Boots the game's splash and menu scenes and drives them by touching named UI objects and running
 * frames. It then checks what the services produce: promo codes, purchases, analytics batches sent
 * to the game server, ad interstitials, the rating prompt and the removal of the social buttons.
 * Each test gets a fresh prefs file, and the statistics, ad and rating saved values are reloaded
 * from it. It also gets cleared analytics queues and private static launch state reset by
 * reflection. The constructor must run before Boot, and Dispose stops the scenes so the next test,
 * run sequentially, starts from a reset engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TheStart;

[Collection("Engine")]
public class ServicesTests : IDisposable
{
	public ServicesTests()
	{
		// Resets the engine, points PlayerPrefs at a new temp file named after this class and
		// re-registers the scenes, so the Load calls below read that empty file instead of another
		// test's saves.
		TheStart.Register("ServicesTests");
		// A fresh install launched for the first time: the statistics' and ads' saved values read again, the launch's counters unset.
		foreach (string name in new[] { "_firstRun", "_programStartTime", "_startupCount" })
			typeof(PlayerStatisticsManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
		// With both flags false, the first-start and session-start events go out again in this
		// test; the event test expects exactly one of each.
		foreach (string name in new[] { "firstStartSent", "sessionStartSent" })
			typeof(PlayerStatisticsManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Reloading replaces whatever a previous test left in these static saved values.
		PlayerStatisticsManager.mapStartCount.Load();
		PlayerStatisticsManager.totalGameTime.Load();
		AdManager.removedAdsPermanently.Load();
		((SavedValue.Int)typeof(AppRatingManager).GetField("rateEnableTime", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Load();
		((SavedValue.Bool)typeof(AppRatingManager).GetField("rateWindowDisplayed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Load();
		((ZalvovexList<Dictionary<string, string>>)typeof(ZalvovexAnalytics).GetField("collectedData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		// Tests assert with Contains on this list, so events from an earlier test would make them
		// pass falsely.
		GA.events.Clear();
	}

	public void Dispose()
	{
		// Scenes stop before the engine resets, the same order Relaunch uses.
		TheStart.Stop();
	}

	static Item GemPack()
	{
		// The pack's OwnedCount tells whether a purchase or promo actually granted the item,
		// beside the gem total.
		return GameObject.Find("10 gems").GetComponent<Item>();
	}

	static float Gems()
	{
		return ResourceManager.Instance.GetResource(ResourceManager.ResourceType.Gem);
	}

	static void EnterPromoCode(string code)
	{
		// Touch also runs 0.2 s, so the assert below sees the promo menu after its fade.
		Touch("PromoButton");
		Assert.Equal(MenuManager.Menu.Promo, MenuManager.Instance.currentMenu);
		// The label text is set directly; no typing is simulated.
		Find("PromoCodeInput").GetComponent<UILabel>().text = code;
		Touch("PromoOk");
		// The server answers in real time, so frames run until the waiting text is replaced or 10
		// s pass, then three more frames let the popup settle.
		RunUntil(() => Text("PopupText") != "Please wait...");
		Engine.Run(3);
	}

	[Fact]
	public void PromoCodeFromThePromoMenuGrantsTheServersItem()
	{
		// The server maps this code to the item gems10, which yields 10 gems and one owned pack.
		Scenes.server.promoCodes["FREEGEMS"] = "gems10";
		Boot();
		// The button shows because the server holds a promo; without one it stays hidden.
		Assert.True(Find("PromoButton").activeSelf);
		EnterPromoCode("FREEGEMS");
		Assert.Equal("Success", Text("PopupTitle"));
		Assert.Equal("You received: 10 gems", Text("PopupText"));
		Assert.Equal(10, Gems());
		Assert.Equal(1, GemPack().OwnedCount());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void BuyingForDollarsIsRefusedByTheUnpaidBilling()
	{
		Boot();
		Touch("StoreButton");
		Touch("GemsTab");
		// The billing is not set to pay here, so the purchase is refused and nothing is granted.
		Touch("BuyButton");
		Assert.Equal("Error", Text("PopupTitle"));
		Assert.Equal("Purchase unavailable", Text("PopupText"));
		Assert.Equal(0, Gems());
		Assert.Equal(0, GemPack().OwnedCount());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EventsOfTheMenusAndTheMapReachTheGameServerAndGameAnalytics()
	{
		Boot();
		Touch("PlayButton");
		// Four seconds covers loading the map and the fade to the HUD.
		Engine.RunSeconds(4);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		// The walk up and then right must reach the map's gem; the single gem pickup asserted
		// below comes from it.
		World.Walk(KeyCode.UpArrow, 2);
		World.Walk(KeyCode.RightArrow, 0.5f);
		// One second past the batch wait makes sure the batch has left before the events are read.
		Engine.RunSeconds(ZalvovexAnalytics.Instance.updateWaitTime + 1);
		Assert.Equal("1", Scenes.server.events.Single(e => e["action"] == "collectablePickupBundle" && e["type"] == "gem")["amount"]);
		var session = Scenes.server.events.Single(e => e["action"] == "sessionStart");
		// The constructor unset the startup count and the prefs file is new, so this boot is
		// launch 1, started in the menus scene.
		Assert.Equal("1", session["startupCount"]);
		Assert.Equal("menu", session["map"]);
		Assert.Single(Scenes.server.events, e => e["action"] == "firstStart");
		Assert.Equal("Map1", Scenes.server.events.Single(e => e["action"] == "mapStart")["map"]);
		Assert.Contains(GA.events, e => e.eventName == "menu:MainMenu");
		Assert.Contains(GA.events, e => e.eventName == "mapStart:Map1");
		Assert.Equal(1, PlayerStatisticsManager.mapStartCount.value);

		// a death pauses the game under the defeat popup; its report leaves with the next batch once the restarted map runs
		PlayerMover.GetPlayerHitable().GotHit(new Damager(1000));
		// Five seconds and a bit lets the defeat popup appear and the death reach the analytics
		// queue.
		Engine.RunSeconds(5.1f);
		Assert.Contains(GA.events, e => e.eventName == "death:Map1");
		Assert.Equal("Defeat", Text("PopupTitle"));
		Touch("PopupCancel");
		Engine.RunSeconds(4);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Engine.RunSeconds(ZalvovexAnalytics.Instance.updateWaitTime);
		// Analytics sends on its wait time and the server answers in real time, so frames run
		// until the restart's report arrives.
		RunUntil(() => Scenes.server.events.Any(e => e["action"] == "deathRestart"));
		Assert.Equal("0", Scenes.server.events.Single(e => e["action"] == "death")["lifeCount"]);
		// Two map starts: the first play and the restart after the defeat popup's cancel.
		Assert.Equal(2, Scenes.server.events.Count(e => e["action"] == "mapStart"));
		Assert.Equal(2, PlayerStatisticsManager.mapStartCount.value);
		Assert.Single(Scenes.server.events, e => e["action"] == "collectablePickupBundle");	// the gem's pickup is sent once

		// quitting keeps the play time of the scene it quits in
		int played = PlayerStatisticsManager.totalGameTime.value;
		Engine.RunSeconds(10);
		Application.Quit();
		Engine.Step();
		// Reloading from prefs proves the play time was saved by the quit, not just held in
		// memory.
		PlayerStatisticsManager.totalGameTime.Load();
		Assert.True(PlayerStatisticsManager.totalGameTime.value >= played + 10);
		Assert.Empty(Engine.exceptions);
	}

	// On a map whose player is gone, events with a value and plain ones still go out, without the player's place.
	[Fact]
	public void EventsOnAMapWithoutItsPlayerStillGoOut()
	{
		Boot();
		Touch("PlayButton");
		Engine.RunSeconds(4);
		UnityEngine.Object.Destroy(PlayerMover.Instance.gameObject);
		// One step lets the destruction take effect before the events are raised.
		Engine.Step();
		ResourceManager.Instance.AddResource(ResourceManager.ResourceType.Gem, 1, ResourceManager.AdditionSource.pickup);
		ZalvovexAnalytics.Instance.Action("breadCrumb");
		Assert.Contains(GA.events, e => e.eventName == "obtainGem" && e.value == 1 && e.position == null);
		Engine.RunSeconds(ZalvovexAnalytics.Instance.updateWaitTime);
		RunUntil(() => Scenes.server.events.Any(e => e["action"] == "breadCrumb"));
		// The map name still comes with the event although the player is gone.
		Assert.Equal("Map1", Scenes.server.events.First(e => e["action"] == "breadCrumb")["map"]);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnInterstitialAtGameStartFromTheThirdLaunchThenAdsAreCachedAndShownAtMapStartAndDeath()
	{
		// Two saved startups make this boot the third launch, the first that shows the game-start
		// interstitial.
		PlayerPrefsEnc.Instance.SetInt("playerStatisticsManager/startupCount", 2);
		PlayerStatisticsManager.totalGameTime.value = 600;
		Boot();
		Assert.Equal(new[] { "gamestart" }, GlobalInterstitialManager.Instance.shown);
		Assert.True(GlobalBannerManager.Instance.bannerActive);
		Engine.RunSeconds(7);
		// Seven seconds after boot the map-start and death interstitials are cached.
		Assert.Equal(new[] { "mapstart", "death" }, GlobalInterstitialManager.Instance.cached);
		AdManager.Instance.RemoveAdsPermanently();
		Assert.False(GlobalBannerManager.Instance.bannerActive);
		AdManager.Instance.CacheAll();
		// Caching again after ads are removed appends the no-ads variants after the ones already
		// cached.
		Assert.Equal(new[] { "mapstart", "death", "mapstart_noads", "death_noads" }, GlobalInterstitialManager.Instance.cached);

		// from the fourth map start an interstitial at map start and at death (the no-ads ones, ads being removed)
		PlayerStatisticsManager.mapStartCount.value = 3;
		Touch("PlayButton");
		Engine.RunSeconds(4);
		Assert.Equal(new[] { "mapstart_noads" }, GlobalInterstitialManager.Instance.shown);
		PlayerMover.GetPlayerHitable().GotHit(new Damager(1000));
		// A single step after the fatal hit already shows the death interstitial.
		Engine.Step();
		Assert.Equal(new[] { "mapstart_noads", "death_noads" }, GlobalInterstitialManager.Instance.shown);
		Assert.Empty(Engine.exceptions);
	}

	// Billing and promo rules: a paid answer (only this test's own call makes the billing pay), restore, refused codes, no promo.

	[Fact]
	public void APaidPurchaseGrantsItsItemAndLeadsToTheRatingPrompt()
	{
		Boot();
		// Set after Boot, so only this purchase is paid.
		GlobalIAPManager.Instance.paid = true;
		Touch("StoreButton");
		Touch("GemsTab");
		Touch("BuyButton");
		Assert.Equal(10, Gems());
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		Assert.Contains(GA.events, e => e.category == "business" && e.eventName == "itemBuy:gems10" && e.currency == "USD");
		// The stored rate time is positive after the purchase; -1 is the default read back when
		// the key is absent.
		Assert.True(PlayerPrefsEnc.Instance.GetInt("AppRatingManager/rateEnableTime", -1) > 0);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void RestoringPurchasesAsksTheBilling()
	{
		Boot();
		Touch("StoreButton");
		Touch("RestorePurchasesButton");
		Assert.Equal("Restoring Purchases", Text("PopupTitle"));
		Assert.Equal(0, Gems());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACodeTheServerDoesNotHoldGrantsNothing()
	{
		Scenes.server.promoCodes["FREEGEMS"] = "gems10";
		Boot();
		// The server holds only the other code, so this one is refused and grants no gems.
		EnterPromoCode("GEMSPLZ");
		Assert.Equal("Error", Text("PopupTitle"));
		Assert.Equal("Invalid code", Text("PopupText"));
		Assert.Equal(0, Gems());
	}

	[Fact]
	public void WithoutAPromoOnTheServerThePromoButtonIsHidden()
	{
		Boot();
		// No promo code is added to the server here, so the button stays inactive.
		Assert.False(Find("PromoButton").activeSelf);
	}

	// Rating timing; Facebook is not supported, so its buttons remove themselves.

	// The same install launched again a minute later (the world clock moved on).
	static void Relaunch()
	{
		// The scenes are re-registered without TheStart.Register, so the same prefs file and its
		// saved values carry over to the new launch.
		Scenes.Stop();
		Engine.Reset();
		Scenes.Register();
		FieldInfo start = typeof(ShmTime).GetField("_startTime", BindingFlags.NonPublic | BindingFlags.Static);
		// Moving the static start time forward 60 s makes time since install grow by at least 60,
		// which the rating test asserts.
		start.SetValue(null, (int)start.GetValue(null) + 60);
		// The program start time is unset so the launch counts as a new program.
		typeof(PlayerStatisticsManager).GetField("_programStartTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);	// a new program
		Boot();
	}

	[Fact]
	public void J42_AfterEnoughPlayTimeTheNextLaunchAsksOnceForARatingAndYesOpensTheStorePage()
	{
		// Sixty seconds of saved play time: the first boot stays in the main menu, and the rating
		// popup shows on the next launch.
		PlayerStatisticsManager.totalGameTime.value = 60;
		Boot();
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Relaunch();
		Assert.True(PlayerStatisticsManager.timeSinceInstall >= 60);
		Assert.Equal(MenuManager.Menu.PopUp, MenuManager.Instance.currentMenu);
		Assert.Equal("Rate us", Text("PopupTitle"));
		Touch("PopupYes");
		Assert.Equal("market://details?id=ntd", Application.openedURL);
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		// A third launch stays in the main menu because the prompt is asked only once.
		Relaunch();
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EnoughPlayTimeMakesItRatingTimeAndFacebookButtonsLeave()
	{
		PlayerStatisticsManager.totalGameTime.value = 60;
		Boot();
		Assert.True(PlayerPrefsEnc.Instance.GetInt("AppRatingManager/rateEnableTime", -1) > 0);
		GameObject share = null, visit = null;
		Engine.Build(() => {
			Transform main = Find("MainMenu").transform;
			share = new GameObject("FacebookShareButton");
			share.transform.parent = main;
			share.AddComponent<UILabel>();
			share.AddComponent<NGUIButtonChecker>();
			share.AddComponent<NGUIFacebookFreeGemButton>();
			visit = new GameObject("FacebookVisitButton");
			visit.transform.parent = main;
			visit.AddComponent<NGUIButtonChecker>();
			visit.AddComponent<NGUIFacebookVisitButton>();
		});
		// Two frames let both buttons remove themselves; Assert.False holds because Unity reports
		// a destroyed object as false.
		Engine.Run(2);
		Assert.False(share);
		Assert.False(visit);
		bool? shared = null;
		// Sharing is unsupported, so the callback runs at once with false.
		ZalvovexFacebookManager.Instance.ShareGameAd(ok => shared = ok);
		Assert.False(shared);
		Assert.Empty(Engine.exceptions);
	}
}
