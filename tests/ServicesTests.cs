using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("PlayerPrefs")]
public class ServicesTests : IDisposable
{
	GameServer server = new GameServer();
	ZalvovexAnalytics analytics;

	public ServicesTests()
	{
		Engine.Reset();
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "ServicesTests-" + Path.GetRandomFileName() + ".json");
		server.promoCodes["FREEGEMS"] = "gems10";
		server.gameVars["AdManager/displayBanners"] = "false";
		string url = server.Start(0);
		Engine.Build(() => {
			var menu = new GameObject("menu").AddComponent<MenuManager>();
			menu.enabled = false;
			menu.currentMenu = MenuManager.Menu.Promo;
			analytics = new GameObject("analytics").AddComponent<ZalvovexAnalytics>();
			analytics.baseURL = url;
		});
	}

	public void Dispose()
	{
		server.Stop();
		Engine.Reset();
	}

	static void RunUntil(Func<bool> done)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!done() && sw.Elapsed.TotalSeconds < 10) {
			Engine.Step();
			Thread.Sleep(1);
		}
	}

	ZalvovexAnalytics.PromoResult Submit(string code)
	{
		RunUntil(() => analytics.hasPromo);
		ZalvovexAnalytics.PromoResult? got = null;
		analytics.SubmitPromoCode(code, r => got = r);
		RunUntil(() => got.HasValue);
		Assert.True(got.HasValue, string.Join("\n", Engine.exceptions));
		return got.Value;
	}

	[Fact]
	public void PromoCodeHeldByTheServerAnswersItsItem()
	{
		var result = Submit("FREEGEMS");
		Assert.Equal(ZalvovexAnalytics.PromoResultCode.Success, result.code);
		Assert.Equal("gems10", result.promoItemID);
	}

	[Fact]
	public void PromoCodeNotHeldIsRefused()
	{
		var result = Submit("NOSUCHCODE");
		Assert.Equal(ZalvovexAnalytics.PromoResultCode.InvalidCode, result.code);
		Assert.Null(result.promoItemID);
	}

	[Fact]
	public void GameVarsComeFromTheServer()
	{
		Dictionary<string, string> got = null;
		analytics.StartCoroutine(analytics.DownloadGameVars(d => got = d));
		RunUntil(() => got != null);
		Assert.Equal("false", got["AdManager/displayBanners"]);
		Assert.Single(got);
	}

	[Fact]
	public void UnpaidBuyFailsAndGivesNothing()
	{
		Item item = null;
		GlobalIAPManager iap = null;
		Engine.Build(() => {
			var go = new GameObject("item");
			go.AddComponent<ZalvovexGuid>();
			item = go.AddComponent<Item>();
			item.currency = Item.Currency.USD;
			iap = new GameObject("iap").AddComponent<GlobalIAPManager>();
		});
		GlobalIAPInterface.BuyStatus? status = null;
		GlobalIAPManager.Instance.Buy(s => status = s, item);
		Assert.Equal(GlobalIAPInterface.BuyStatus.Failure, status);
		Assert.Equal(0, item.OwnedCount());
		Assert.Empty(iap.bought);
	}
}
