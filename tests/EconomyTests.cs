using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EconomyTests
{
	public EconomyTests()
	{
		EconomyScene.Reset();
	}

	static ResourceManager Resources { get { return ResourceManager.Instance; } }

	static void NoExceptions()
	{
		Assert.True(Engine.exceptions.Count == 0, string.Join("\n", Engine.exceptions));
	}

	[Fact]
	public void ShopBuysAnItemWithGoldAndItsEffectIsApplied()
	{
		EconomyScene.Managers();
		var cat = EconomyScene.Category("Stash");
		Item pack = EconomyScene.Item(cat, "gempack", 30);
		Engine.Build(() => pack.gameObject.AddComponent<AddResourceOnBuy>().resource = "gem");
		pack.GetComponent<AddResourceOnBuy>().amountToAdd = 5;
		EconomyScene.Store(cat);
		Engine.Run(2);
		Resources.AddResource("gold", 100, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);

		var button = EconomyScene.ButtonFor(pack);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);

		NoExceptions();
		Assert.Equal(70, Resources.GetResource("gold"));
		Assert.Equal(5, Resources.GetResource("gem"));
		Assert.Equal(1, pack.OwnedCount());
		Assert.Equal("x1", button.ownedLabel.text);
	}
}
