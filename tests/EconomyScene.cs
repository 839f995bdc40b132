// Test helper: the managers, menus, popup and store a menu scene holds, built as the scene holds them (inspector fields set).
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class EconomyScene
{
	public static void Reset()
	{
		Engine.Reset();
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "Economy-" + Path.GetRandomFileName() + ".json");
		Statics();
	}

	// What a new process starts with: static saved values read again from the file, the item list empty.
	static void Statics()
	{
		const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		foreach (System.Type t in typeof(Item).Assembly.GetTypes())
			foreach (FieldInfo f in t.GetFields(all))
				if (!t.ContainsGenericParameters && (f.FieldType == typeof(SavedValue.Int) || f.FieldType == typeof(SavedValue.Bool)))
					f.FieldType.GetMethod("Load").Invoke(f.GetValue(null), null);
		((ZalvovexList<Item>)typeof(Item).GetField("_allItems", all).GetValue(null)).Clear();
		Merchant.nearPlayer = false;
	}

	// A restart of the game: everything goes, the saved file stays and is read again.
	public static void Restart()
	{
		string path = PlayerPrefs.path;
		Engine.Reset();
		PlayerPrefs.path = path;
		Statics();
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static UILabel Label(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<UILabel>();
	}

	public static NGUIButtonChecker Button(GameObject parent, string name)
	{
		var go = Child(parent, name);
		go.AddComponent<BoxCollider>();
		Sprite(Child(go, "Background"), "button").gameObject.AddComponent<NGUIChangeableSprite>();
		Label(go, "Label");
		return go.AddComponent<NGUIButtonChecker>();
	}

	static UISprite Sprite(GameObject go, string name)
	{
		var sprite = go.AddComponent<UISprite>();
		sprite.atlas = atlas;
		sprite.spriteName = name;
		return sprite;
	}

	public static ResourceManager.ResourceType Type(string name, float start = 0, float max = 0, bool save = false)
	{
		return new ResourceManager.ResourceType { name = name, startAmount = start, max = max, saveValue = save };
	}

	// The managers: settings, input, analytics, billing, resources, menus with the popup; items go under "Items".
	public static UIAtlas atlas;

	public static void Managers(params ResourceManager.ResourceType[] extra)
	{
		Engine.Build(() => {
			atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
			atlas.spriteList.Add(new UIAtlas.Sprite { name = "button", outer = new Rect(0, 0, 80, 30) });
			var go = new GameObject("Managers");
			go.AddComponent<Persistence>();
			var settings = go.AddComponent<NTDSettings>();
			settings.playerSettings = new NTDSettings.PlayerSettings();
			settings.towerSettings = new NTDSettings.TowerSettings();
			settings.seekerSettings = new NTDSettings.SeekerSettings();
			go.AddComponent<ZalvovexInput>();
			go.AddComponent<Vibrator>();
			go.AddComponent<ZalvovexPool>();
			go.AddComponent<ZalvovexAnalytics>().enabled = false;
			go.AddComponent<GlobalIAPManager>();
			go.AddComponent<AppRatingManager>();
			var rm = go.AddComponent<ResourceManager>();
			rm.resourceTypes = new List<ResourceManager.ResourceType> {
				Type(ResourceManager.ResourceType.INVALID), Type("HP", 100, 100), Type("gold", 0, 0, true), Type("gem", 0, 0, true),
				Type("tutorial"), Type("GoldMultiplier") };
			rm.resourceTypes.AddRange(extra);
			var floating = go.AddComponent<NGUIFloatingTextManager>();
			floating.floatingTextPrefab = Engine.Prefab(() => { var l = new GameObject("FloatingText"); l.AddComponent<UILabel>(); return l; });

			new GameObject("Items").AddComponent<MapDataBase>();

			var menus = new GameObject("Menus").AddComponent<MenuManager>();
			menus.menus = new List<MenuManager.MenuType>();
			foreach (MenuManager.Menu m in new[] { MenuManager.Menu.MainMenu, MenuManager.Menu.Episodes, MenuManager.Menu.HUD, MenuManager.Menu.Store, MenuManager.Menu.PopUp })
				menus.menus.Add(new MenuManager.MenuType { menu = m, GUIObject = Child(menus.gameObject, m.ToString()) });

			var popupGo = Menu(MenuManager.Menu.PopUp);
			var popup = popupGo.AddComponent<NGUIPopupMenu>();
			popup.title = Label(popupGo, "Title");
			popup.mainText = Label(popupGo, "MainText");
			popup.inputLabel = Label(popupGo, "Input");
			popup.cancelButton = Button(popupGo, "Cancel");
			popup.yesButton = Button(popupGo, "Yes");
			popup.okButton = Button(popupGo, "Ok");
			popup.talkerHead = Sprite(Child(popupGo, "Talker"), "button").gameObject.AddComponent<NGUIChangeableSprite>();
		});
	}

	// The maps (a name is a map, a star or gem count a gate) and the episodes screen: one map button per entry.
	public static MapManager Maps(params MapManager.MapInfo[] maps)
	{
		MapManager manager = null;
		Engine.Build(() => {
			manager = new GameObject("MapManager").AddComponent<MapManager>();
			manager.maps = new List<MapManager.MapInfo>(maps);
			manager.starsToGems = new List<MapManager.StarToGem>();
			var episodes = Menu(MenuManager.Menu.Episodes);
			var screen = episodes.AddComponent<NGUIDragableLevelsScreen>();
			var buttonsGo = Child(episodes, "MapButtons");
			screen.buttons = buttonsGo;
			screen.leftMarker = Child(episodes, "Left");
			screen.rightMarker = Child(episodes, "Right");
			screen.moveObjects = new[] { buttonsGo };
			var buttons = buttonsGo.AddComponent<NGUIMapButtons>();
			buttons.connector = Engine.Prefab(() => { var c = new GameObject("Connector"); c.AddComponent<UISprite>(); return c; });
			buttons.buttons = new List<NGUIMapButton>();
			for (int i = 0; i < maps.Length; i++) {
				var go = Child(buttonsGo, "MapButton" + i);
				go.transform.localPosition = new Vector3(100 * i, 0, 0);
				var b = go.AddComponent<NGUIMapButton>();
				b.map = Child(go, "Map");
				b.mapButton = Button(b.map, "Play");
				b.mapCounter = Label(b.map, "Counter");
				b.gem = Child(b.map, "Gem").AddComponent<UISprite>();
				b.stars = new List<GameObject> { Child(b.map, "Star1"), Child(b.map, "Star2"), Child(b.map, "Star3") };
				b.gate = Child(go, "Gate");
				b.gateButton = Button(b.gate, "Unlock");
				b.gemGate = Child(b.gateButton.gameObject, "GemGate");
				b.starGate = Child(b.gateButton.gameObject, "StarGate");
				b.openGate = Child(b.gateButton.gameObject, "OpenGate");
				b.label = Label(b.gate, "Count");
				buttons.buttons.Add(b);
			}
		});
		return manager;
	}

	public static MapManager.MapInfo Gate(int stars, int gems, bool fullVersion = false)
	{
		return new MapManager.MapInfo(null) { gateStarCount = stars, gateGemCount = gems, unlocksWithFullVersion = fullVersion };
	}

	public static GameObject Menu(MenuManager.Menu menu)
	{
		return MenuManager.Instance.menus.Find(m => m.menu == menu).GUIObject;
	}

	public static GameObject Category(string name)
	{
		GameObject go = null;
		Engine.Build(() => go = Child(Object.FindObjectOfType<MapDataBase>().gameObject, name));
		return go;
	}

	// An item as the store holds it: a guid, the item, its icon and the given effect components; levels as child objects.
	public static Item Item(GameObject category, string name, int price, Item.Currency currency = global::Item.Currency.Gold, params string[] levels)
	{
		Item item = null;
		Engine.Build(() => {
			var go = Child(category, name);
			go.AddComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = name;
			item = go.AddComponent<Item>();
			item.itemName = name;
			item.price = price;
			item.currency = currency;
			item.itemLevels = new List<Item.ItemLevel>();
			foreach (string level in levels)
				item.itemLevels.Add(new Item.ItemLevel { description = level, levelObject = Child(go, level) });
			Sprite(go, name);
			atlas.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0, 0, 32, 32), inner = new Rect(0, 0, 32, 32) });
		});
		return item;
	}

	// The store menu: one category button per category object, and the item button prefab the select area copies.
	public static NGUIItemSelectArea Store(params GameObject[] categories)
	{
		NGUIItemSelectArea area = null;
		Engine.Build(() => {
			var store = Menu(MenuManager.Menu.Store);
			var areaGo = Child(store, "SelectArea");
			area = areaGo.AddComponent<NGUIItemSelectArea>();
			area.top = Child(store, "Top");
			area.bottom = Child(store, "Bottom");
			area.bottom.transform.localPosition = new Vector3(0, -400, 0);
			area.categories = new List<NGUIItemSelectArea.ShopCategory>();
			foreach (GameObject c in categories) {
				var b = Button(store, "Category " + c.name);
				b.gameObject.AddComponent<UISprite>();
				b.gameObject.AddComponent<NGUISelectableButton>();
				area.categories.Add(new NGUIItemSelectArea.ShopCategory { button = b, itemObject = c });
			}
			area.itemButton = Engine.Prefab(ItemButton).GetComponent<NGUIItemSelectButton>();
		});
		return area;
	}

	static GameObject ItemButton()
	{
		var go = new GameObject("ItemButton");
		go.AddComponent<BoxCollider>().size = new Vector3(100, 40, 1);
		go.AddComponent<NGUIButtonChecker>();
		var b = go.AddComponent<NGUIItemSelectButton>();
		b.nameLabel = Label(go, "Name");
		b.ownedLabel = Label(go, "Owned");
		b.icon = Child(go, "Icon").AddComponent<UISprite>();
		b.background = Child(go, "Background").AddComponent<UISprite>();
		b.background.gameObject.AddComponent<NGUISelectableButton>();
		b.itemDescriptionLabel = Label(go, "Description");
		b.buyButton = Button(go, "Buy");
		b.assignButton = Button(go, "Assign");
		b.upgradeButton = Button(go, "Upgrade");
		b.unlockLabel = Label(go, "Unlock");
		b.separatorLabel = Label(go, "Separator");
		b.upgradeLevels = new List<NGUISelectableButton>();
		for (int i = 0; i < 3; i++) {
			var level = Child(go, "Level" + i);
			level.AddComponent<UISprite>();
			b.upgradeLevels.Add(level.AddComponent<NGUISelectableButton>());
		}
		return go;
	}

	// The item button the store shows for an item.
	public static NGUIItemSelectButton ButtonFor(Item item)
	{
		foreach (NGUIItemSelectButton b in Object.FindObjectsOfType<NGUIItemSelectButton>())
			if (b.currentItem == item) return b;
		return null;
	}

	public static void Tap(Component button)
	{
		UICamera.Touch(button.gameObject);
		Engine.Run(2);
	}

	public static void Open(MenuManager.Menu menu)
	{
		Engine.Step();
		MenuManager.Instance.ChangeMenu(menu, true);
		Engine.Run(2);
	}

	// A map scene: the map base with its save name, the map list holding it, and the player at a position.
	public static Hitable World(string map, Vector2 playerAt)
	{
		Hitable player = null;
		Engine.Build(() => {
			new GameObject("Map").AddComponent<TileBase>().saveName = map;
			var ads = new GameObject("Ads");
			ads.AddComponent<AdManager>();
			ads.AddComponent<GlobalInterstitialManager>();
			ads.AddComponent<GlobalBannerManager>();
			ads.AddComponent<VolumeManager>();
			var manager = new GameObject("MapManager").AddComponent<MapManager>();
			manager.maps = new List<MapManager.MapInfo> { new MapManager.MapInfo(map) };
			manager.starsToGems = new List<MapManager.StarToGem>();
			new GameObject("Rewards").AddComponent<RewardManager>();
			var go = new GameObject("Player");
			go.transform.position = TileBase.LocalToWorld(playerAt);
			player = go.AddComponent<Hitable>();
			go.AddComponent<AudioController>().movementSound = new AudioClip();
			var mover = go.AddComponent<PlayerMover>();
			mover.sprintTrail = Child(go, "Trail").AddComponent<TrailRenderer>();
			mover.playerAnim = Child(go, "Model").AddComponent<Animator>();
			mover.moveEvent = new NTDEvent();
			mover.rushEvent = new NTDEvent();
			mover.dodgeEvent = new NTDEvent();
		});
		return player;
	}

	public static ResourceManager.ResourceType[] PlayerTypes()
	{
		var types = new List<ResourceManager.ResourceType>();
		foreach (string name in new[] { "GenericResistance", "EarthResistance", "BaseResistance", "FireResistance", "GasResistance", "IceResistance", "RunSpeedMultiplier" })
			types.Add(Type(name));
		return types.ToArray();
	}
}
