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
		World.Managers("stamina", "GenericResistance", "EarthResistance", "BaseResistance", "GasResistance", "RunSpeedMultiplier");
		Engine.Build(() => {
			var managers = GameObject.Find("Managers");
			managers.AddComponent<ZalvovexAnalytics>();
			managers.AddComponent<ZalvovexInput>();
			managers.AddComponent<AdManager>();
			managers.AddComponent<GlobalInterstitialManager>();
			managers.AddComponent<GlobalBannerManager>();
			managers.AddComponent<VolumeManager>();
			managers.GetComponent<NTDSettings>().playerSettings.playerSpeed = 2;
			managers.GetComponent<NTDSettings>().playerSettings.maxMovementSlope = 45;
			managers.AddComponent<MapManager>().maps = new List<MapManager.MapInfo>();
			new GameObject("Map").AddComponent<TileBase>().dimensions = new Vector2(20, 20);
			player = Player(new Vector2(5, 5));
		});
	}

	// The player as its prefab holds it: hitable, sounds, mover with its animator and sprint trail.
	static PlayerMover Player(Vector2 at)
	{
		PlayerMover mover = null;
		Engine.Build(() => {
			var go = new GameObject("Player");
			go.transform.position = TileBase.LocalToWorld(at);
			go.AddComponent<Hitable>();
			go.AddComponent<AudioController>().movementSound = new AudioClip();
			var model = new GameObject("Model");
			model.transform.parent = go.transform;
			mover = go.AddComponent<PlayerMover>();
			mover.playerAnim = model.AddComponent<Animator>();
			mover.sprintTrail = model.AddComponent<TrailRenderer>();
			mover.moveEvent = new NTDEvent { name = NTDEvent.Event.PlayerMove, count = 1 };
			mover.rushEvent = new NTDEvent { name = NTDEvent.Event.PlayerRush, count = 1 };
			mover.dodgeEvent = new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 };
			mover.dodgeTime = 0.2f;
		});
		return mover;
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
		RushButton();
		ResourceManager.Instance.SetResource("stamina", 100);
		Engine.Run(3);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.RunSeconds(0.5f);
		float walked = X(player) - 5;
		Assert.Equal(1, walked, 1);

		Input.SetKey(KeyCode.X, true);
		float from = X(player);
		Engine.RunSeconds(0.5f);
		Assert.InRange(X(player) - from, 1.8f, 2f);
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
