// Test helper: the start's menus scene GUI (MenuScene.BuildGUI) with the items, managers and map objects the economy jobs reach.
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
		typeof(CollectableReplace).GetField("datas", all).SetValue(null, null);
	}

	// A restart of the game: everything goes, the saved file stays and is read again.
	public static void Restart()
	{
		string path = PlayerPrefs.path;
		Engine.Reset();
		PlayerPrefs.path = path;
		Statics();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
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

	public static UIAtlas atlas;

	// The start's GUI and managers (MenuScene.BuildGUI), the managers the splash keeps beside them, and the extra
	// resource types; fill adds the scene's items and objects in the same load, before their Awake.
	public static void Managers(System.Action fill = null, params ResourceManager.ResourceType[] extra)
	{
		Engine.Build(() => {
			MenuScene.BuildGUI();
			atlas = new GameObject("ItemAtlas").AddComponent<UIAtlas>();
			var go = new GameObject("KeptManagers");
			go.AddComponent<ZalvovexPool>();
			go.AddComponent<ZalvovexAnalytics>().enabled = false;
			ResourceManager.Instance.resourceTypes.AddRange(extra);
			var database = MapDataBase.Instance;
			foreach (var category in Menu(MenuManager.Menu.Store).GetComponentsInChildren<NGUIItemSelectArea>(true)[0].categories)
				category.itemObject = Child(database.gameObject, category.itemObject.name);
			if (fill != null) fill();
		});
	}

	// A shop category's item holder: 0 items, 1 outfits, 2 gems.
	public static GameObject Category(int i)
	{
		return Menu(MenuManager.Menu.Store).GetComponentsInChildren<NGUIItemSelectArea>(true)[0].categories[i].itemObject;
	}

	public static MapManager.MapInfo Gate(int stars, int gems, bool fullVersion = false)
	{
		return new MapManager.MapInfo(null) { gateStarCount = stars, gateGemCount = gems, unlocksWithFullVersion = fullVersion };
	}

	public static GameObject Menu(MenuManager.Menu menu)
	{
		return MenuManager.Instance.menus.Find(m => m.menu == menu).GUIObject;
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
			MapManager.Instance.maps = new List<MapManager.MapInfo> { new MapManager.MapInfo(map) };
			var ads = new GameObject("Ads");
			ads.AddComponent<AdManager>();
			ads.AddComponent<GlobalInterstitialManager>();
			ads.AddComponent<GlobalBannerManager>();
			ads.AddComponent<VolumeManager>();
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
}
