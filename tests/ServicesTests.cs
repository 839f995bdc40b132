using System;
using UnityEngine;
using Xunit;
using static TheStart;

[Collection("Engine")]
public class ServicesTests : IDisposable
{
	public ServicesTests()
	{
		TheStart.Register("ServicesTests");
	}

	public void Dispose()
	{
		TheStart.Stop();
	}

	static Item GemPack()
	{
		return GameObject.Find("10 gems").GetComponent<Item>();
	}

	static float Gems()
	{
		return ResourceManager.Instance.GetResource(ResourceManager.ResourceType.Gem);
	}

	static void EnterPromoCode(string code)
	{
		Touch("PromoButton");
		Assert.Equal(MenuManager.Menu.Promo, MenuManager.Instance.currentMenu);
		Find("PromoCodeInput").GetComponent<UILabel>().text = code;
		Touch("PromoOk");
		RunUntil(() => Text("PopupText") != "Please wait...");
		Engine.Run(3);
	}

	[Fact]
	public void PromoCodeFromThePromoMenuGrantsTheServersItem()
	{
		Scenes.server.promoCodes["FREEGEMS"] = "gems10";
		Boot();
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
		Touch("BuyButton");
		Assert.Equal("Error", Text("PopupTitle"));
		Assert.Equal("Purchase unavailable", Text("PopupText"));
		Assert.Equal(0, Gems());
		Assert.Equal(0, GemPack().OwnedCount());
		Assert.Empty(Engine.exceptions);
	}
}
