// The menus scene, built in code: the GUI (one object per MenuManager.Menu) and the managers every scene holds.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds scene objects in code through small helpers. UI names an object, sets its layer and
/// parent; Sprite, Label and Button add NGUI parts on top of it; Asset and Engine.Prefab make
/// templates outside the scene. The static atlas, font, shelves and items are state shared between
/// the helpers, so the order of calls in BuildGUI and GUI matters.
/// </summary>
public static class MenuScene
{
	/// <summary>
	/// Every object that UI creates is put on this layer, including templates and assets.
	/// </summary>
	public const int UILayer = NTDSettings.PhysicsValues.GUIBit;

	/// <summary>
	/// Set by BuildGUI and read by Sprite, Label, Star, ShopItem and the selectable buttons; a
	/// helper run before BuildGUI would pass null.
	/// </summary>
	static UIAtlas atlas;
	static UIFont font;
	static Transform[] shelves;	// the store's categories' items: ITEMS, OUTFITS, GEMS
	/// <summary>
	/// Set by Items and read afterwards: noAds by MainMenu, rush by HUD, and bag by the button GUI
	/// adds last.
	/// </summary>
	static Item rush, noAds, bag;

	// The menus scene ("Menu", loaded after the splash): the GUI and managers, and a main camera; no map.
	public static void Build()
	{
		BuildGUI();
		GameObject camera = new GameObject("Main Camera");
		// The MainCamera tag lets Camera.main find this camera.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 10, -10);
	}

	// The GUI and managers that every scene holds (the map scene adds its map to these).
	public static void BuildGUI()
	{
		// The atlas starts with the fixed sprite names below. ShopItem later adds one icon sprite
		// per item to this same atlas.
		atlas = Asset(Atlas);
		font = Asset(() => new GameObject("MenuFont").AddComponent<UIFont>());
		// Managers must run before GUI: GUI looks up the NTDSettings made here with
		// FindObjectOfType, and HUD looks up ZalvovexInput the same way.
		Managers();
		GUI();
	}

	static UIAtlas Atlas()
	{
		UIAtlas a = new GameObject("MenuAtlas").AddComponent<UIAtlas>();
		foreach (string name in new[] { "button", "button_green", "star_on", "star_off", "gem", "gate_star", "gate_gem",
			"gate_open", "connector", "ground", "slider", "toggle_on", "toggle_off", "orc_head", "sgt dialog" })
		{
			// Every fixed sprite gets the same 200x60 rect, with the inner rect equal to the outer
			// one.
			a.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0, 0, 200, 60), inner = new Rect(0, 0, 200, 60) });
		}
		return a;
	}

	static void Managers()
	{
		GameObject settings = new GameObject("Settings");
		NTDSettings s = settings.AddComponent<NTDSettings>();
		// Persistence is an asset, not a scene object; settings only hold a reference to it.
		s.persistentObj = Asset(() => new GameObject("Persistence").AddComponent<Persistence>());
		// The key is a template made by Engine.Prefab. UI with a null parent leaves it without a
		// parent.
		s.buttonKey = Engine.Prefab(() =>
		{
			GameObject key = UI("ButtonKey", null);
			key.AddComponent<NGUIInputButtonSprite>().GetComponent<UILabel>().font = font;
			return key;
		});
		s.font = font;
		// Both volumes start at full, 1.
		s.buttonSoundVolume = 1;
		s.bgMusicVolume = 1;
		// Movement settings: speed 3, radius 0.3, slopes up to 45 degrees, and slide speed 1 on
		// steeper ones.
		s.playerSettings = new NTDSettings.PlayerSettings { playerSpeed = 3, playerRadius = 0.3f, maxMovementSlope = 45, playerSlopeSlideSpeed = 1 };
		// Tower trajectories are drawn with 10 segments; the seeker and export settings keep their
		// defaults.
		s.towerSettings = new NTDSettings.TowerSettings { trajectorySegmentsCount = 10 };
		s.seekerSettings = new NTDSettings.SeekerSettings();
		s.exportSettings = new NTDSettings.ExportSettings();

		// Every global manager sits as a component on this one object, so they are created
		// together.
		GameObject managers = new GameObject("SceneManagers");
		managers.AddComponent<ZalvovexInput>();
		managers.AddComponent<Vibrator>();
		managers.AddComponent<VolumeManager>();
		managers.AddComponent<RewardManager>();
		managers.AddComponent<PlayerStatisticsManager>();
		managers.AddComponent<MusicManager>();
		managers.AddComponent<AdManager>();
		AppRatingManager rating = managers.AddComponent<AppRatingManager>();
		rating.androidMarketURL = "market://details?id=ntd";
		rating.itunesURL = "itms-apps://itunes.apple.com/app/ntd";
		managers.AddComponent<GlobalIAPManager>();
		managers.AddComponent<GlobalInterstitialManager>();
		managers.AddComponent<GlobalBannerManager>();
		managers.AddComponent<ZalvovexFacebookManager>();
		// Outfits falls back to a plain green material from MapScene.Mat.
		managers.AddComponent<Outfits>().defaultOutfitMaterial = MapScene.Mat(Color.green);

		ResourceManager resources = managers.AddComponent<ResourceManager>();
		// Only Gold and Gem pass true for saveValue. The resistances run from 0 to a max of 100.
		// HP starts full at 100 of 100. Stamina is the only entry with regeneration: 2 per unit of
		// regenRate while it is below its max of 100.
		resources.resourceTypes = new List<ResourceManager.ResourceType>
		{
			Resource(ResourceManager.ResourceType.INVALID, 0, 0, false),
			Resource(ResourceManager.ResourceType.HP, 100, 100, false),
			Resource(ResourceManager.ResourceType.Gold, 0, 0, true),
			Resource(ResourceManager.ResourceType.Gem, 0, 0, true),
			Resource(ResourceManager.ResourceType.Tutorial, 0, 0, false),
			Resource(ResourceManager.ResourceType.GoldMultiplier, 0, 0, false),
			Resource(ResourceManager.ResourceType.RunSpeedMultiplier, 0, 0, false),
			Resource(ResourceManager.ResourceType.GenericResistance, 0, 100, false),
			Resource(ResourceManager.ResourceType.BaseResistance, 0, 100, false),
			Resource(ResourceManager.ResourceType.FireResistance, 0, 100, false),
			Resource(ResourceManager.ResourceType.EarthResistance, 0, 100, false),
			Resource(ResourceManager.ResourceType.IceResistance, 0, 100, false),
			Resource(ResourceManager.ResourceType.GasResistance, 0, 100, false),
			Resource("LooterRadius", 0, 0, false),
			new ResourceManager.ResourceType { name = "stamina", startAmount = 100, max = 100, regenRate = 2, regenIfNotMaxed = true },
		};
		// These lines address entries by position (1 HP, 2 Gold, 3 Gem), so an entry added before
		// them would shift which one gets each pretty name.
		resources.resourceTypes[1].prettyName = "#hp";
		resources.resourceTypes[2].prettyName = "#gold";
		resources.resourceTypes[3].prettyName = "#gem";

		MapManager maps = managers.AddComponent<MapManager>();
		// The scene that Build makes is named Menu; it is the one listed here.
		maps.EmptyScenes = new List<string> { "Menu" };
		// The third entry has no scene, only gate prices of 4 stars and 5 gems. Map3 names the
		// intro comic, which Comics.Add stores under Resources as Comics/intro.
		maps.maps = new List<MapManager.MapInfo>
		{
			new MapManager.MapInfo("Map1"),
			new MapManager.MapInfo("Map2"),
			new MapManager.MapInfo(null) { gateStarCount = 4, gateGemCount = 5 },
			new MapManager.MapInfo("Map3") { comicName = "intro" },
		};
		// The thresholds rise in steps of 3 stars: 3 stars give 1 gem, 6 give 2 and 9 give 3.
		maps.starsToGems = new List<MapManager.StarToGem>
		{
			new MapManager.StarToGem { starCount = 3, gemCount = 1 },
			new MapManager.StarToGem { starCount = 6, gemCount = 2 },
			new MapManager.StarToGem { starCount = 9, gemCount = 3 },
		};

		AboutAndHelpManager help = managers.AddComponent<AboutAndHelpManager>();
		// In C# "\\n" is a backslash followed by n inside the string, not a newline character;
		// "#version" is left in the text as written.
		help.aboutTexts = new List<string> { "NTD version #version\\nMade by the NTD team.", "Thanks for playing!" };
		help.tipPrefixes = new List<string> { "Tip:", "Did you know?" };
		// The last two tips carry touchOnly and keyOnly, so each names one way of moving.
		help.helpTips = new List<AboutAndHelpManager.HelpTip>
		{
			new AboutAndHelpManager.HelpTip { text = "Orcs follow you: lead them past the towers." },
			new AboutAndHelpManager.HelpTip { text = "Collect the hidden #gem on every map." },
			new AboutAndHelpManager.HelpTip { text = "Finish a map quickly for a time #star." },
			new AboutAndHelpManager.HelpTip { text = "Swipe on the pad to move.", touchOnly = true },
			new AboutAndHelpManager.HelpTip { text = "Move with the arrow keys.", keyOnly = true },
		};
	}

	static ResourceManager.ResourceType Resource(string name, float start, float max, bool save)
	{
		// Regeneration fields are left unset here; only the stamina entry, built directly above,
		// sets them.
		return new ResourceManager.ResourceType { name = name, startAmount = start, max = max, saveValue = save };
	}

	static void GUI()
	{
		// The root carries the panel and the button group manager. Every menu and shared widget
		// below is parented to it.
		GameObject root = UI("UI Root", null);
		root.AddComponent<UIPanel>();
		root.AddComponent<NGUIButtonGroupManager>();
		GameObject cam = UI("UICamera", root.transform);
		// The UI camera is orthographic and is a child of the root.
		cam.AddComponent<Camera>().orthographic = true;
		cam.AddComponent<UICamera>();
		// This relies on Managers having made NTDSettings; if it had not, settings would be null
		// and the next line would throw.
		NTDSettings settings = Object.FindObjectOfType(typeof(NTDSettings)) as NTDSettings;
		settings.dynamicGUIElementsBack = UI("DynamicGUIBack", root.transform);
		settings.dynamicGUIElementsFront = UI("DynamicGUIFront", root.transform);
		// The floating text template is made through Engine.Prefab, so it starts with no parent
		// and uses the shared font.
		UI("FloatingTexts", root.transform).AddComponent<NGUIFloatingTextManager>().floatingTextPrefab = Engine.Prefab(() =>
		{
			GameObject label = UI("FloatingText", null);
			label.AddComponent<UILabel>().font = font;
			return label;
		});

		// Both backgrounds use the ground sprite; the black flag alone tells the second one apart.
		Sprite("GrayGround", root.transform, "ground").gameObject.AddComponent<NGUIMenuGrayGround>();
		Sprite("BlackGround", root.transform, "ground").gameObject.AddComponent<NGUIMenuGrayGround>().black = true;
		// The back button sits directly on the root with priority 0, outside the button group.
		Button("BackButton", root.transform, "BACK", new Vector3(-400, 250), false, 0).gameObject.AddComponent<NGUIMenuBackButton>();

		// Items must run before the menu list: MainMenu reads noAds, HUD reads rush and
		// shelves[0], and Store reads shelves.
		Items();
		MenuManager menu = new GameObject("MenuManager").AddComponent<MenuManager>();
		// Each MenuManager.Menu value is paired with the GUI object its builder returns, one entry
		// per menu.
		menu.menus = new List<MenuManager.MenuType>
		{
			Menu(MenuManager.Menu.MainMenu, MainMenu(root.transform)),
			Menu(MenuManager.Menu.Episodes, Episodes(root.transform)),
			Menu(MenuManager.Menu.HUD, HUD(root.transform)),
			Menu(MenuManager.Menu.Pause, Pause(root.transform)),
			Menu(MenuManager.Menu.Store, Store(root.transform)),
			Menu(MenuManager.Menu.PopUp, PopUp(root.transform)),
			Menu(MenuManager.Menu.Comic, Comic(root.transform)),
			Menu(MenuManager.Menu.EndOfMap, EndOfMap(root.transform)),
			Menu(MenuManager.Menu.Promo, Promo(root.transform)),
			Menu(MenuManager.Menu.Options, Options(root.transform)),
		};
		// Every menu GUI starts inactive.
		foreach (MenuManager.MenuType m in menu.menus) m.GUIObject.SetActive(false);
		// the bag's own button (B), on the root so that the store shows it too: on a map it opens the store and closes it
		Caller("BagButton", root.transform, new Vector3(400, -80), ZalvovexInput.GenericKey.B4).item = bag;
	}

	static MenuManager.MenuType Menu(MenuManager.Menu menu, GameObject gui)
	{
		// A plain pairing of the enum value and its GUI object.
		return new MenuManager.MenuType { menu = menu, GUIObject = gui };
	}

	static GameObject MainMenu(Transform root)
	{
		GameObject main = UI("MainMenu", root);
		Label("GameTitle", main.transform, "NTD", new Vector3(0, 250));
		// The grouped buttons on the main menu count down in priority: 10, 9, 8, 7 down the
		// column, and 2, 1, 0 along the bottom row.
		Button("PlayButton", main.transform, "Play!", new Vector3(0, 120), true, 10).gameObject.AddComponent<NGUIStartOrContinueButton>();
		Changer("EpisodesButton", main.transform, "MAPS", new Vector3(0, 50), MenuManager.Menu.Episodes, 9);
		Changer("StoreButton", main.transform, "STASH", new Vector3(0, -20), MenuManager.Menu.Store, 8);
		Changer("OptionsButton", main.transform, "OPTIONS", new Vector3(0, -90), MenuManager.Menu.Options, 7);
		Button("AboutButton", main.transform, "ABOUT", new Vector3(-300, -250), true, 2).gameObject.AddComponent<NGUIDisplayAboutOrHelp>();
		Button("HelpButton", main.transform, "HELP", new Vector3(-100, -250), true, 1).gameObject.AddComponent<NGUIDisplayAboutOrHelp>().about = false;
		Button("QuitButton", main.transform, "QUIT", new Vector3(300, -250), true, 0).gameObject.AddComponent<NGUIQuitButton>();

		// Made with empty text and outside the group. The buy component is then given the button's
		// own checker and label by hand, and the No ads item from Items.
		NGUISingleItemBuyButton single = Button("NoAdsButton", main.transform, "", new Vector3(300, -180), false, 0).gameObject.AddComponent<NGUISingleItemBuyButton>();
		single.button = single.GetComponent<NGUIButtonChecker>();
		single.label = single.GetComponentInChildren<UILabel>();
		single.item = noAds;

		GameObject promo = UI("Promo", main.transform);
		// The promo button lives inside a Promo holder that carries NGUIPromoButton; it sits at
		// (100,-250), between Help and Quit.
		promo.AddComponent<NGUIPromoButton>().button = Button("PromoButton", promo.transform, "PROMO CODE", new Vector3(100, -250), true, 0);

		GameObject motd = UI("MessageOfTheDay", main.transform);
		// The message holder carries GameVarName next to NGUIMOTD; its label starts empty under
		// the menu buttons.
		motd.AddComponent<GameVarName>();
		NGUIMOTD motdText = motd.AddComponent<NGUIMOTD>();
		motdText.label = Label("MessageOfTheDayText", motd.transform, "", new Vector3(0, -180));
		motdText.text = ""; // a scene holds a serialized string as "", so a game variable can fill it
		return main;
	}

	static GameObject Episodes(Transform root)
	{
		GameObject episodes = UI("Episodes", root);
		Label("EpisodesTitle", episodes.transform, "MAPS", new Vector3(0, 250));
		// The star counter label starts empty, at the top right beside the title.
		Label("StarCounter", episodes.transform, "", new Vector3(300, 250)).gameObject.AddComponent<NGUILevelsStarCounter>();

		GameObject screen = UI("LevelsScreen", episodes.transform);
		NGUIDragableLevelsScreen drag = screen.AddComponent<NGUIDragableLevelsScreen>();
		drag.leftMarker = UI("LeftMarker", screen.transform);
		// The drag markers sit at x = -450 and x = 450, either side of the buttons.
		drag.leftMarker.transform.localPosition = new Vector3(-450, 0);
		drag.rightMarker = UI("RightMarker", screen.transform);
		drag.rightMarker.transform.localPosition = new Vector3(450, 0);
		GameObject buttons = UI("MapButtons", screen.transform);
		drag.buttons = buttons;
		// The buttons holder is both the drag's buttons and its only moveObjects entry.
		drag.moveObjects = new[] { buttons };
		// This 1000x500 collider covers the screen area that receives drags.
		screen.AddComponent<BoxCollider>().size = new Vector3(1000, 500, 1);

		NGUIMapButtons mapButtons = buttons.AddComponent<NGUIMapButtons>();
		mapButtons.connector = Engine.Prefab(() => Sprite("Connector", null, "connector").gameObject);
		mapButtons.buttons = new List<NGUIMapButton>();
		// Five slots at x = -400 + 200*(i-1) that zigzag in y by 60*(i%2): slot 1 at (-400,60),
		// slot 2 at (-200,0), and slot 5 at (400,60).
		for (int i = 1; i <= 5; i++)
		{
			mapButtons.buttons.Add(MapSlot(i, buttons.transform, new Vector3(-400 + 200 * (i - 1), 60 * (i % 2))));
		}
		return episodes;
	}

	// One map select slot: a map button with its number, gem and stars, or a gate (star, gem or open) with its price.
	static NGUIMapButton MapSlot(int i, Transform parent, Vector3 position)
	{
		GameObject slot = UI("MapSlot" + i, parent);
		slot.transform.localPosition = position;
		NGUIMapButton b = slot.AddComponent<NGUIMapButton>();

		b.map = UI("Map" + i, slot.transform);
		// Priority 10 - i gives slot 1 priority 9 and slot 5 priority 5. The button's label, found
		// next, becomes the map counter.
		b.mapButton = Button("MapButton" + i, b.map.transform, "", Vector3.zero, true, 10 - i);
		b.mapCounter = b.mapButton.GetComponentInChildren<UILabel>();
		b.gem = Sprite("MapGem" + i, b.map.transform, "gem");
		b.stars = new List<GameObject>();
		// All three stars are made with the star_on sprite.
		for (int s = 1; s <= 3; s++) b.stars.Add(Sprite("MapStar" + i + "_" + s, b.map.transform, "star_on").gameObject);

		b.gate = UI("Gate" + i, slot.transform);
		// The gate button has null text, so it gets no label; its three gate sprites are parented
		// to it, and the price label sits 50 below.
		b.gateButton = Button("GateButton" + i, b.gate.transform, null, Vector3.zero, true, 10 - i);
		b.starGate = Sprite("StarGate" + i, b.gateButton.transform, "gate_star").gameObject;
		b.gemGate = Sprite("GemGate" + i, b.gateButton.transform, "gate_gem").gameObject;
		b.openGate = Sprite("OpenGate" + i, b.gateButton.transform, "gate_open").gameObject;
		b.label = Label("GatePrice" + i, b.gate.transform, "", new Vector3(0, -50));
		return b;
	}

	static GameObject HUD(Transform root)
	{
		GameObject hud = UI("HUD", root);
		// Changer returns the changer component; GetComponent then reaches the NGUIButtonChecker
		// that Button added, so the key can be set to A2.
		Changer("PauseButton", hud.transform, "II", new Vector3(400, 250), MenuManager.Menu.Pause, 0).GetComponent<NGUIButtonChecker>().key = ZalvovexInput.GenericKey.A2;
		// the touch pad at the bottom left, which the input reads; the inverted controls swap it to the right
		GameObject pad = UI("TouchPad", hud.transform);
		pad.AddComponent<UIAnchor>().side = UIAnchor.Side.BottomLeft;
		// The pad's 300x300 collider takes touches, anchored at the bottom left.
		pad.AddComponent<BoxCollider>().size = new Vector3(300, 300, 1);
		NGUITouchPad touchPad = pad.AddComponent<NGUITouchPad>();
		touchPad.background = Sprite("TouchPadBg", pad.transform, "button").gameObject;
		// Background and marker both use the button sprite.
		touchPad.marker = Sprite("TouchPadMarker", pad.transform, "button").gameObject;
		(Object.FindObjectOfType(typeof(ZalvovexInput)) as ZalvovexInput).touchPad = touchPad;
		root.gameObject.AddComponent<NGUIInvertedControls>();	// on the root, always active: a profile reset reaches it

		// the item slot (C): a tap uses its item, a hold chooses another (from the buttons on a touch screen, else with the arrows)
		NGUIItemCaller slot = Caller("ItemSlot", hud.transform, new Vector3(400, -200), ZalvovexInput.GenericKey.B2);
		slot.assignable = true;
		// The tutorial level for the slot is set to 0.
		slot.oneTimeTutorialLevel = 0;
		slot.countLabel = Label("ItemSlotCount", slot.transform, "", new Vector3(40, -40));
		// The console hint is a label 80 above the slot, kept as a GameObject.
		slot.consoleAssignText = Label("ItemSlotHint", slot.transform, "Choose with the arrows, let go to equip", new Vector3(0, 80)).gameObject;
		// the slot's choice, hidden until it is used; on the root, as every item caller (the bag's too) reaches it when it starts
		NGUIAssignableItemButtons assign = UI("AssignableItems", root).AddComponent<NGUIAssignableItemButtons>();
		// This needs Items to have filled shelves[0]. Shelf 0 holds five Item components (Potion,
		// Whistle, Bomb, Ring and Bag, Bag included even though the shop hides it). Their places
		// stack up 110 apart from y = -80: -80, 30, 140, 250 and 360.
		assign.itemsHolder = shelves[0].gameObject;
		assign.itemButtons = new List<Transform>();
		foreach (Item item in shelves[0].GetComponentsInChildren<Item>())
		{
			GameObject place = UI("Assign" + item.itemName, assign.transform);
			place.transform.localPosition = new Vector3(400, -80 + 110 * assign.itemButtons.Count);
			assign.itemButtons.Add(place.transform);
		}
		assign.hint = Label("AssignHint", assign.transform, "Tap an item to put it in the slot", new Vector3(0, -100)).gameObject;
		// The template finds its background by the name Button gives it (name + "Bg"), so renaming
		// either side would break the Find.
		assign.itemButtonPrefab = Engine.Prefab(() =>
		{
			NGUIButtonChecker b = Button("AssignButton", null, "", Vector3.zero, false, 0);
			NGUIAssignableItemButton button = b.gameObject.AddComponent<NGUIAssignableItemButton>();
			button.sprite = b.transform.Find("AssignButtonBg").gameObject.AddComponent<NGUIChangeableSprite>();
			button.countLabel = b.GetComponentInChildren<UILabel>();
			return b.gameObject;
		});
		// The buff icon list holds a single sprite.
		hud.AddComponent<NGUIBuffIconManager>().icons = new List<UISprite> { Sprite("BuffIcon", hud.transform, "button") };
		UI("Auras", hud.transform).AddComponent<NGUIAuraManager>().auraTemplate = Engine.Prefab(() =>
		{
			UISprite aura = Sprite("Aura", null, "button");
			aura.gameObject.AddComponent<NGUIChangeableSprite>();
			// Each aura copy fades its alpha over 0.5 s.
			aura.gameObject.AddComponent<TweenAlpha>().duration = 0.5f;
			return aura.gameObject;
		});
		// The hint label is a child of the object that carries NGUIBombTutorialText, 150 above the
		// centre.
		Label("BombHint", UI("BombTutorial", hud.transform).AddComponent<NGUIBombTutorialText>().transform, "Aim with the arrows, X throws the bomb", new Vector3(0, 150));
		// the rush button (X): sprints while held, dodges on a tap, both for stamina
		Caller("RushButton", hud.transform, new Vector3(250, -200), ZalvovexInput.GenericKey.B1).item = rush;
		// Shows the stamina resource that the rush spends, just above the rush button.
		ResourceLabel("StaminaLabel", hud.transform, "stamina", new Vector3(250, -120));
		return hud;
	}

	static void ResourceLabel(string name, Transform parent, string resource, Vector3 position)
	{
		NGUIGoldLabel label = Label(name, parent, "", position).gameObject.AddComponent<NGUIGoldLabel>();
		label.resource = resource;
		// The prefix is the resource name and a space, for example "stamina ".
		label.prefix = resource + " ";
	}

	// A HUD button calling an item (NGUIItemCaller) from a touch or its key, showing the item's icon.
	static NGUIItemCaller Caller(string name, Transform parent, Vector3 position, ZalvovexInput.GenericKey key)
	{
		GameObject go = UI(name, parent);
		go.transform.localPosition = position;
		go.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
		// The caller's name doubles as its guid, so BagButton, ItemSlot and RushButton each get
		// their own.
		go.AddComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = name;
		NGUIItemCaller caller = go.AddComponent<NGUIItemCaller>();
		caller.callerKey = key;
		// The icon is a child sprite that NGUIChangeableSprite can swap.
		caller.sprite = Sprite(name + "Icon", go.transform, "button").gameObject.AddComponent<NGUIChangeableSprite>();
		return caller;
	}

	static GameObject Pause(Transform root)
	{
		GameObject pause = UI("Pause", root);
		Label("PauseTitle", pause.transform, "PAUSED", new Vector3(0, 250));
		// Resume goes back to the HUD menu; the pause buttons count down in priority from 10 to 6.
		Changer("ResumeButton", pause.transform, "RESUME", new Vector3(0, 120), MenuManager.Menu.HUD, 10);
		Button("RestartButton", pause.transform, "RESTART", new Vector3(0, 50), true, 9).gameObject.AddComponent<NGUIRestartMapButton>();
		Changer("PauseOptionsButton", pause.transform, "OPTIONS", new Vector3(0, -20), MenuManager.Menu.Options, 8);
		Changer("PauseStoreButton", pause.transform, "STASH", new Vector3(0, -90), MenuManager.Menu.Store, 7);
		NGUIMenuChangerButton quit = Changer("MainMenuButton", pause.transform, "MAIN MENU", new Vector3(0, -160), MenuManager.Menu.MainMenu, 6);
		// Only the main menu button asks before changing menus, using the question below.
		quit.askBefore = true;
		quit.question = "Leave the map? Your progress on it is lost.";
		return pause;
	}

	static GameObject Store(Transform root)
	{
		GameObject store = UI("Store", root);
		Label("StoreTitle", store.transform, "STASH", new Vector3(0, 250));
		// Gold and gem counters sit at the top right, using the same label helper as stamina.
		ResourceLabel("GoldLabel", store.transform, "gold", new Vector3(250, 250));
		ResourceLabel("GemLabel", store.transform, "gem", new Vector3(400, 250));
		GameObject area = UI("ItemSelectArea", store.transform);
		// The 600x400 collider covers the item list between the top marker at y 150 and the bottom
		// one at y -200.
		area.AddComponent<BoxCollider>().size = new Vector3(600, 400, 1);
		NGUIItemSelectArea select = area.AddComponent<NGUIItemSelectArea>();
		select.top = UI("ItemsTop", area.transform);
		select.top.transform.localPosition = new Vector3(0, 150);
		select.bottom = UI("ItemsBottom", area.transform);
		select.bottom.transform.localPosition = new Vector3(0, -200);
		select.categoryLeftKey = ZalvovexInput.GenericKey.B2;
		// B2 and B1 switch categories here; the HUD's item slot and rush caller use the same keys.
		select.categoryRightKey = ZalvovexInput.GenericKey.B1;
		// The row template is an asset, built once by ItemButton.
		select.itemButton = Asset(ItemButton);
		select.categories = new List<NGUIItemSelectArea.ShopCategory>();
		string[] names = { "ITEMS", "OUTFITS", "GEMS" };
		for (int i = 0; i < names.Length; i++)
		{
			// The tab name is built from the category name, for example "ITEMS" becomes "I" +
			// "tems" + "Tab" = "ItemsTab". A null bgSprite means no background sprite; the
			// selectable swaps button and button_green instead.
			NGUIButtonChecker tab = Button(names[i].Substring(0, 1) + names[i].Substring(1).ToLower() + "Tab", store.transform, names[i], new Vector3(-200 + 200 * i, 200), false, 0, null);
			NGUISelectableButton selectable = tab.gameObject.AddComponent<NGUISelectableButton>();
			selectable.atlas = atlas;
			selectable.spriteName = "button";
			selectable.selectedSpriteName = "button_green";
			// Tab i is tied to shelves[i], so the order of names here must match the order of
			// shelves in Items.
			select.categories.Add(new NGUIItemSelectArea.ShopCategory { button = tab, itemObject = shelves[i].gameObject });
		}
		Button("RestorePurchasesButton", store.transform, "RESTORE PURCHASES", new Vector3(300, -250), false, 0).gameObject.AddComponent<NGUIRestorePurchasesButton>();
		return store;
	}

	// The items (MapDataBase): one of each kind the shop sells, in its three categories, and the rush the HUD calls.
	static void Items()
	{
		GameObject items = new GameObject("Items");
		items.AddComponent<MapDataBase>();
		// The shelf order ITEMS, OUTFITS, GEMS is the index that Store, HUD and the helpers use.
		shelves = new[] { new GameObject("ITEMSItems").transform, new GameObject("OUTFITSItems").transform, new GameObject("GEMSItems").transform };
		foreach (Transform shelf in shelves) shelf.parent = items.transform;

		// Two level texts give the potion two level objects as children.
		Item potion = ShopItem<Item>(shelves[0], "Potion", 10, Item.Currency.Gold, "+20 resistance for 10 s", "+40 resistance for 10 s");
		potion.slot = Item.ItemSlot.Button;
		// Level i adds 20*(i+1): 20 resistance, then 40, each for 10 s, as the level texts say.
		for (int i = 0; i < potion.itemLevels.Count; i++)
		{
			ActiveAddResource buff = potion.itemLevels[i].levelObject.AddComponent<ActiveAddResource>();
			buff.resource = ResourceManager.ResourceType.GenericResistance;
			buff.amount = 20 * (i + 1);
			buff.timeout = 10;
			buff.addBuffIcon = true;
			buff.auraName = "Potion";
		}
		Item whistle = ShopItem<OrcWhistleItem>(shelves[0], "Whistle", 20, Item.Currency.Gold, "2 orcs follow you", "2 more when 1 follows", "2 more when 2 follow");
		whistle.slot = Item.ItemSlot.Button;
		// Each of the three whistle levels gets its own call to Orcontrol with argument 2.
		foreach (Item.ItemLevel level in whistle.itemLevels) PlayerCall(level.levelObject, "Orcontrol", 2);
		Item bomb = ShopItem<Item>(shelves[0], "Bomb", 15, Item.Currency.Gold);
		bomb.slot = Item.ItemSlot.Button;
		// The bomb has no levels, so its call is put on the item's own object.
		PlayerCall(bomb.gameObject, "Bomb", 2);
		// The tutorial level for the bomb is set to 41.
		bomb.gameObject.AddComponent<DisplayTutorialOnUse>().tutorialLevel = 41;
		Item ring = ShopItem<Item>(shelves[0], "Ring", 30, Item.Currency.Gold);
		ring.slot = Item.ItemSlot.Button;
		PassiveAddResource passive = ring.gameObject.AddComponent<PassiveAddResource>();
		passive.resource = "stamina";
		passive.amount = 50;
		// Unlike the potion's timed buff, the ring's bonus is passive and raises the stamina max
		// by 50.
		passive.increaseMax = true;
		// the bag: always had, not sold; from its button or the slot it opens the store and closes it again
		bag = ShopItem<Item>(shelves[0], "Bag", 0, Item.Currency.Gold);
		// Price 0, permanent and using no resource; displayInShop false keeps it out of the shop
		// while it stays on shelf 0.
		bag.slot = Item.ItemSlot.Button;
		bag.permanentItem = true;
		bag.usesResource = false;
		bag.displayInShop = false;
		bag.gameObject.AddComponent<ActiveOpenInventory>();

		Outfit("Hat", 10, Outfits.Slot.Head, Color.red);
		Outfit("Helmet", 20, Outfits.Slot.Head, new Color(0.5f, 0.5f, 0.5f));
		// Outfits go on shelf 1, each tinted by its own plain colour material.
		Outfit("Boots", 10, Outfits.Slot.Greaves, new Color(0.4f, 0.2f, 0.1f));

		// a pack of gems sold for USD through the billing plugin; its promo ID also lets a promo code grant it
		Item gems = Pack("10 gems", 0, Item.Currency.USD, ResourceManager.ResourceType.Gem, 10);
		// The guid ShopItem set from the name, "10 gems", is replaced so that it equals the
		// product's promo ID.
		gems.GetComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = "gems10";
		gems.iapProduct = new GlobalIAPProduct { promoID = "gems10", consumable = true, enabled = true, priceString = "$0.99" };
		// The gold pack costs 2 gems for 100 gold; it is not kept in a variable.
		Pack("Gold pack", 2, Item.Currency.Gem, ResourceManager.ResourceType.Gold, 100);
		Item doubler = ShopItem<Item>(shelves[2], "Gold doubler", 5, Item.Currency.Gem);
		// maxCount 1 caps the doubler at one purchase.
		doubler.maxCount = 1;
		doubler.gameObject.AddComponent<GoldDoublerOnBuy>();
		ShopItem<Item>(shelves[2], "Gem reset", 1, Item.Currency.Gem).gameObject.AddComponent<GemResetOnBuy>();
		// No ads costs 20 gold, can be bought once, and is the item the main menu's single buy
		// button shows.
		noAds = ShopItem<Item>(shelves[2], "No ads", 20, Item.Currency.Gold);
		noAds.maxCount = 1;
		noAds.inShopDescription = "No more ads";
		noAds.gameObject.AddComponent<DisableAdsOnBuy>();
		// the full game: hidden from the shop (UnlockFullGameOnBuy); the full version stays a build setting
		Item full = ShopItem<Item>(shelves[2], "Full game", 0, Item.Currency.USD);
		// The full game has a USD price string but no promo ID.
		full.iapProduct = new GlobalIAPProduct { enabled = true, priceString = "$4.99" };
		full.gameObject.AddComponent<UnlockFullGameOnBuy>();

		// Rush is parented to the items root, not to a shelf, so no store category lists it. Its
		// shopOrder is 4: the three shelves plus itself.
		rush = ShopItem<Item>(items.transform, "Rush", 0, Item.Currency.Gold);
		rush.permanentItem = true;
		rush.usesResource = false;
		// SprintOnHold draws on the same stamina resource that the HUD label shows.
		rush.gameObject.AddComponent<SprintOnHold>().resource = "stamina";
	}

	// An item as the store holds it: a guid, its price and icon, its levels (upgrades) as child objects; shown in the order made.
	static T ShopItem<T>(Transform shelf, string name, int price, Item.Currency currency, params string[] levels) where T : Item
	{
		GameObject go = UI(name, shelf);
		// The name doubles as the guid unless the caller replaces it, as the gem pack does.
		go.AddComponent<ZalvovexGuid>().zalvovexGUID.zalvovexGUID = name;
		T item = go.AddComponent<T>();
		item.itemName = name;
		item.price = price;
		item.currency = currency;
		// Counted after the new object is parented, so the first item on a shelf gets 1 and the
		// second gets 2.
		item.shopOrder = shelf.childCount;
		item.itemLevels = new List<Item.ItemLevel>();
		// Each level object is named after its description text and parented to the item.
		foreach (string level in levels) item.itemLevels.Add(new Item.ItemLevel { description = level, levelObject = UI(level, go.transform) });
		UISprite icon = go.AddComponent<UISprite>();
		icon.atlas = atlas;
		icon.spriteName = name;
		// A 60x60 atlas entry named after the item lets the icon's spriteName resolve in the
		// shared atlas.
		atlas.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0, 0, 60, 60), inner = new Rect(0, 0, 60, 60) });
		return item;
	}

	static void PlayerCall(GameObject on, string function, float arg)
	{
		CallPlayerFunction call = on.AddComponent<CallPlayerFunction>();
		// The function name and argument are stored on a CallPlayerFunction component on the given
		// object.
		call.functionName = function;
		call.arg = arg;
	}

	static void Outfit(string name, int price, Outfits.Slot slot, Color color)
	{
		Item outfit = ShopItem<Item>(shelves[1], name, price, Item.Currency.Gold);
		// Outfits use the Outfit item slot plus a body slot, and their material is tinted in the
		// given colour.
		outfit.slot = Item.ItemSlot.Outfit;
		outfit.outfitSlot = slot;
		outfit.outfitMaterial = MapScene.Mat(color);
	}

	// A pack of a resource (AddResourceOnBuy) in the GEMS category.
	static Item Pack(string name, int price, Item.Currency currency, string resource, int amount)
	{
		Item pack = ShopItem<Item>(shelves[2], name, price, currency);
		// The pack's buy adds amount of resource, for example 10 Gem or 100 Gold.
		AddResourceOnBuy add = pack.gameObject.AddComponent<AddResourceOnBuy>();
		add.resource = resource;
		add.amountToAdd = amount;
		return pack;
	}

	// The shop's item row (a prefab NGUIItemSelectArea copies once per item): name, count, icon, texts, buy/equip/upgrade.
	static NGUIItemSelectButton ItemButton()
	{
		// Null text and null bgSprite: the row gets a collider and checker but no label or
		// background sprite of its own.
		NGUIButtonChecker row = Button("ItemButton", null, null, Vector3.zero, false, 0, null);
		NGUIItemSelectButton b = row.gameObject.AddComponent<NGUIItemSelectButton>();
		GameObject bg = UI("ItemBackground", row.transform);
		// The background is scaled to 600x80, the width of the select area.
		bg.transform.localScale = new Vector3(600, 80, 1);
		NGUISelectableButton bgSelect = bg.AddComponent<NGUISelectableButton>();
		bgSelect.atlas = atlas;
		bgSelect.spriteName = "button";
		bgSelect.selectedSpriteName = "button_green";
		b.background = bg.GetComponent<UISprite>();
		b.icon = Sprite("ItemIcon", row.transform, "gem");
		b.icon.transform.localPosition = new Vector3(-250, 0);
		b.nameLabel = Label("ItemName", row.transform, "", new Vector3(-100, 20));
		b.ownedLabel = Label("ItemOwned", row.transform, "", new Vector3(200, 20));
		b.itemDescriptionLabel = Label("ItemDescription", row.transform, "", new Vector3(-100, -20));
		b.unlockLabel = Label("ItemUnlock", row.transform, "", new Vector3(-100, -40));
		b.separatorLabel = Label("ItemSeparator", row.transform, "", Vector3.zero);
		b.buyButton = Button("BuyButton", row.transform, "Buy", new Vector3(100, -60), false, 0);
		b.assignButton = Button("EquipButton", row.transform, "Equip", new Vector3(-100, -60), false, 0);
		b.upgradeButton = Button("UpgradeButton", row.transform, "Upgrade", new Vector3(300, -60), false, 0);
		b.upgradeLevels = new List<NGUISelectableButton>();
		// Three level stars in a row at x = 180, 210 and 240.
		for (int i = 1; i <= 3; i++) b.upgradeLevels.Add(Star("ItemLevel" + i, row.transform, new Vector3(150 + 30 * i, 0)));
		return b;
	}

	static GameObject PopUp(Transform root)
	{
		GameObject popup = UI("PopUp", root);
		NGUIPopupMenu p = popup.AddComponent<NGUIPopupMenu>();
		p.title = Label("PopupTitle", popup.transform, "", new Vector3(0, 150));
		p.mainText = Label("PopupText", popup.transform, "", new Vector3(0, 50));
		p.inputLabel = Label("PopupInput", popup.transform, "", new Vector3(0, -20));
		p.cancelButton = PopupButton("PopupCancel", popup.transform, new Vector3(-150, -120));
		p.yesButton = PopupButton("PopupYes", popup.transform, new Vector3(150, -120));
		// Cancel, yes and ok sit on one line, with ok centred between the other two.
		p.okButton = PopupButton("PopupOk", popup.transform, new Vector3(0, -120));
		GameObject talker = UI("PopupTalker", popup.transform);
		talker.transform.localPosition = new Vector3(-300, 50);
		// The talker head is a 120x120 sprite to the left of the text.
		talker.transform.localScale = new Vector3(120, 120, 1);
		talker.AddComponent<UISprite>().atlas = atlas;
		p.talkerHead = talker.AddComponent<NGUIChangeableSprite>();
		return popup;
	}

	static NGUIButtonChecker PopupButton(string name, Transform parent, Vector3 position)
	{
		// Cancel gets priority 0 and every other popup button gets 1.
		NGUIButtonChecker b = Button(name, parent, "", position, true, name == "PopupCancel" ? 0 : 1);
		// The background is found by the name Button gives it.
		b.transform.Find(name + "Bg").gameObject.AddComponent<NGUIChangeableSprite>();
		return b;
	}

	static GameObject Comic(Transform root)
	{
		GameObject comic = UI("Comic", root);
		comic.AddComponent<UIPanel>();
		NGUIComicStrip strip = comic.AddComponent<NGUIComicStrip>();
		GameObject texture = UI("ComicTexture", comic.transform);
		// 960x474 is half of the 1920x948 size that Comics.Png writes into the strip images.
		texture.transform.localScale = new Vector3(960, 474, 1);
		strip.texture = texture.AddComponent<UITexture>();
		strip.label = Label("ComicText", comic.transform, "", new Vector3(0, -250));
		strip.button = Button("ComicNextButton", comic.transform, "NEXT", new Vector3(400, -250), false, 0);
		// A1 also turns the page.
		strip.button.key = ZalvovexInput.GenericKey.A1;
		// The page sound is a single AudioClip named comic_page.
		strip.sounds = new[] { new AudioClip { name = "comic_page" } };
		return comic;
	}

	static GameObject EndOfMap(Transform root)
	{
		GameObject end = UI("EndOfMap", root);
		NGUIEndOfMapPopup popup = end.AddComponent<NGUIEndOfMapPopup>();
		Label("EndOfMapTitle", end.transform, "MAP CLEARED", new Vector3(0, 250));
		popup.currentTime = Label("EndTime", end.transform, "", new Vector3(-100, 150));
		popup.requiredTime = Label("EndRequiredTime", end.transform, "", new Vector3(100, 150));
		// Three stars at x = -150, 0 and 150 for death, time and gem.
		popup.deathStar = Star("DeathStar", end.transform, new Vector3(-150, 50));
		popup.timeStar = Star("TimeStar", end.transform, new Vector3(0, 50));
		popup.gemStar = Star("GemStar", end.transform, new Vector3(150, 50));
		popup.restartButton = Button("EndRestartButton", end.transform, "RESTART", new Vector3(-150, -120), true, 0);
		// Restart and next sit side by side, with next given the higher priority, 1.
		popup.nextButton = Button("EndNextButton", end.transform, "NEXT", new Vector3(150, -120), true, 1);
		return end;
	}

	static NGUISelectableButton Star(string name, Transform parent, Vector3 position)
	{
		GameObject star = UI(name, parent);
		star.transform.localPosition = position;
		// Each star is scaled to 80x80 and starts on star_off, switching to star_on when selected.
		star.transform.localScale = new Vector3(80, 80, 1);
		NGUISelectableButton b = star.AddComponent<NGUISelectableButton>();
		b.atlas = atlas;
		b.spriteName = "star_off";
		b.selectedSpriteName = "star_on";
		return b;
	}

	static GameObject Promo(Transform root)
	{
		GameObject promo = UI("PromoMenu", root);
		Label("PromoTitle", promo.transform, "ENTER PROMO CODE", new Vector3(0, 200));
		NGUIPromoInput input = promo.AddComponent<NGUIPromoInput>();
		input.label = Label("PromoCodeInput", promo.transform, "", new Vector3(0, 50));
		// Back and ok sit side by side, with ok given the higher priority, 1.
		input.backButton = Button("PromoBack", promo.transform, "BACK", new Vector3(-150, -120), true, 0);
		input.okButton = Button("PromoOk", promo.transform, "OK", new Vector3(150, -120), true, 1);
		return promo;
	}

	static GameObject Options(Transform root)
	{
		GameObject options = UI("Options", root);
		Label("OptionsTitle", options.transform, "OPTIONS", new Vector3(0, 250));

		GameObject slider = UI("VolumeSlider", options.transform);
		slider.transform.localPosition = new Vector3(0, 150);
		// The slider's 300x40 collider takes the drag; UISlider and NGUIVolumeSlider share the
		// object.
		slider.AddComponent<BoxCollider>().size = new Vector3(300, 40, 1);
		slider.AddComponent<UISlider>();
		slider.AddComponent<NGUIVolumeSlider>();

		Toggle("MusicToggle", options.transform, new Vector3(-150, 70), true);
		Toggle("SoundToggle", options.transform, new Vector3(150, 70), false);
		Button("SwapControlsButton", options.transform, "SWAP CONTROLS", new Vector3(0, 0), true, 8).gameObject.AddComponent<NGUIInvertedControlsButton>();
		Button("ResetTutorialsButton", options.transform, "RESET TUTORIALS", new Vector3(0, -70), true, 7).gameObject.AddComponent<NGUIResetTutorialsButton>();
		// The three grouped option buttons count down in priority from 8 to 6.
		Button("ResetProfileButton", options.transform, "RESET PROFILE", new Vector3(0, -140), true, 6).gameObject.AddComponent<NGUIResetProfileButton>();
		return options;
	}

	static void Toggle(string name, Transform parent, Vector3 position, bool music)
	{
		// The music toggle gets priority 10 and the sound toggle 9; a null bgSprite means no
		// background sprite.
		NGUIButtonChecker b = Button(name, parent, "", position, true, music ? 10 : 9, null);
		NGUISelectableButton selectable = b.gameObject.AddComponent<NGUISelectableButton>();
		selectable.atlas = atlas;
		selectable.spriteName = "toggle_on";
		// The selected look is toggle_off, so a selected toggle shows the off sprite.
		selectable.selectedSpriteName = "toggle_off";
		NGUIMusicToggleButton toggle = b.gameObject.AddComponent<NGUIMusicToggleButton>();
		toggle.sbutton = selectable;
		toggle.label = b.GetComponentInChildren<UILabel>();
		// The same component serves both toggles; the music flag alone tells them apart.
		toggle.music = music;
	}

	static NGUIMenuChangerButton Changer(string name, Transform parent, string text, Vector3 position, MenuManager.Menu target, int priority)
	{
		// A grouped button whose changer switches to the target menu.
		NGUIMenuChangerButton changer = Button(name, parent, text, position, true, priority).gameObject.AddComponent<NGUIMenuChangerButton>();
		changer.targetMenu = target;
		return changer;
	}

	// A touchable NGUI button: collider, UIButton and NGUIButtonChecker, a background sprite and (unless text is null) a label.
	static NGUIButtonChecker Button(string name, Transform parent, string text, Vector3 position, bool inGroup, int priority, string bgSprite = "button")
	{
		GameObject go = UI(name, parent);
		go.transform.localPosition = position;
		go.AddComponent<BoxCollider>().size = new Vector3(200, 60, 1);
		UIButton button = go.AddComponent<UIButton>();
		// The tween target is the button itself, or its background sprite when there is one.
		button.tweenTarget = go;
		if (bgSprite != null)
		{
			UISprite bg = Sprite(name + "Bg", go.transform, bgSprite);
			// The 200x60 background matches the collider.
			bg.transform.localScale = new Vector3(200, 60, 1);
			button.tweenTarget = bg.gameObject;
		}
		// The label is named after the button with "Label" added and is centred on it.
		if (text != null) Label(name + "Label", go.transform, text, Vector3.zero);
		NGUIButtonChecker checker = go.AddComponent<NGUIButtonChecker>();
		checker.inButtonGroup = inGroup;
		// The priority is only set here; callers pick it per menu.
		checker.priorityInGroup = priority;
		return checker;
	}

	static UILabel Label(string name, Transform parent, string text, Vector3 position)
	{
		UILabel label = UI(name, parent).AddComponent<UILabel>();
		label.transform.localPosition = position;
		label.font = font;
		// The text is set after the font.
		label.text = text;
		return label;
	}

	static UISprite Sprite(string name, Transform parent, string sprite)
	{
		UISprite s = UI(name, parent).AddComponent<UISprite>();
		s.atlas = atlas;
		// Sprites read the shared atlas, so BuildGUI must have set it.
		s.spriteName = sprite;
		return s;
	}

	// A component on an asset (a prefab): not in the scene, only copied by Instantiate.
	static T Asset<T>(System.Func<T> build) where T : Component
	{
		T asset = null;
		// The builder stores the component in asset as a side effect, and asset is read after the
		// call. This only works because Engine.Prefab runs the builder before it returns.
		Engine.Prefab(() => (asset = build()).gameObject);
		return asset;
	}

	static GameObject UI(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.layer = UILayer;
		// A null parent leaves the object at the scene root, as the templates and the UI Root are.
		if (parent != null) go.transform.parent = parent;
		return go;
	}
}
