/*
 * Checks the store, items, upgrades, gates, outfits, resources and map loot against scenes built
 * by EconomyScene: Managers for the menus GUI alone, and Map for the first map with its player.
 * Restart reloads everything with the same saved-prefs file. The constructor resets the engine and
 * points saved prefs at a new temp file before each test, so nothing saved by one test carries
 * over to the next. Tests of persistence call Restart, rebuild a scene and read the values back.
 * Most tests end with NoExceptions, whose failure message lists every exception the engine logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The Engine collection keeps these tests out of parallel runs with others that share the static
/// engine.
/// </summary>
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

	static Item Find(string name) { return EconomyScene.Find(name); }

	/// <summary>
	/// The slot is looked up on each use, so after a Restart it is the new scene's slot.
	/// </summary>
	static NGUIItemCaller Slot { get { return EconomyScene.HUD<NGUIItemCaller>("ItemSlot"); } }

	/// <summary>
	/// Tapping an item's store button makes it the active item, which shows that button's buy,
	/// upgrade and assign buttons.
	/// </summary>
	static NGUIItemSelectButton Select(Item item)
	{
		var button = EconomyScene.ButtonFor(item);
		EconomyScene.Tap(button);
		return button;
	}

	[Fact]
	public void J29_AnItemIsBoughtWithGoldUpgradedEquippedToTheSlotAndUsedForATimedBuff()
	{
		EconomyScene.Map();
		// 30 gold pays for the potion and its upgrade; the 10 left afterwards means each cost 10.
		Resources.AddResource("gold", 30, ResourceManager.AdditionSource.extra);
		Item potion = Find("Potion");
		EconomyScene.Open(MenuManager.Menu.Store);
		var button = Select(potion);
		EconomyScene.Tap(button.buyButton);
		Assert.Equal("x1", button.ownedLabel.text);
		Assert.Equal("Upgrade: 10#gold", button.upgradeButton.GetLabel().text);
		EconomyScene.Tap(button.upgradeButton);
		Assert.Equal(10, Resources.GetResource("gold"));
		Assert.Equal(1, potion.GetUseLevel());

		EconomyScene.Open(MenuManager.Menu.HUD);
		// The bought potion is already in the HUD's item slot when the HUD opens.
		Assert.Same(potion, Slot.item);
		Assert.Equal("1", Slot.countLabel.text);
		EconomyScene.Tap(Slot);
		Assert.Equal(40, Resources.GetResource("GenericResistance"));
		Assert.Equal(0, potion.OwnedCount());
		var icon = NGUIBuffIconManager.Instance.icons[0];
		Assert.True(icon.enabled);
		Assert.Equal("Potion", icon.spriteName);
		var aura = NGUIAuraManager.Instance.GetComponentInChildren<NGUIChangeableSprite>();
		Assert.Equal("Potion", aura.spriteName);
		// Ten and a half seconds outlast the buff: the resistance is back to 0, the icon and aura
		// are gone, and the empty slot is cleared.
		Engine.RunSeconds(10.5f);
		Assert.Equal(0, Resources.GetResource("GenericResistance"));
		Assert.False(icon.enabled);
		Assert.False(aura.gameObject.activeInHierarchy && aura.transform.parent == NGUIAuraManager.Instance.transform);
		Assert.Null(Slot.item);
		NoExceptions();
	}

	// The start's gate (map slot 3): 4 stars, or 5 gems.
	static void TapGate()
	{
		// Each call resets the last unlocked map to 2, so the gate before map slot 3 is locked
		// again before the tap.
		MapManager.lastUnlockedMap.value = 2;
		EconomyScene.Open(MenuManager.Menu.Episodes);
		EconomyScene.Tap(NGUIMapButtons.Instance.buttons[2].gateButton);
	}

	[Fact]
	public void GatesUnlockByStarsOrByGemsAndDemoGatesStayLocked()
	{
		EconomyScene.Managers();
		Engine.Run(2);
		// Three stars are below the four the gate needs, so the popup offers to unlock it for 5
		// gems, and the 12 gems drop to 7.
		RewardManager.ApplyStarCount("Map1", 3);
		Resources.AddResource("gem", 12, ResourceManager.AdditionSource.extra);
		float gems = Resources.GetResource("gem");
		TapGate();
		Assert.Equal("Unlock Gate", NGUIPopupMenu.Instance.title.text);
		EconomyScene.Tap(NGUIPopupMenu.Instance.yesButton);
		Assert.Equal(3, (int)MapManager.lastUnlockedMap);
		Assert.Equal(gems - 5, Resources.GetResource("gem"));
		Assert.Equal(MenuManager.Menu.Episodes, MenuManager.Instance.currentMenu);

		// One more star makes four in total, so the gate opens on the tap with no gems spent.
		RewardManager.ApplyStarCount("Map2", 1);
		TapGate();
		Assert.Equal(3, (int)MapManager.lastUnlockedMap);
		Assert.Equal(gems - 5, Resources.GetResource("gem"));

		// A full-version-only map shows the End of demo popup and stays locked even with enough
		// stars.
		MapManager.Instance.maps[2].unlocksWithFullVersion = true;
		TapGate();
		Assert.Equal("End of demo", NGUIPopupMenu.Instance.title.text);
		Assert.Equal(2, (int)MapManager.lastUnlockedMap);
		NoExceptions();
	}

	[Fact]
	public void J32_OutfitsAreEquippedPerSlotShownOnThePlayerAndStillWornAfterARelaunch()
	{
		EconomyScene.Map();
		// The two outfit purchases take 30 of these 45 gold; the 15 left is checked after the
		// relaunch.
		Resources.AddResource("gold", 45, ResourceManager.AdditionSource.extra);
		Item hat = Find("Hat"), helmet = Find("Helmet");
		Renderer body = GameObject.Find("PlayerModel").GetComponent<Renderer>();
		EconomyScene.Open(MenuManager.Menu.Store);
		// The second category tab is opened before the hat is selected.
		EconomyScene.Tap(NGUIItemSelectArea.Instance.categories[1].button);
		var button = Select(hat);
		EconomyScene.Tap(button.buyButton);
		// Buying an outfit equips it at once and puts its material into the head slot of the
		// player's renderer.
		Assert.True(hat.assigned);
		Assert.Same(hat.outfitMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		Assert.Equal("Unequip", button.assignButton.GetLabel().text);
		EconomyScene.Tap(button.assignButton);
		Assert.False(hat.assigned);
		// Unequipping takes the hat's material off the head slot again.
		Assert.NotSame(hat.outfitMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);

		button = Select(helmet);
		EconomyScene.Tap(button.buyButton);
		Assert.Same(helmet.outfitMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		button = Select(hat);
		EconomyScene.Tap(button.assignButton);	// the hat takes the head from the helmet
		Assert.False(helmet.assigned);
		Assert.Same(hat.outfitMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		NoExceptions();

		// Restart clears the item list, so the items are fetched again by name from the rebuilt
		// scene.
		EconomyScene.Restart();
		EconomyScene.Map();
		body = GameObject.Find("PlayerModel").GetComponent<Renderer>();
		Assert.Equal(15, Resources.GetResource("gold"));
		Assert.True(Find("Hat").assigned);
		Assert.False(Find("Helmet").assigned);
		Assert.False(Find("Boots").assigned);
		Assert.Same(Find("Hat").outfitMaterial, body.sharedMaterials[(int)Outfits.Slot.Head]);
		NoExceptions();
	}

	// The start's GUI with what its HUD lacks: a gem display, an HP bar, and mana turning into gold.
	static void ResourceHud(out UILabel gems, out UISlider hp)
	{
		// C# lambdas cannot capture out parameters, so locals collect the components inside the
		// build callback and are copied out afterwards.
		UILabel gemLabel = null;
		UISlider hpBar = null;
		EconomyScene.Managers(() => {
			var hud = EconomyScene.Menu(MenuManager.Menu.HUD);
			var display = EconomyScene.Child(hud, "GemDisplay").AddComponent<ResourceDisplay>();
			display.resource = "gem";
			display.label = gemLabel = display.gameObject.AddComponent<UILabel>();
			hpBar = EconomyScene.Child(hud, "HPBar").AddComponent<UISlider>();
			hpBar.gameObject.AddComponent<NGUIPlayerResourceProgressBar>().resource = "HP";
			// This turns mana into gold at speed 5; the extra mana type passed below starts at 10.
			var transform = hud.AddComponent<AutomaticResourceTransform>();
			transform.useType = "mana";
			transform.awardedType = "gold";
			transform.speed = 5;
		}, EconomyScene.Type("mana", 10));
		gems = gemLabel; hp = hpBar;
		EconomyScene.Open(MenuManager.Menu.HUD);
	}

	[Fact]
	public void ResourcesAreShownChangedAndSaved()
	{
		UILabel gems;
		UISlider hp;
		ResourceHud(out gems, out hp);
		Engine.RunSeconds(1);
		// One second at speed 5 turns about 5 mana into gold.
		Assert.InRange(Resources.GetResource("gold"), 4.5f, 5.5f);

		Resources.AddResource("gem", 3, ResourceManager.AdditionSource.pickup);
		// Using 40 of 100 HP must leave the bar at 0.6.
		Assert.True(Resources.UseResource("HP", 40));
		Engine.RunSeconds(1.5f);
		float goldNow = Resources.GetResource("gold");
		// Only mana turns into gold, so gold plus the remaining mana stays at the original 10
		// while the mana runs out.
		Assert.Equal(10, goldNow + Resources.GetResource("mana"), 3);
		Assert.True(Resources.GetResource("mana") < 0.1f);
		Assert.Equal("gem: 3", gems.text);
		Assert.Equal(0.6f, hp.sliderValue, 3);
		Assert.True(Resources.UseResource("gem", 2));	// spent, then gained back less: the display follows both
		Resources.AddResource("gem", 1, ResourceManager.AdditionSource.pickup);
		Engine.RunSeconds(0.5f);
		Assert.Equal("gem: 2", gems.text);
		EconomyScene.Open(MenuManager.Menu.Pause);	// and still after the HUD is hidden and shown again
		EconomyScene.Open(MenuManager.Menu.HUD);
		Resources.AddResource("gem", 1, ResourceManager.AdditionSource.pickup);
		Engine.RunSeconds(0.5f);
		Assert.Equal("gem: 3", gems.text);

		Engine.RunSeconds(5);
		EconomyScene.Open(MenuManager.Menu.Store);
		// The store's gold label shows the gold rounded down.
		Assert.Equal("gold " + Mathf.FloorToInt(Resources.GetResource("gold")), TheStart.Text("GoldLabel"));
		NoExceptions();
		EconomyScene.Restart();
		ResourceHud(out gems, out hp);
		Engine.Run(2);
		// Gold and gems are read back from the saved file, while HP starts full again at 100.
		Assert.InRange(Resources.GetResource("gold"), goldNow, goldNow + 1);
		Assert.Equal(3, Resources.GetResource("gem"));
		Assert.Equal(100, Resources.GetResource("HP"));
	}

	// Shop rules

	[Fact]
	public void BuyingWithoutEnoughGoldBuysNothingAndLeadsToTheGoldPackBoughtWithGems()
	{
		EconomyScene.Managers();
		Item whistle = Find("Whistle"), pack = Find("Gold pack");
		Resources.AddResource("gold", 5, ResourceManager.AdditionSource.extra);
		Resources.AddResource("gem", 3, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);

		// 5 gold is not enough for the whistle: a Low on gold popup shows and nothing is bought or
		// charged.
		EconomyScene.Tap(Select(whistle).buyButton);
		Assert.Equal("Low on #gold", NGUIPopupMenu.Instance.title.text);
		Assert.Equal(0, whistle.OwnedCount());
		Assert.Equal(5, Resources.GetResource("gold"));

		// OK on that popup returns to the store with the gold pack selected.
		EconomyScene.Tap(NGUIPopupMenu.Instance.okButton);
		Engine.Run(2);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		Assert.Same(pack, NGUIItemSelectArea.Instance.activeItem);
		EconomyScene.Tap(EconomyScene.ButtonFor(pack).buyButton);
		// The pack takes 2 of the 3 gems and adds 100 gold to the 5.
		Assert.Equal(105, Resources.GetResource("gold"));
		Assert.Equal(1, Resources.GetResource("gem"));
		MenuManager.Instance.Back();
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);	// one BACK leaves the store
		NoExceptions();
	}

	[Fact]
	public void TappingTheOpenTabAgainSelectsItsFirstItem()
	{
		EconomyScene.Managers();
		Item potion = Find("Potion"), whistle = Find("Whistle");
		EconomyScene.Open(MenuManager.Menu.Store);
		var whistleButton = Select(whistle);
		// The first tab is already open; tapping it again selects its first item, the potion, and
		// hides the whistle's buy button.
		EconomyScene.Tap(NGUIItemSelectArea.Instance.categories[0].button);
		Assert.Same(potion, NGUIItemSelectArea.Instance.activeItem);
		Assert.True(EconomyScene.ButtonFor(potion).buyButton.gameObject.activeSelf);
		Assert.False(whistleButton.buyButton.gameObject.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void UpgradesDoubleInCostStopAtTheLastLevelAndUnlockOtherItems()
	{
		EconomyScene.Managers();
		Item whistle = Find("Whistle"), bomb = Find("Bomb");
		// The bomb is made to need two upgrades before it can be bought.
		bomb.upgradesToUnlock = 2;
		Resources.AddResource("gold", 100, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);
		Assert.False(bomb.CanBuy());

		var button = Select(whistle);
		// The upgrade cost doubles from 20 to 40, so 100 gold ends at 40 after both.
		Assert.Equal("Upgrade: 20#gold", button.upgradeButton.GetLabel().text);
		EconomyScene.Tap(button.upgradeButton);
		Assert.Equal("Upgrade: 40#gold", button.upgradeButton.GetLabel().text);
		EconomyScene.Tap(button.upgradeButton);
		Assert.Equal(40, Resources.GetResource("gold"));
		Assert.Equal(2, whistle.GetUseLevel());
		// At level 2 the whistle broadcasts through its level-2 object, and no further upgrade is
		// offered.
		Assert.Same(whistle.itemLevels[2].levelObject, whistle.GetBroadcastObject());
		Assert.False(whistle.CanBeUpgraded());
		Assert.False(button.upgradeButton.gameObject.activeSelf);
		Assert.True(bomb.CanBuy());

		// Calling Upgrade at the last level charges nothing.
		whistle.Upgrade();
		Assert.Equal(40, Resources.GetResource("gold"));
		NoExceptions();

		EconomyScene.Restart();
		EconomyScene.Managers();
		// The use level is saved and comes back as 2 after Restart.
		Assert.Equal(2, Find("Whistle").GetUseLevel());
	}

	[Fact]
	public void BuyEffectsDoubleGoldPickupsAndResetGems()
	{
		EconomyScene.Managers();
		Item doubler = Find("Gold doubler"), reset = Find("Gem reset");
		Engine.Run(2);
		Resources.AddResource("gem", 10, ResourceManager.AdditionSource.extra);
		Gem.MarkGemCollected("m1");

		// With the doubler bought, the 7-gold pickup counts twice and the 1-gold purchase once: 14
		// + 1 = 15.
		doubler.Buy();
		Resources.OnPickUpCollectable(Resources.GetResourceType("gold").identifier, 7);
		Resources.AddResource("gold", 1, ResourceManager.AdditionSource.purchase);
		Assert.Equal(15, Resources.GetResource("gold"));
		Assert.True(Gem.IsGemCollected("m1"));

		// The gem reset clears the collected mark and leaves 4 of the 10 gems.
		reset.Buy();
		Assert.False(Gem.IsGemCollected("m1"));
		Assert.Equal(4, Resources.GetResource("gem"));
		NoExceptions();
	}

	// Resource rules

	class Recorder : ResourceManager.Listener
	{
		/// <summary>
		/// Keeps every new amount the listener is told, in order.
		/// </summary>
		public System.Collections.Generic.List<float> seen = new System.Collections.Generic.List<float>();
		public void OnPlayerResourceChange(int name, float delta, float newAmount) { seen.Add(newAmount); }
	}

	[Fact]
	public void ResourcesStayWithinTheirBoundsAndTellTheirListeners()
	{
		// Arrows start at 5 with a maximum of 10.
		EconomyScene.Managers(null, EconomyScene.Type("arrows", 5, 10));
		Engine.Run(2);
		int arrows = Resources.GetResourceType("arrows").identifier;
		var listener = new Recorder();
		Resources.RegisterListener(listener, arrows);

		// Adding 20 is clamped to 10. Using 11 or 0 fails, using 4 leaves 6, using 6 leaves 0, and
		// setting -3 gives 0. The listener sees 10, 6, 0 and 0, and none of the failed uses.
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
		// After unregistering, this add is not recorded.
		Resources.AddResource(arrows, 1, ResourceManager.AdditionSource.pickup);
		Assert.Equal(new float[] { 10, 6, 0, 0 }, listener.seen);

		Resources.AddResource(0, 5, ResourceManager.AdditionSource.extra);
		Assert.Equal(0, Resources.GetResource(0));
		NoExceptions();
	}

	// Map jobs: the start's gem and merchant; loot the start's map lacks, beside its player

	[Fact]
	public void J10_TheHiddenGemsAreaIsFoundThenTheGemIsCollectedNearThePlayerAndStaysCollected()
	{
		// The walk up and to the right reaches the gem zone. Collecting the gem earns the zone's
		// star and one gem, and removes the gem object.
		EconomyScene.Map();
		Engine.RunSeconds(1);
		Assert.False(RewardManager.Instance.StarForGemZone());
		World.Walk(KeyCode.UpArrow, 2);
		World.Walk(KeyCode.RightArrow, 0.5f);
		Engine.RunSeconds(1);
		Assert.True(RewardManager.Instance.StarForGemZone());
		Assert.True(Gem.IsGemCollected("Map1"));
		Assert.Equal(1, Resources.GetResource("gem"));
		Assert.Null(GameObject.Find("Gem(Clone)"));
		NoExceptions();

		EconomyScene.Restart();
		EconomyScene.Map();
		// On the relaunched map the collected gem is not spawned again; an empty gem place stands
		// in its spot.
		Assert.Null(GameObject.Find("Gem(Clone)"));
		Assert.NotNull(GameObject.Find("EmptyGemPlace(Clone)"));
		NoExceptions();
	}

	/// <summary>
	/// Builds a prefab worth exactly one unit; given switchTo, it adds a CollectableReplace that
	/// can swap it for that prefab.
	/// </summary>
	static GameObject Coin(string name, string type, GameObject switchTo = null)
	{
		return Engine.Prefab(() => {
			var go = new GameObject(name);
			var c = go.AddComponent<Collectable>();
			c.type = type;
			c.randomMin = c.randomMax = 1;
			// Unity's object truth test is false for null, so without switchTo no replacer is
			// added.
			if (switchTo) go.AddComponent<CollectableReplace>().switchTo = switchTo;
			return go;
		});
	}

	// A point beside where the start's player stands; the player itself.
	static Vector2 Near(float dx, float dy = 0) { return MapScene.playerStart + new Vector2(dx, dy); }

	static Transform Player { get { return PlayerMover.GetPlayerHitable().transform; } }

	/// <summary>
	/// Places a dropper 0.8 tiles right of the player's start, with a drop radius of 0 and a single
	/// drop at a chance above 1.
	/// </summary>
	static DropCollectable Crate(GameObject drop)
	{
		DropCollectable crate = null;
		Engine.Build(() => {
			var go = new GameObject("Crate");
			go.transform.position = TileBase.LocalToWorld(Near(0.8f));
			crate = go.AddComponent<DropCollectable>();
			crate.randomDropRadius = 0;
			crate.drops = new System.Collections.Generic.List<DropCollectable.DropableData> { new DropCollectable.DropableData { collectable = drop, chance = 1.01f } };
		});
		return crate;
	}

	[Fact]
	public void DropsAreCollectedByTheLooterAuraAndFarmedOnesAreReplaced()
	{
		EconomyScene.Map(EconomyScene.Type("keys"), EconomyScene.Type("stones"));
		MapManager.lastUnlockedMap.value = 1;
		GameObject key = Coin("Key", "keys", Coin("Stone", "stones"));

		// The first crate's key is collected as a key. The second crate's key counts as farmed and
		// is swapped for its stone, so keys stay at 1 and stones reach 1.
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
	public void AChestThrowsItsGoldAndKeysAlongItsTrajectory()
	{
		EconomyScene.Map(EconomyScene.Type("keys"));
		// A looter radius of 5 lets the player reach the drops thrown away from the chest.
		Resources.AddResource("LooterRadius", 5, ResourceManager.AdditionSource.extra);
		Chest chest = null;
		Engine.Build(() => {
			var go = new GameObject("Chest");
			go.transform.position = TileBase.LocalToWorld(Near(1));
			chest = go.AddComponent<Chest>();
			chest.gold = Coin("Gold", "gold");
			// Three gold coins and one key are thrown 0.1 seconds apart along the chest's linear
			// trajectory.
			chest.goldMinDrops = chest.goldMaxDrops = 3;
			chest.key = Coin("Key", "keys");
			chest.keyDrops = 1;
			chest.delayBetweenDrops = 0.1f;
			go.AddComponent<LinearTrajectory>();
		});
		Engine.Run(2);
		BroadcastedFunctions.OnDeath(chest.gameObject);
		GameObject thrownAlone = null;	// one given no trajectory lands where it is
		Engine.Build(() => {
			thrownAlone = new GameObject("Key");
			thrownAlone.transform.position = TileBase.LocalToWorld(Near(5, 10));
			thrownAlone.AddComponent<Collectable>().type = "keys";
			thrownAlone.AddComponent<OneTimeTrajectory>();
		});
		Engine.RunSeconds(12);
		Assert.Equal(3, Resources.GetResource("gold"));
		Assert.Equal(1, Resources.GetResource("keys"));
		// After landing, the object's OneTimeTrajectory is gone and its scale is back to one.
		Assert.Null(thrownAlone.GetComponent<OneTimeTrajectory>());
		Assert.Equal(Vector3.one, thrownAlone.transform.localScale);
		NoExceptions();
	}

	[Fact]
	public void HoldingASlotOffersTheOwnedItemsAndAPassiveItemAddsItsResourceWhileAssigned()
	{
		EconomyScene.Map();
		Item potion = Find("Potion"), ring = Find("Ring");
		potion.Add(1);
		ring.Add(1);
		NGUIItemCaller.TryAssign(potion);
		EconomyScene.Open(MenuManager.Menu.HUD);
		Assert.Same(potion, Slot.item);

		// Holding the slot with the mouse down for half a second opens the assign hint and one
		// button for each assignable owned item.
		Input.SetMouse(Vector3.zero, 0, true);
		UICamera.Press(Slot.gameObject, true);
		Engine.RunSeconds(0.5f);
		UICamera.Press(Slot.gameObject, false);
		Input.SetMouse(Vector3.zero, 0, false);
		Engine.Run(2);
		Assert.True(TheStart.Find("AssignHint").activeSelf);
		var buttons = Object.FindObjectsOfType<NGUIAssignableItemButton>();
		Assert.Equal(3, buttons.Length);	// the potion, the ring and the bag
		var ringButton = buttons.Single(b => b.sprite.spriteName == "Ring");
		Assert.Equal("1", ringButton.countLabel.text);
		EconomyScene.Tap(ringButton);
		Assert.Same(ring, Slot.item);
		// While the ring is assigned, its passive effect raises stamina and its maximum to 150;
		// assigning the potion in its place drops both back to 100.
		Assert.Equal(150, Resources.GetResource("stamina"));
		Assert.Equal(150, Resources.GetResourceType("stamina").max);
		Engine.Run(2);
		// Choosing an item closes the assign buttons.
		Assert.Empty(Object.FindObjectsOfType<NGUIAssignableItemButton>());

		Slot.Assign(potion);
		Assert.Equal(100, Resources.GetResource("stamina"));
		Assert.Equal(100, Resources.GetResourceType("stamina").max);
		NoExceptions();
	}

	[Fact]
	public void TheBombItemArmsThePlayersBombTargeterWithItsTutorialAndThrowsTheBomb()
	{
		EconomyScene.Map();
		Item bomb = Find("Bomb"), potion = Find("Potion");
		var bombText = EconomyScene.HUD<Transform>("BombTutorial/BombHint").gameObject;
		EconomyScene.Open(MenuManager.Menu.HUD);
		bomb.Add(1);
		potion.Add(1);
		Slot.Assign(bomb);
		Engine.Run(2);
		Assert.False(bombText.activeSelf);

		// Using the bomb arms the targeter, sets the tutorial resource to 41, shows the hint and a
		// crosshair, and blocks other items meanwhile.
		EconomyScene.Tap(Slot);
		Assert.True(PlayerBombTargeter.canBomb);
		Assert.Equal(41, Resources.GetResource("tutorial"));
		Assert.True(bombText.activeSelf);
		Assert.False(potion.CanBeUsed());
		Assert.NotNull(GameObject.Find("Crosshair(Clone)"));

		// X is held for one step; the loop then steps up to 100 frames until the bomb has been
		// thrown.
		Input.SetKey(KeyCode.X, true);
		Engine.Run(1);
		Input.SetKey(KeyCode.X, false);
		for (int i = 0; i < 100 && PlayerBombTargeter.canBomb; i++) Engine.Step();
		Assert.False(PlayerBombTargeter.canBomb);
		Assert.NotNull(GameObject.Find("BombShot(Clone)"));
		Engine.Run(2);
		// Once the bomb is thrown, the hint hides and other items can be used again.
		Assert.False(bombText.activeSelf);
		Assert.True(potion.CanBeUsed());
		NoExceptions();
	}

	// Shop in the map: the merchant, the inventory item, single-item buy buttons

	[Fact]
	public void J29_TheMerchantOpensTheStoreOnceWhenThePlayerComesNearAndOnlyNearHimSlotItemsSell()
	{
		EconomyScene.Map();
		// With the store not always available, a buy away from the merchant does nothing.
		NTDSettings.Instance.playerSettings.storeAlwaysAvailable = false;
		Item potion = Find("Potion");
		Resources.AddResource("gold", 50, ResourceManager.AdditionSource.extra);
		EconomyScene.Open(MenuManager.Menu.Store);
		var button = Select(potion);
		EconomyScene.Tap(button.buyButton);
		Assert.Equal(0, potion.OwnedCount());
		EconomyScene.Open(MenuManager.Menu.HUD);

		// The walk up and then right stops beside the merchant, and the store opens by itself only
		// after the second walk.
		World.Walk(KeyCode.UpArrow, 14 / 3f);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		World.Walk(KeyCode.RightArrow, 1);
		Engine.RunSeconds(0.5f);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		EconomyScene.Tap(button);
		EconomyScene.Tap(button.buyButton);
		Assert.Equal(1, potion.OwnedCount());
		// Near the merchant the potion sells for 10 of the 50 gold.
		Assert.Equal(40, Resources.GetResource("gold"));

		MenuManager.Instance.Back();
		Engine.RunSeconds(1);
		World.Walk(KeyCode.LeftArrow, 1);
		// Stepping away stops sales. Coming back allows them again, but the store stays closed,
		// because it opens only once.
		Assert.False(Merchant.CanBuyItems());
		World.Walk(KeyCode.RightArrow, 1);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		Assert.True(Merchant.CanBuyItems());
		NoExceptions();
	}

	[Fact]
	public void TheInventoryItemOpensTheStoreFromTheHudAndClosesItAgain()
	{
		EconomyScene.Map();
		Item bag = Find("Bag");
		EconomyScene.Open(MenuManager.Menu.HUD);

		TheStart.Press(KeyCode.B);	// the bag's own button
		Engine.RunSeconds(1);
		Assert.Equal(MenuManager.Menu.Store, MenuManager.Instance.currentMenu);
		// The bag itself is not offered in the store.
		Assert.Null(EconomyScene.ButtonFor(bag));
		TheStart.Press(KeyCode.B);
		Engine.RunSeconds(1);
		Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.currentMenu);
		NoExceptions();
	}

	[Fact]
	public void ASingleItemButtonBuysItsItemUntilMaxedAndTheNoAdsItemStopsTheAds()
	{
		EconomyScene.Managers();
		Item noAds = Find("No ads"), fullGame = Find("Full game");
		EconomyScene.Open(MenuManager.Menu.MainMenu);
		var buy = EconomyScene.Menu(MenuManager.Menu.MainMenu).GetComponentInChildren<NGUISingleItemBuyButton>();
		GlobalBannerManager.Instance.ActivateBanner();
		Resources.AddResource("gold", 50, ResourceManager.AdditionSource.extra);
		Assert.Equal("No more ads", buy.label.text);

		// The No ads item costs 20 of the 50 gold, removes ads for good and hides the active
		// banner.
		EconomyScene.Tap(buy);
		Assert.Equal(1, noAds.OwnedCount());
		Assert.Equal(30, Resources.GetResource("gold"));
		Assert.True((bool)AdManager.removedAdsPermanently);
		Assert.False(GlobalBannerManager.Instance.bannerActive);
		// The item is maxed, so a second tap charges nothing.
		EconomyScene.Tap(buy);
		Assert.Equal(30, Resources.GetResource("gold"));

		EconomyScene.Open(MenuManager.Menu.Store);
		EconomyScene.Tap(NGUIItemSelectArea.Instance.categories[2].button);
		// The third tab lists the No ads item but not the Full game one, and the full game stays
		// locked.
		Assert.NotNull(EconomyScene.ButtonFor(noAds));
		Assert.Null(EconomyScene.ButtonFor(fullGame));
		Assert.False(NTDSettings.fullGameUnlocked);
		NoExceptions();
	}

	// Loot: the map's random chest, the pickup toast, a placed collectable swapped at start

	static GameObject ToastCoin(UIAtlas atlas, string name, string type)
	{
		// Gives the coin an icon sprite used as its pickup notification and registers a 32 by 16
		// sprite of that name in the toast's atlas.
		GameObject coin = Coin(name, type);
		Engine.Prefab(() => {
			var sprite = EconomyScene.Child(coin, "Icon").AddComponent<NGUIInGameSprite>();
			sprite.spriteName = name;
			coin.GetComponent<Collectable>().notifySprite = sprite;
			return coin;
		});
		atlas.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0, 0, 32, 16), inner = new Rect(0, 0, 32, 16) });
		return coin;
	}

	static NGUIItemPickupDrawer Toast()
	{
		NGUIItemPickupDrawer toast = null;
		Engine.Build(() => {
			var go = EconomyScene.Child(EconomyScene.Menu(MenuManager.Menu.HUD), "PickupToast");
			// A HUD child with a sprite, its own atlas, a one-second alpha tween that reports
			// TweenFinished, and an amount label.
			go.transform.localScale = new Vector3(40, 40, 1);
			go.AddComponent<UISprite>().atlas = go.AddComponent<UIAtlas>();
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
	public void TheMapsRandomChestThrowsARolledPacketToItsMarkersAndThePickupsShowAToast()
	{
		EconomyScene.Map(EconomyScene.Type("keys"), EconomyScene.Type("stones"));
		NGUIItemPickupDrawer toast = Toast();
		var sprite = toast.GetComponent<UISprite>();
		GameObject key = ToastCoin(sprite.atlas, "key", "keys"), stone = ToastCoin(sprite.atlas, "stone", "stones");
		var chest = GameObject.Find("Chest(Clone)").GetComponent<RandomChest>();
		chest.packets = new System.Collections.Generic.List<RandomChest.Packet> {	// the same total chance as its gold
			new RandomChest.Packet { obj = stone, count = 5, chance = 0 },
			new RandomChest.Packet { obj = key, count = 2, chance = 1 } };
		// The packet of 2 keys has chance 1 and the stones chance 0, so the key packet is the one
		// rolled.
		EconomyScene.Open(MenuManager.Menu.HUD);
		Assert.False(sprite.enabled);

		BroadcastedFunctions.OnDeath(chest.gameObject);
		Engine.RunSeconds(2);
		var thrown = Object.FindObjectsOfType<Collectable>().Where(c => c.type != "gem").ToList();
		Assert.Equal(2, thrown.Count);
		// Both thrown keys land one tile left of the chest.
		Assert.All(thrown, c => Assert.Equal(MapScene.chestPos.x - 1, TileBase.WorldToLocal(c.transform.position).x, 2));

		// The player is moved 1.8 tiles left of the chest, beside the keys, and the loop steps up
		// to 200 frames until both keys are collected.
		Player.position = TileBase.LocalToWorld(MapScene.chestPos - new Vector2(1.8f, 0));
		for (int i = 0; i < 200 && Resources.GetResource("keys") < 2; i++) Engine.Step();
		Assert.Equal(2, Resources.GetResource("keys"));
		Assert.True(sprite.enabled);
		Assert.Equal("key", sprite.spriteName);
		// The toast shows the key icon with its count.
		Assert.Equal("x 2", toast.label.text);
		Assert.True(toast.label.enabled);
		Engine.Build(() => Object.Instantiate(stone, Player.position, Quaternion.identity));
		for (int i = 0; i < 200 && sprite.enabled && sprite.spriteName == "key"; i++) Engine.Step();
		Assert.Equal(1, Resources.GetResource("stones"));
		Assert.True(sprite.enabled);
		Assert.Equal("stone", sprite.spriteName);
		// A single stone switches the toast to the stone icon and hides the count label.
		Assert.False(toast.label.enabled);
		Engine.RunSeconds(1.2f);
		// After the one-second fade the toast sprite is hidden.
		Assert.False(sprite.enabled);
		NoExceptions();
	}

	[Fact]
	public void APlacedCollectableIsSwappedAtStartOnlyWhenFarmedAndNotOnTheNewestMapsFirstPlays()
	{
		EconomyScene.Map(EconomyScene.Type("keys"), EconomyScene.Type("stones"));
		GameObject key = Coin("Key", "keys", Coin("Stone", "stones"));
		// Places a key 3 tiles right of the player's start, records the type it has after start,
		// walks the player onto it and back, and returns that type.
		System.Func<string> placeAndCollect = () => {
			Engine.Build(() => Object.Instantiate(key, TileBase.LocalToWorld(Near(3)), Quaternion.identity));
			Engine.Run(2);
			string placed = Object.FindObjectsOfType<Collectable>().Single(c => c.type != "gem").type;
			Player.position = TileBase.LocalToWorld(Near(3));
			Engine.RunSeconds(2);
			Player.position = TileBase.LocalToWorld(Near(0));
			Engine.Run(2);
			return placed;
		};
		MapManager.lastUnlockedMap.value = 1;
		// The first placement has not been farmed yet, so it stays a key.
		Assert.Equal("keys", placeAndCollect());
		MapManager.lastUnlockedMap.value = MapManager.Instance.currentMap;
		// On the newest map the farmed key is not swapped.
		Assert.Equal("keys", placeAndCollect());
		MapManager.lastUnlockedMap.value = 1;
		// On an older map the farmed key is swapped for its stone, giving two keys and one stone
		// in total.
		Assert.Equal("stones", placeAndCollect());
		Assert.Equal(2, Resources.GetResource("keys"));
		Assert.Equal(1, Resources.GetResource("stones"));
		NoExceptions();
	}

	[Fact]
	public void TheWhistleWorksOnlyWhileTheControlledOrcsAreNoMoreThanItsLevel()
	{
		EconomyScene.Map();
		var whistle = (OrcWhistleItem)Find("Whistle");
		EconomyScene.Open(MenuManager.Menu.HUD);
		// Three whistles are owned and one is assigned to the slot.
		whistle.Add(3);
		Slot.Assign(whistle);
		Engine.Run(2);

		EconomyScene.Tap(Slot);
		Assert.Equal(2, Orcontroler.Instance.controledOrcs.Count);
		// The second use is refused: still two orcs are controlled, and two whistles are left.
		EconomyScene.Tap(Slot);
		Assert.Equal(2, Orcontroler.Instance.controledOrcs.Count);
		Assert.Equal(2, whistle.OwnedCount());

		whistle.Upgrade(true);
		// One upgrade is not yet enough to use the whistle again.
		Assert.False(whistle.CanBeUsed());
		whistle.Upgrade(true);
		EconomyScene.Tap(Slot);
		// After the second upgrade, the use brings the controlled orcs to 4 and leaves one
		// whistle, which then can't be used.
		Assert.Equal(4, Orcontroler.Instance.controledOrcs.Count);
		Assert.Equal(1, whistle.OwnedCount());
		Assert.False(whistle.CanBeUsed());
		NoExceptions();
	}
}
