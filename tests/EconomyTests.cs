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
		Item pack = null;
		EconomyScene.Managers(() => {
			pack = EconomyScene.Item(EconomyScene.Category(0), "gempack", 30);
			var add = pack.gameObject.AddComponent<AddResourceOnBuy>();
			add.resource = "gem";
			add.amountToAdd = 5;
		});
		Engine.Run(2);
		Resources.AddResource("gold", 30, ResourceManager.AdditionSource.extra);	// just the price
		EconomyScene.Open(MenuManager.Menu.Store);

		var button = EconomyScene.ButtonFor(pack);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);

		NoExceptions();
		Assert.Equal(0, Resources.GetResource("gold"));
		Assert.Equal(5, Resources.GetResource("gem"));
		Assert.Equal(1, pack.OwnedCount());
		Assert.Equal("x1", button.ownedLabel.text);
	}

	[Fact]
	public void GatesUnlockByStarsOrByGemsAndDemoGatesStayLocked()
	{
		EconomyScene.Managers(() => MapManager.Instance.maps = new System.Collections.Generic.List<MapManager.MapInfo> {
			new MapManager.MapInfo("m1"), EconomyScene.Gate(3, 0), EconomyScene.Gate(6, 5), EconomyScene.Gate(1, 0, true), new MapManager.MapInfo("m2") });
		Engine.Run(2);
		RewardManager.ApplyStarCount("m1", 3);
		MapManager.lastUnlockedMap.value = 1;
		EconomyScene.Open(MenuManager.Menu.Episodes);
		var buttons = NGUIMapButtons.Instance.buttons;

		EconomyScene.Tap(buttons[1].gateButton);
		Assert.Equal(2, (int)MapManager.lastUnlockedMap);

		Resources.AddResource("gem", 12, ResourceManager.AdditionSource.extra);
		float gems = Resources.GetResource("gem");
		EconomyScene.Open(MenuManager.Menu.Episodes);
		EconomyScene.Tap(buttons[2].gateButton);
		Assert.Equal("Unlock Gate", NGUIPopupMenu.Instance.title.text);
		EconomyScene.Tap(NGUIPopupMenu.Instance.yesButton);
		Assert.Equal(3, (int)MapManager.lastUnlockedMap);
		Assert.Equal(gems - 5, Resources.GetResource("gem"));
		Assert.Equal(MenuManager.Menu.Episodes, MenuManager.Instance.currentMenu);

		EconomyScene.Open(MenuManager.Menu.Episodes);
		EconomyScene.Tap(buttons[3].gateButton);
		Assert.Equal("End of demo", NGUIPopupMenu.Instance.title.text);
		Assert.Equal(3, (int)MapManager.lastUnlockedMap);
		NoExceptions();
	}

	static Material hatMaterial = new Material(Shader.Find("Diffuse"));

	static Renderer OutfitScene(out Item hat, out Item boots)
	{
		Item h = null, b = null;
		Renderer body = null;
		EconomyScene.Managers(() => {
			var cat = EconomyScene.Category(1);
			h = EconomyScene.Item(cat, "hat", 10);
			h.slot = Item.ItemSlot.Outfit;
			h.outfitSlot = Outfits.Slot.Head;
			h.outfitMaterial = hatMaterial;
			b = EconomyScene.Item(cat, "boots", 10);
			b.slot = Item.ItemSlot.Outfit;
			b.outfitSlot = Outfits.Slot.Greaves;
			var outfits = new GameObject("Outfits").AddComponent<Outfits>();
			outfits.defaultOutfitMaterial = new Material(Shader.Find("Diffuse"));
			var player = new GameObject("Player");
			body = player.AddComponent<MeshRenderer>();
			player.AddComponent<OutfitRenderer>();
		});
		Engine.Run(2);
		hat = h;
		boots = b;
		return body;
	}

	[Fact]
	public void OutfitsAreEquippedPerSlotSavedAndShownOnThePlayer()
	{
		Item hat, boots;
		Renderer body = OutfitScene(out hat, out boots);
		Resources.AddResource("gold", 25, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);
		EconomyScene.Tap(NGUIItemSelectArea.Instance.categories[1].button);
		var button = EconomyScene.ButtonFor(hat);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);
		Assert.True(hat.assigned);
		Assert.Same(hatMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		Assert.Equal("Unequip", button.assignButton.GetLabel().text);

		EconomyScene.Tap(button.assignButton);
		Assert.False(hat.assigned);
		Assert.NotSame(hatMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		EconomyScene.Tap(button.assignButton);
		NoExceptions();

		EconomyScene.Restart();
		body = OutfitScene(out hat, out boots);
		Assert.Equal(15, Resources.GetResource("gold"));
		Assert.True(hat.assigned);
		Assert.False(boots.assigned);
		Assert.Same(hatMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		NoExceptions();
	}

	static void ResourceHud(out UILabel gold, out UILabel gems, out UISlider hp)
	{
		UILabel g = null, d = null;
		UISlider h = null;
		EconomyScene.Managers(() => {
			var hud = EconomyScene.Menu(MenuManager.Menu.HUD);
			var goldGo = new GameObject("GoldLabel");
			goldGo.transform.parent = hud.transform;
			g = goldGo.AddComponent<UILabel>();
			var label = goldGo.AddComponent<NGUIGoldLabel>();
			label.resource = "gold";
			label.prefix = "Gold: ";
			var gemGo = new GameObject("GemDisplay");
			gemGo.transform.parent = hud.transform;
			var display = gemGo.AddComponent<ResourceDisplay>();
			display.resource = "gem";
			display.label = d = gemGo.AddComponent<UILabel>();
			var hpGo = new GameObject("HPBar");
			hpGo.transform.parent = hud.transform;
			h = hpGo.AddComponent<UISlider>();
			hpGo.AddComponent<NGUIPlayerResourceProgressBar>().resource = "HP";
			var transform = hud.AddComponent<AutomaticResourceTransform>();
			transform.useType = "mana";
			transform.awardedType = "gold";
			transform.speed = 5;
		}, EconomyScene.Type("mana", 10));
		gold = g; gems = d; hp = h;
		EconomyScene.Open(MenuManager.Menu.HUD);
	}

	[Fact]
	public void ResourcesAreShownChangedAndSaved()
	{
		UILabel gold, gems;
		UISlider hp;
		ResourceHud(out gold, out gems, out hp);
		Engine.RunSeconds(1);
		Assert.InRange(Resources.GetResource("gold"), 4.5f, 5.5f);
		Assert.Equal("Gold: " + Mathf.FloorToInt(Resources.GetResource("gold")), gold.text);

		Resources.AddResource("gem", 3, ResourceManager.AdditionSource.pickup);
		Assert.True(Resources.UseResource("HP", 40));
		Engine.RunSeconds(1.5f);
		float goldNow = Resources.GetResource("gold");
		Assert.Equal(10, goldNow + Resources.GetResource("mana"), 3);
		Assert.True(Resources.GetResource("mana") < 0.1f);
		Assert.Equal("gem: 3", gems.text);
		Assert.Equal(0.6f, hp.sliderValue, 3);

		Engine.RunSeconds(5);
		NoExceptions();
		EconomyScene.Restart();
		ResourceHud(out gold, out gems, out hp);
		Engine.Run(2);
		Assert.InRange(Resources.GetResource("gold"), goldNow, goldNow + 1);
		Assert.Equal(3, Resources.GetResource("gem"));
		Assert.Equal(100, Resources.GetResource("HP"));
	}

	// Shop rules

	[Fact]
	public void BuyingWithoutEnoughGoldBuysNothingAndLeadsToTheGoldPacks()
	{
		Item sword = null, small = null, big = null;
		EconomyScene.Managers(() => {
			sword = EconomyScene.Item(EconomyScene.Category(0), "sword", 50);
			small = EconomyScene.Item(EconomyScene.Category(2), "smallgold", 1, Item.Currency.Gem);
			big = EconomyScene.Item(EconomyScene.Category(2), "biggold", 3, Item.Currency.Gem);
			big.shopOrder = 1;
			var add = small.gameObject.AddComponent<AddResourceOnBuy>();
			add.resource = "gold";
			add.amountToAdd = 20;
			add = big.gameObject.AddComponent<AddResourceOnBuy>();
			add.resource = "gold";
			add.amountToAdd = 100;
		});
		Resources.AddResource("gold", 30, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);

		var button = EconomyScene.ButtonFor(sword);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);
		Assert.Equal("Low on #gold", NGUIPopupMenu.Instance.title.text);
		Assert.Equal(0, sword.OwnedCount());
		Assert.Equal(30, Resources.GetResource("gold"));

		EconomyScene.Tap(NGUIPopupMenu.Instance.okButton);
		Engine.Run(2);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		Assert.Same(big, NGUIItemSelectArea.Instance.activeItem);
		NoExceptions();
	}

	[Fact]
	public void UpgradesDoubleInCostStopAtTheLastLevelAndUnlockOtherItems()
	{
		Item bomb = null, nuke = null;
		EconomyScene.Managers(() => {
			bomb = EconomyScene.Item(EconomyScene.Category(0), "bomb", 10, Item.Currency.Gold, "small", "medium", "large");
			nuke = EconomyScene.Item(EconomyScene.Category(0), "nuke", 5);
			nuke.upgradesToUnlock = 2;
		});
		Resources.AddResource("gold", 100, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);
		Assert.False(nuke.CanBuy());

		var button = EconomyScene.ButtonFor(bomb);
		EconomyScene.Tap(button);
		Assert.Equal("Upgrade: 10#gold", button.upgradeButton.GetLabel().text);
		EconomyScene.Tap(button.upgradeButton);
		Assert.Equal("Upgrade: 20#gold", button.upgradeButton.GetLabel().text);
		EconomyScene.Tap(button.upgradeButton);
		Assert.Equal(70, Resources.GetResource("gold"));
		Assert.Equal(2, bomb.GetUseLevel());
		Assert.Equal("large", bomb.GetBroadcastObject().name);
		Assert.False(bomb.CanBeUpgraded());
		Assert.False(button.upgradeButton.gameObject.activeSelf);
		Assert.True(nuke.CanBuy());

		bomb.Upgrade();
		Assert.Equal(70, Resources.GetResource("gold"));
		NoExceptions();

		EconomyScene.Restart();
		EconomyScene.Managers(() => bomb = EconomyScene.Item(EconomyScene.Category(0), "bomb", 10, Item.Currency.Gold, "small", "medium", "large"));
		Assert.Equal(2, bomb.GetUseLevel());
	}

	[Fact]
	public void BuyEffectsDoubleGoldPickupsAndResetGems()
	{
		Item doubler = null, reset = null;
		EconomyScene.Managers(() => {
			doubler = EconomyScene.Item(EconomyScene.Category(2), "doubler", 5, Item.Currency.Gem);
			reset = EconomyScene.Item(EconomyScene.Category(2), "gemreset", 1, Item.Currency.Gem);
			doubler.gameObject.AddComponent<GoldDoublerOnBuy>();
			reset.gameObject.AddComponent<GemResetOnBuy>();
		});
		Engine.Run(2);
		Resources.AddResource("gem", 10, ResourceManager.AdditionSource.extra);
		Gem.MarkGemCollected("m1");

		doubler.Buy();
		Resources.OnPickUpCollectable(Resources.GetResourceType("gold").identifier, 7);
		Resources.AddResource("gold", 1, ResourceManager.AdditionSource.purchase);
		Assert.Equal(15, Resources.GetResource("gold"));
		Assert.True(Gem.IsGemCollected("m1"));

		reset.Buy();
		Assert.False(Gem.IsGemCollected("m1"));
		Assert.Equal(4, Resources.GetResource("gem"));
		NoExceptions();
	}

	// Resource rules

	class Recorder : ResourceManager.Listener
	{
		public System.Collections.Generic.List<float> seen = new System.Collections.Generic.List<float>();
		public void OnPlayerResourceChange(int name, float delta, float newAmount) { seen.Add(newAmount); }
	}

	[Fact]
	public void ResourcesStayWithinTheirBoundsAndTellTheirListeners()
	{
		EconomyScene.Managers(null, EconomyScene.Type("arrows", 5, 10));
		Engine.Run(2);
		int arrows = Resources.GetResourceType("arrows").identifier;
		var listener = new Recorder();
		Resources.RegisterListener(listener, arrows);

		Resources.AddResource(arrows, 20, ResourceManager.AdditionSource.pickup);
		Assert.Equal(10, Resources.GetResource(arrows));
		Assert.True(Resources.GetResourceType(arrows).IsMaxed());
		Assert.False(Resources.UseResource(arrows, 11));
		Assert.False(Resources.UseResource(arrows, 0));
		Assert.True(Resources.UseResource(arrows, 4));
		Assert.True(Resources.UseResource(arrows, 6));	// all that is left
		Resources.SetResource(arrows, -3);
		Assert.Equal(0, Resources.GetResource(arrows));

		Resources.UnRegisterListener(listener, arrows);
		Resources.AddResource(arrows, 1, ResourceManager.AdditionSource.pickup);
		Assert.Equal(new float[] { 10, 6, 0, 0 }, listener.seen);

		Resources.AddResource(0, 5, ResourceManager.AdditionSource.extra);
		Assert.Equal(0, Resources.GetResource(0));
		NoExceptions();
	}

	// Map jobs

	static Gem GemScene()
	{
		EconomyScene.Managers();
		EconomyScene.World("m1", new Vector2(5, 5));
		Gem gem = null;
		Engine.Build(() => {
			var go = new GameObject("Gem");
			go.transform.position = TileBase.LocalToWorld(new Vector2(12, 5));
			gem = go.AddComponent<Gem>();
			gem.gemZone = Engine.Prefab(() => new GameObject("GemZone").AddComponent<GemZone>().gameObject);
			gem.replacement = Engine.Prefab(() => new GameObject("EmptyGemPlace"));
		});
		return gem;
	}

	static bool Shown(string text)
	{
		return Object.FindObjectsOfType<UILabel>().Any(l => l.text == text);
	}

	[Fact]
	public void HiddenGemAreaIsFoundAndTheGemStaysCollected()
	{
		Gem gem = GemScene();
		Engine.RunSeconds(1);
		Assert.False(Shown("Found #gem Area"));
		PlayerMover.GetPlayerHitable().transform.position = TileBase.LocalToWorld(new Vector2(10, 5));
		for (int i = 0; i < 100 && !Shown("Found #gem Area"); i++) Engine.Step();
		Assert.True(Shown("Found #gem Area"));
		Assert.True(RewardManager.Instance.StarForGemZone());

		BroadcastedFunctions.OnDeath(gem.gameObject);
		Assert.True(Gem.IsGemCollected("m1"));
		NoExceptions();

		EconomyScene.Restart();
		gem = GemScene();
		Engine.Run(2);
		Assert.True(gem == null);
		Assert.NotNull(GameObject.Find("EmptyGemPlace(Clone)"));
		NoExceptions();
	}

	// The HUD's item slot, the assign buttons of the first shop category's items and the buff icon.
	static NGUIItemCaller ItemSlotHud(out UISprite buffIcon)
	{
		NGUIItemCaller slot = null;
		UISprite icon = null;
		Engine.Build(() => {
			var hud = EconomyScene.Menu(MenuManager.Menu.HUD);
			var slotGo = new GameObject("ItemSlot");
			slotGo.transform.parent = hud.transform;
			slotGo.AddComponent<BoxCollider>();
			slot = slotGo.AddComponent<NGUIItemCaller>();
			slot.assignable = true;
			slot.oneTimeTutorialLevel = 0;
			var spriteGo = new GameObject("Sprite");
			spriteGo.transform.parent = slotGo.transform;
			spriteGo.AddComponent<UISprite>();
			slot.sprite = spriteGo.AddComponent<NGUIChangeableSprite>();
			var countGo = new GameObject("Count");
			countGo.transform.parent = slotGo.transform;
			slot.countLabel = countGo.AddComponent<UILabel>();
			var assign = hud.AddComponent<NGUIAssignableItemButtons>();
			assign.itemsHolder = EconomyScene.Category(0);
			assign.itemButtons = Enumerable.Repeat(hud.transform, assign.items.Length).ToList();
			assign.itemButtonPrefab = Engine.Prefab(() => {
				var b = new GameObject("AssignButton");
				b.AddComponent<UISprite>();
				var ab = b.AddComponent<NGUIAssignableItemButton>();
				ab.sprite = b.AddComponent<NGUIChangeableSprite>();
				ab.countLabel = b.AddComponent<UILabel>();
				b.AddComponent<NGUIButtonChecker>();
				return b;
			});
			var buffs = hud.AddComponent<NGUIBuffIconManager>();
			icon = new GameObject("BuffIcon").AddComponent<UISprite>();
			icon.transform.parent = hud.transform;
			buffs.icons = new System.Collections.Generic.List<UISprite> { icon };
		});
		buffIcon = icon;
		return slot;
	}

	[Fact]
	public void BoughtItemGoesToAHudSlotAndATapUsesItForATimedBuff()
	{
		Item potion = null;
		EconomyScene.Managers(() => {
			potion = EconomyScene.Item(EconomyScene.Category(0), "potion", 10);
			potion.slot = Item.ItemSlot.Button;
			var buff = potion.gameObject.AddComponent<ActiveAddResource>();
			buff.resource = "strength";
			buff.amount = 5;
			buff.timeout = 2;
			buff.addBuffIcon = true;
		}, EconomyScene.Type("strength"));
		EconomyScene.World("m1", new Vector2(5, 5));
		UISprite icon;
		NGUIItemCaller slot = ItemSlotHud(out icon);
		Engine.Run(2);
		Resources.AddResource("gold", 25, ResourceManager.AdditionSource.extra);

		potion.Buy();
		Engine.Run(2);
		Assert.Same(potion, slot.item);
		Assert.Equal("1", slot.countLabel.text);

		EconomyScene.Tap(slot);
		Assert.Equal(5, Resources.GetResource("strength"));
		Assert.Equal(0, potion.OwnedCount());
		Assert.True(icon.enabled);
		Assert.Equal("potion", icon.spriteName);
		Engine.RunSeconds(2.5f);
		Assert.Equal(0, Resources.GetResource("strength"));
		Assert.False(icon.enabled);
		Assert.Null(slot.item);
		NoExceptions();
	}

	static GameObject Coin(string name, string type, GameObject switchTo = null)
	{
		return Engine.Prefab(() => {
			var go = new GameObject(name);
			var c = go.AddComponent<Collectable>();
			c.type = type;
			c.randomMin = c.randomMax = 1;
			if (switchTo) go.AddComponent<CollectableReplace>().switchTo = switchTo;
			return go;
		});
	}

	static DropCollectable Crate(GameObject drop)
	{
		DropCollectable crate = null;
		Engine.Build(() => {
			var go = new GameObject("Crate");
			go.transform.position = TileBase.LocalToWorld(new Vector2(5.5f, 5));
			crate = go.AddComponent<DropCollectable>();
			crate.randomDropRadius = 0;
			crate.drops = new System.Collections.Generic.List<DropCollectable.DropableData> { new DropCollectable.DropableData { collectable = drop, chance = 1.01f } };
		});
		return crate;
	}

	[Fact]
	public void DropsAreCollectedByTheLooterAuraAndFarmedOnesAreReplaced()
	{
		EconomyScene.Managers(null, EconomyScene.Type("keys"), EconomyScene.Type("stones"), EconomyScene.Type("LootRadius"));
		Hitable player = EconomyScene.World("m1", new Vector2(5, 5));
		Engine.Build(() => player.gameObject.AddComponent<LooterAura>().radiusResource = "LootRadius");
		MapManager.lastUnlockedMap.value = 1;
		GameObject key = Coin("Key", "keys", Coin("Stone", "stones"));
		Engine.Run(2);

		BroadcastedFunctions.OnDeath(Crate(key).gameObject);
		Engine.RunSeconds(4);
		Assert.Equal(1, Resources.GetResource("keys"));

		BroadcastedFunctions.OnDeath(Crate(key).gameObject);
		Engine.RunSeconds(4);
		Assert.Equal(1, Resources.GetResource("keys"));
		Assert.Equal(1, Resources.GetResource("stones"));
		NoExceptions();
	}

	[Fact]
	public void AChestOpensNearThePlayerAndThrowsItsGoldAndKeysAlongItsTrajectory()
	{
		EconomyScene.Managers(null, EconomyScene.Type("keys"), EconomyScene.Type("stones"), EconomyScene.Type("LootRadius", 5));
		Hitable player = EconomyScene.World("m1", new Vector2(5, 5));
		Engine.Build(() => player.gameObject.AddComponent<LooterAura>().radiusResource = "LootRadius");
		MapManager.lastUnlockedMap.value = 1;
		Chest chest = null;
		Animator lid = null;
		Engine.Build(() => {
			var go = new GameObject("Chest");
			go.transform.position = TileBase.LocalToWorld(new Vector2(9, 5));
			chest = go.AddComponent<Chest>();
			chest.gold = Coin("Gold", "gold");
			chest.goldMinDrops = chest.goldMaxDrops = 3;
			chest.key = Coin("Key", "keys", Coin("Stone", "stones"));
			chest.keyDrops = 1;
			chest.delayBetweenDrops = 0.1f;
			go.AddComponent<LinearTrajectory>();
			var open = go.AddComponent<OpenWhenPlayerClose>();
			open.openAnimator = lid = EconomyScene.Child(go, "Lid").AddComponent<Animator>();
			open.useLineOfSight = false;
		});
		Engine.RunSeconds(1);
		Assert.False(lid.GetBool("open"));
		player.transform.position = TileBase.LocalToWorld(new Vector2(8, 5));
		Engine.RunSeconds(1);
		Assert.True(lid.GetBool("open"));
		Engine.RunSeconds(10);
		Assert.Equal(3, Resources.GetResource("gold"));
		Assert.Equal(1, Resources.GetResource("keys"));
		NoExceptions();
	}

	static Item SlotItem(string name, params string[] levels)
	{
		var item = EconomyScene.Item(EconomyScene.Category(0), name, 10, Item.Currency.Gold, levels);
		item.slot = Item.ItemSlot.Button;
		return item;
	}

	[Fact]
	public void HoldingASlotOffersTheOwnedItemsAndAPassiveItemAddsItsResourceWhileAssigned()
	{
		Item potion = null, ring = null;
		EconomyScene.Managers(() => {
			potion = SlotItem("potion");
			ring = SlotItem("ring");
			var passive = ring.gameObject.AddComponent<PassiveAddResource>();
			passive.resource = "armor";
			passive.amount = 10;
			passive.increaseMax = true;
		}, EconomyScene.Type("armor", 5, 20));
		EconomyScene.World("m1", new Vector2(5, 5));
		UISprite icon;
		NGUIItemCaller slot = ItemSlotHud(out icon);
		Engine.Run(2);
		potion.Add(1);
		ring.Add(1);
		NGUIItemCaller.TryAssign(potion);
		Engine.Run(2);
		Assert.Same(potion, slot.item);

		Input.SetMouse(Vector3.zero, 0, true);
		slot.SendMessage("OnPress", true);
		Engine.RunSeconds(0.5f);
		slot.SendMessage("OnPress", false);
		Input.SetMouse(Vector3.zero, 0, false);
		Engine.Run(2);
		var buttons = Object.FindObjectsOfType<NGUIAssignableItemButton>();
		Assert.Equal(2, buttons.Length);
		var ringButton = buttons.Single(b => b.sprite.spriteName == "ring");
		Assert.Equal("1", ringButton.countLabel.text);
		EconomyScene.Tap(ringButton);
		Assert.Same(ring, slot.item);
		Assert.Equal(15, Resources.GetResource("armor"));
		Assert.Equal(30, Resources.GetResourceType("armor").max);
		Engine.Run(2);
		Assert.Empty(Object.FindObjectsOfType<NGUIAssignableItemButton>());

		slot.Assign(potion);
		Assert.Equal(5, Resources.GetResource("armor"));
		Assert.Equal(20, Resources.GetResourceType("armor").max);
		NoExceptions();
	}

	[Fact]
	public void TheBombItemArmsThePlayersBombTargeterWithItsTutorialAndATimedBuffShowsItsAura()
	{
		Item bomb = null, potion = null;
		EconomyScene.Managers(() => {
			bomb = SlotItem("bomb");
			var call = bomb.gameObject.AddComponent<CallPlayerFunction>();
			call.functionName = "Bomb";
			call.arg = 2;
			bomb.gameObject.AddComponent<DisplayTutorialOnUse>().tutorialLevel = 7;
			potion = SlotItem("potion");
			var buff = potion.gameObject.AddComponent<ActiveAddResource>();
			buff.resource = "strength";
			buff.timeout = 2;
			buff.auraName = "rage";
		}, EconomyScene.Type("strength"), EconomyScene.Type("tutorial"));
		Hitable player = EconomyScene.World("m1", new Vector2(5, 5));
		UISprite icon;
		NGUIItemCaller slot = ItemSlotHud(out icon);
		PlayerBombTargeter targeter = null;
		GameObject bombText = null;
		NGUIAuraManager auras = null;
		Engine.Build(() => {
			targeter = player.gameObject.AddComponent<PlayerBombTargeter>();
			var hud = EconomyScene.Menu(MenuManager.Menu.HUD);
			bombText = EconomyScene.Child(EconomyScene.Child(hud, "BombTutorial"), "Text");
			bombText.transform.parent.gameObject.AddComponent<NGUIBombTutorialText>();
			auras = EconomyScene.Child(hud, "Auras").AddComponent<NGUIAuraManager>();
			auras.auraTemplate = Engine.Prefab(() => {
				var a = new GameObject("Aura");
				a.AddComponent<UISprite>().atlas = EconomyScene.atlas;
				a.AddComponent<NGUIChangeableSprite>();
				a.AddComponent<TweenAlpha>().duration = 0.5f;
				return a;
			});
		});
		EconomyScene.atlas.spriteList.Add(new UIAtlas.Sprite { name = "rage", outer = new Rect(0, 0, 32, 32), inner = new Rect(0, 0, 32, 32) });
		ShmInput.Instance.SetInput(ShmInput.InputMode.Touch);
		EconomyScene.Open(MenuManager.Menu.HUD);
		bomb.Add(1);
		potion.Add(1);
		slot.Assign(bomb);
		Engine.Run(2);
		Assert.False(bombText.activeSelf);

		EconomyScene.Tap(slot);
		Assert.True(PlayerBombTargeter.canBomb);
		Assert.Equal(7, Resources.GetResource("tutorial"));
		Assert.True(bombText.activeSelf);
		Assert.False(potion.CanBeUsed());
		targeter.ShotFired();
		Engine.Run(2);
		Assert.False(bombText.activeSelf);

		slot.Assign(potion);
		EconomyScene.Tap(slot);
		var aura = auras.GetComponentInChildren<NGUIChangeableSprite>();
		Assert.Equal("rage", aura.spriteName);
		Assert.True(aura.gameObject.activeSelf);
		Engine.RunSeconds(3);
		Assert.False(aura.gameObject.activeInHierarchy && aura.transform.parent == auras.transform);
		NoExceptions();
	}

	// Shop in the map: the merchant, the inventory item, single-item buy buttons

	[Fact]
	public void AMerchantOpensTheStoreOnceWhenThePlayerComesNearAndOnlyNearHimSlotItemsSell()
	{
		Item potion = null;
		EconomyScene.Managers(() => potion = SlotItem("potion"));
		Hitable player = EconomyScene.World("m1", new Vector2(2, 5));
		Engine.Build(() => {
			var go = new GameObject("Merchant");
			go.transform.position = TileBase.LocalToWorld(new Vector2(10, 5));
			go.AddComponent<Merchant>();
			NTDSettings.Instance.playerSettings.storeAlwaysAvailable = false;
		});
		Resources.AddResource("gold", 50, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.HUD);
		Engine.RunSeconds(2);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);

		EconomyScene.Open(MenuManager.Menu.Store);
		var button = EconomyScene.ButtonFor(potion);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);
		Assert.Equal(0, potion.OwnedCount());
		EconomyScene.Open(MenuManager.Menu.HUD);

		player.transform.position = TileBase.LocalToWorld(new Vector2(8, 5));
		Engine.RunSeconds(2);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);
		Assert.Equal(1, potion.OwnedCount());
		Assert.Equal(40, Resources.GetResource("gold"));

		MenuManager.Instance.Back();
		Engine.RunSeconds(1);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		player.transform.position = TileBase.LocalToWorld(new Vector2(2, 5));
		Engine.RunSeconds(2);
		Assert.False(Merchant.CanBuyItems());
		player.transform.position = TileBase.LocalToWorld(new Vector2(8, 5));
		Engine.RunSeconds(2);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Assert.True(Merchant.CanBuyItems());
		NoExceptions();
	}

	[Fact]
	public void TheInventoryItemOpensTheStoreFromTheHudAndClosesItAgain()
	{
		Item bag = null;
		EconomyScene.Managers(() => {
			bag = SlotItem("bag");
			bag.permanentItem = true;
			bag.usesResource = false;
			bag.gameObject.AddComponent<ActiveOpenInventory>();
		});
		EconomyScene.World("m1", new Vector2(5, 5));
		UISprite icon;
		NGUIItemCaller slot = ItemSlotHud(out icon);
		EconomyScene.Open(MenuManager.Menu.HUD);
		slot.Assign(bag);
		Engine.Run(2);

		EconomyScene.Tap(slot);
		Engine.RunSeconds(1);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		bag.Use();
		Engine.RunSeconds(1);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		NoExceptions();
	}

	static NGUISingleItemBuyButton SingleBuyButton(Item item)
	{
		NGUISingleItemBuyButton single = null;
		Engine.Build(() => {
			var go = EconomyScene.Child(EconomyScene.Menu(MenuManager.Menu.HUD), "Buy " + item.itemName);
			go.AddComponent<BoxCollider>();
			go.AddComponent<UIButton>();
			single = go.AddComponent<NGUISingleItemBuyButton>();
			single.button = go.AddComponent<NGUIButtonChecker>();
			single.label = EconomyScene.Child(go, "Label").AddComponent<UILabel>();
			single.item = item;
		});
		return single;
	}

	[Fact]
	public void ASingleItemButtonBuysItsItemUntilMaxedAndTheNoAdsItemStopsTheAds()
	{
		Item noAds = null, fullGame = null;
		EconomyScene.Managers(() => {
			noAds = EconomyScene.Item(EconomyScene.Category(0), "noads", 20);
			noAds.maxCount = 1;
			noAds.inShopDescription = "No more ads";
			noAds.gameObject.AddComponent<DisableAdsOnBuy>();
			fullGame = EconomyScene.Item(EconomyScene.Category(0), "fullgame", 50);
			fullGame.gameObject.AddComponent<UnlockFullGameOnBuy>();
		});
		var buy = SingleBuyButton(noAds);
		var buyFull = SingleBuyButton(fullGame);
		EconomyScene.Open(MenuManager.Menu.HUD);
		GlobalBannerManager.Instance.ActivateBanner();
		Resources.AddResource("gold", 50, ResourceManager.AdditionSource.extra);
		Assert.Equal("No more ads", buy.label.text);
		Assert.True(buyFull == null);

		EconomyScene.Tap(buy);
		Assert.Equal(1, noAds.OwnedCount());
		Assert.Equal(30, Resources.GetResource("gold"));
		Assert.True((bool)AdManager.removedAdsPermanently);
		Assert.False(GlobalBannerManager.Instance.bannerActive);
		EconomyScene.Tap(buy);
		Assert.Equal(30, Resources.GetResource("gold"));

		EconomyScene.Open(MenuManager.Menu.Store);
		Assert.NotNull(EconomyScene.ButtonFor(noAds));
		Assert.Null(EconomyScene.ButtonFor(fullGame));
		NoExceptions();
	}

	// Loot: the random chest, a placed collectable swapped at start, the pickup toast

	static GameObject ToastCoin(string name, string type, GameObject switchTo = null)
	{
		GameObject coin = Coin(name, type, switchTo);
		Engine.Prefab(() => {
			var sprite = EconomyScene.Child(coin, "Icon").AddComponent<NGUIInGameSprite>();
			sprite.spriteName = name;
			coin.GetComponent<Collectable>().notifySprite = sprite;
			return coin;
		});
		EconomyScene.atlas.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0, 0, 32, 16), inner = new Rect(0, 0, 32, 16) });
		return coin;
	}

	static NGUIItemPickupDrawer Toast()
	{
		NGUIItemPickupDrawer toast = null;
		Engine.Build(() => {
			var go = EconomyScene.Child(EconomyScene.Menu(MenuManager.Menu.HUD), "PickupToast");
			go.transform.localScale = new Vector3(40, 40, 1);
			go.AddComponent<UISprite>().atlas = EconomyScene.atlas;
			var tween = go.AddComponent<TweenAlpha>();
			tween.duration = 1;
			tween.eventReceiver = go;
			tween.callWhenFinished = "TweenFinished";
			toast = go.AddComponent<NGUIItemPickupDrawer>();
			toast.label = EconomyScene.Child(go, "Amount").AddComponent<UILabel>();
		});
		return toast;
	}

	[Fact]
	public void ARandomChestThrowsARolledPacketToItsMarkersAndThePickupsShowAToast()
	{
		EconomyScene.Managers(null, EconomyScene.Type("keys"), EconomyScene.Type("stones"), EconomyScene.Type("LootRadius"));
		Hitable player = EconomyScene.World("m1", new Vector2(2, 5));
		Engine.Build(() => player.gameObject.AddComponent<LooterAura>().radiusResource = "LootRadius");
		NGUIItemPickupDrawer toast = Toast();
		GameObject key = ToastCoin("key", "keys"), stone = ToastCoin("stone", "stones");
		RandomChest chest = null;
		Engine.Build(() => {
			var go = new GameObject("RandomChest");
			go.transform.position = TileBase.LocalToWorld(new Vector2(9, 5));
			go.AddComponent<TargetMarker>().targets = new System.Collections.Generic.List<Vector2> { new Vector2(0, 2), new Vector2(0, 2.2f) };
			go.AddComponent<LinearTrajectory>();
			chest = go.AddComponent<RandomChest>();
			chest.packets = new System.Collections.Generic.List<RandomChest.Packet> {
				new RandomChest.Packet { obj = stone, count = 5, chance = 0 },
				new RandomChest.Packet { obj = key, count = 2, chance = 1 } };
		});
		Engine.Build(() => Object.Instantiate(stone, TileBase.LocalToWorld(new Vector2(9, 7.3f)), Quaternion.identity));
		EconomyScene.Open(MenuManager.Menu.HUD);
		var sprite = toast.GetComponent<UISprite>();
		Assert.False(sprite.enabled);

		BroadcastedFunctions.OnDeath(chest.gameObject);
		Engine.RunSeconds(2);
		var thrown = Object.FindObjectsOfType<Collectable>();
		Assert.Equal(3, thrown.Length);
		Assert.All(thrown.Where(c => c.type == "keys"), c => Assert.InRange(Vector2.Distance(TileBase.WorldToLocal(c.transform.position), new Vector2(9, 7.1f)), 0, 0.15f));

		player.transform.position = TileBase.LocalToWorld(new Vector2(9, 6.5f));
		for (int i = 0; i < 200 && Resources.GetResource("keys") < 2; i++) Engine.Step();
		Assert.Equal(2, Resources.GetResource("keys"));
		Assert.True(sprite.enabled);
		Assert.Equal("key", sprite.spriteName);
		Assert.Equal("x 2", toast.label.text);
		Assert.True(toast.label.enabled);
		for (int i = 0; i < 200 && sprite.enabled && sprite.spriteName == "key"; i++) Engine.Step();
		Assert.Equal(1, Resources.GetResource("stones"));
		Assert.True(sprite.enabled);
		Assert.Equal("stone", sprite.spriteName);
		Assert.False(toast.label.enabled);
		Engine.RunSeconds(1.2f);
		Assert.False(sprite.enabled);
		NoExceptions();
	}

	[Fact]
	public void APlacedCollectableIsSwappedAtStartOnlyWhenFarmedAndNotOnTheNewestMapsFirstPlays()
	{
		EconomyScene.Managers(null, EconomyScene.Type("keys"), EconomyScene.Type("stones"));
		Hitable player = EconomyScene.World("m1", new Vector2(5, 5));
		Engine.Build(() => player.gameObject.AddComponent<LooterAura>().radiusResource = "LooterRadius");
		GameObject key = Coin("Key", "keys", Coin("Stone", "stones"));
		System.Func<string> placeAndCollect = () => {
			Engine.Build(() => Object.Instantiate(key, TileBase.LocalToWorld(new Vector2(8, 5)), Quaternion.identity));
			Engine.Run(2);
			string placed = Object.FindObjectsOfType<Collectable>().Single().type;
			player.transform.position = TileBase.LocalToWorld(new Vector2(8, 5));
			Engine.RunSeconds(2);
			player.transform.position = TileBase.LocalToWorld(new Vector2(5, 5));
			Engine.Run(2);
			return placed;
		};
		MapManager.lastUnlockedMap.value = 1;
		Engine.Run(2);
		Assert.Equal("keys", placeAndCollect());
		MapManager.lastUnlockedMap.value = MapManager.Instance.currentMap;
		Assert.Equal("keys", placeAndCollect());
		MapManager.lastUnlockedMap.value = 1;
		Assert.Equal("stones", placeAndCollect());
		Assert.Equal(2, Resources.GetResource("keys"));
		Assert.Equal(1, Resources.GetResource("stones"));
		NoExceptions();
	}

	[Fact]
	public void TheWhistleWorksOnlyWhileTheControlledOrcsAreNoMoreThanItsLevel()
	{
		OrcWhistleItem whistle = null;
		EconomyScene.Managers(() => {
			var go = EconomyScene.Child(EconomyScene.Category(0), "whistle");
			go.AddComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = "whistle";
			var sprite = go.AddComponent<UISprite>();
			sprite.atlas = EconomyScene.atlas;
			sprite.spriteName = "whistle";
			EconomyScene.atlas.spriteList.Add(new UIAtlas.Sprite { name = "whistle", outer = new Rect(0, 0, 32, 32), inner = new Rect(0, 0, 32, 32) });
			whistle = go.AddComponent<OrcWhistleItem>();
			whistle.itemName = "whistle";
			whistle.slot = Item.ItemSlot.Button;
			whistle.itemLevels = new System.Collections.Generic.List<Item.ItemLevel>();
			foreach (string level in new[] { "one", "two", "three" })
			{
				var call = EconomyScene.Child(go, level).AddComponent<CallPlayerFunction>();
				call.functionName = "Orcontrol";
				call.arg = 2;
				whistle.itemLevels.Add(new Item.ItemLevel { levelObject = call.gameObject });
			}
		});
		Hitable player = EconomyScene.World("m1", new Vector2(5, 5));
		GameObject orc = Engine.Prefab(() => {
			var go = new GameObject("Orc");
			go.AddComponent<Hitable>();
			go.AddComponent<SimpleHPHolder>().hp = 10;
			go.AddComponent<TargetFollower>();
			go.AddComponent<CombinedTargeter>().targetingMode = CombinedTargeter.TargetingMode.HitableOnly;
			go.AddComponent<Orcontrolable>();
			return go;
		});
		Engine.Build(() => player.gameObject.AddComponent<Orcontroler>().orc = orc);
		UISprite icon;
		NGUIItemCaller slot = ItemSlotHud(out icon);
		EconomyScene.Open(MenuManager.Menu.HUD);
		whistle.Add(3);
		slot.Assign(whistle);
		Engine.Run(2);

		EconomyScene.Tap(slot);
		Assert.Equal(2, Orcontroler.Instance.controledOrcs.Count);
		EconomyScene.Tap(slot);
		Assert.Equal(2, Orcontroler.Instance.controledOrcs.Count);
		Assert.Equal(2, whistle.OwnedCount());

		whistle.Upgrade(true);
		Assert.False(whistle.CanBeUsed());
		whistle.Upgrade(true);
		EconomyScene.Tap(slot);
		Assert.Equal(4, Orcontroler.Instance.controledOrcs.Count);
		Assert.Equal(1, whistle.OwnedCount());
		Assert.False(whistle.CanBeUsed());
		NoExceptions();
	}
}
