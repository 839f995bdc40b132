// Test helper: the start's menus scene GUI (MenuScene.BuildGUI) or map scene, with the managers and map objects the economy jobs reach.
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Each test starts from a fresh save file. Restart keeps the file to imitate relaunching the game.
/// </summary>
public static class EconomyScene
{
	public static void Reset()
	{
		Engine.Reset();
		// A random temp file per reset, so saved values from one test never reach another.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "Economy-" + Path.GetRandomFileName() + ".json");
		Statics();
	}

	// What a new process starts with: static saved values read again from the file, the item list empty.
	static void Statics()
	{
		const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		// Static fields of open generic types are skipped, since reading them through reflection
		// throws.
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
		// The path is kept across Engine.Reset and restored before Statics, so the loads read what
		// the previous run saved.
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

	public static ResourceManager.ResourceType Type(string name, float start = 0, float max = 0, bool save = false)
	{
		return new ResourceManager.ResourceType { name = name, startAmount = start, max = max, saveValue = save };
	}

	// The start's GUI, store and managers (MenuScene.BuildGUI), the managers the splash keeps beside them, and the extra
	// resource types; fill adds the scene's objects in the same load, before their Awake.
	public static void Managers(System.Action fill = null, params ResourceManager.ResourceType[] extra)
	{
		Engine.Build(() => {
			MenuScene.BuildGUI();
			var go = new GameObject("KeptManagers");
			go.AddComponent<ZalvovexPool>();
			// Analytics stays disabled, as on the map.
			go.AddComponent<ZalvovexAnalytics>().enabled = false;
			// The extra types are added inside the same build as the managers.
			ResourceManager.Instance.resourceTypes.AddRange(extra);
			if (fill != null) fill();
		});
	}

	// The start's map scene: the GUI, store and HUD of the menus, the map and its player; with the splash's analytics.
	public static void Map(params ResourceManager.ResourceType[] extra)
	{
		Engine.RegisterScene("Map1", () => {
			MapScene.Build("Map1");
			new GameObject("KeptManagers").AddComponent<ZalvovexAnalytics>().enabled = false;
			ResourceManager.Instance.resourceTypes.AddRange(extra);
		});
		Engine.LoadFirst("Map1");
		// Three frames give the loaded map's objects time to start.
		Engine.Run(3);
	}

	// One of the start's items, by name.
	public static Item Find(string name)
	{
		return Item.allItems.Find(i => i.itemName == name);
	}

	public static T HUD<T>(string name) where T : Component
	{
		// Transform.Find takes a path, so nested names like "BombTutorial/BombHint" work.
		return Menu(MenuManager.Menu.HUD).transform.Find(name).GetComponent<T>();
	}

	public static GameObject Menu(MenuManager.Menu menu)
	{
		return MenuManager.Instance.menus.Find(m => m.menu == menu).GUIObject;
	}

	// The item button the store shows for an item.
	public static NGUIItemSelectButton ButtonFor(Item item)
	{
		// Null when no store button shows the item. The tests rely on this for items the store
		// hides.
		foreach (NGUIItemSelectButton b in Object.FindObjectsOfType<NGUIItemSelectButton>())
			if (b.currentItem == item) return b;
		return null;
	}

	public static void Tap(Component button)
	{
		UICamera.Touch(button.gameObject);
		// Two frames so the touch's effects are visible to the next assert.
		Engine.Run(2);
	}

	public static void Open(MenuManager.Menu menu)
	{
		Engine.Step();
		MenuManager.Instance.ChangeMenu(menu, true);
		Engine.Run(2);
	}
}
