using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PlayerTests
{
	PlayerMover player;

	public PlayerTests()
	{
		World.Reset();
		Checkpoint.Reset();
		Engine.RegisterScene("Map1", Level);
		Engine.RegisterScene("Map3", Level);
	}

	// A map scene as the start builds it (menus GUI, managers, map, player), with the player's death handling,
	// the analytics the splash leaves behind, and a stamina resource for the rush item.
	static void Level()
	{
		MenuScene.Build();
		var resources = GameObject.Find("SceneManagers").GetComponent<ResourceManager>();
		foreach (string name in new[] { "LooterRadius", "stamina" })
			resources.resourceTypes.Add(new ResourceManager.ResourceType { name = name, max = 100 });
		MapScene.BuildManagersUntilGUI();
		MapScene.BuildMap(Application.loadedLevelName);
		new GameObject("Analytics").AddComponent<ZalvovexAnalytics>();
		var player = GameObject.Find("Player");
		player.GetComponent<PlayerMover>().dodgeTime = 0.2f;
		player.AddComponent<PlayerDeathHandler>().playerAnimator = player.GetComponent<PlayerMover>().playerAnim;
		player.GetComponent<PlayerDeathHandler>().resourceToReset = "tutorial";
		player.AddComponent<PlayerDeathReporter>();
		player.AddComponent<Blinkable>();
	}

	void Load(string map)
	{
		Engine.LoadFirst(map);
		player = PlayerMover.Instance;
		Engine.Run(3);
	}

	// The rush item with its sprint script and the HUD button calling it from the X key.
	static NGUIItemCaller RushButton()
	{
		NGUIItemCaller caller = null;
		Engine.Build(() => {
			var assign = new GameObject("Assignable Items").AddComponent<NGUIAssignableItemButtons>();
			assign.itemsHolder = new GameObject("Items");
			assign.itemButtons = new List<Transform>();
			var item = new GameObject("Rush").AddComponent<Item>();
			item.itemName = "Rush";
			item.permanentItem = true;
			item.itemLevels = new List<Item.ItemLevel>();
			var sprint = item.gameObject.AddComponent<SprintOnHold>();
			sprint.resource = "stamina";
			var button = new GameObject("Rush Button");
			caller = button.AddComponent<NGUIItemCaller>();
			caller.item = item;
			caller.callerKey = ShmInput.GenericKey.B1;
		});
		return caller;
	}

	static float X(Component c) { return TileBase.WorldToLocal(c.transform.position).x; }

	[Fact]
	public void J15_HoldingTheRushKeySprintsAndUsesStaminaATapDodges()
	{
		Load("Map1");
		RushButton();
		ResourceManager.Instance.SetResource("stamina", 100);
		Engine.Run(3);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.RunSeconds(0.25f);
		float walked = X(player) - MapScene.playerStart.x;
		Assert.True(walked > 1);

		Input.SetKey(KeyCode.X, true);
		float from = X(player);
		Engine.RunSeconds(0.25f);
		Assert.InRange(X(player) - from, 1.9f * walked, 2 * walked);	// twice the speed, from the frame after the press
		Assert.True(ResourceManager.Instance.GetResource("stamina") < 100);
		Input.SetKey(KeyCode.X, false);
		Engine.Run(1);

		float stamina = ResourceManager.Instance.GetResource("stamina");
		Input.SetKey(KeyCode.X, true);
		Engine.Run(2);
		Input.SetKey(KeyCode.X, false);
		Engine.Run(1);
		System.IO.File.WriteAllText("/tmp/player-ex.txt", string.Join("\n----\n", Engine.exceptions)); Assert.Empty(Engine.exceptions);
		Assert.True(player.dodging);
		Assert.Equal(stamina - 40, ResourceManager.Instance.GetResource("stamina"), 1);
		System.IO.File.WriteAllText("/tmp/player-ex.txt", string.Join("\n----\n", Engine.exceptions)); Assert.Empty(Engine.exceptions);
	}
}
