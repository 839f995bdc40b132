// Test helper: a clean engine and the managers a level holds (settings, pool, resources), as a scene would have them.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class World
{
	public static void Reset()
	{
		Engine.Reset();
		// A random prefs file each time, so no saved value carries over from an earlier world.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "World-" + Path.GetRandomFileName() + ".json");
		// The hitable tree is static and would otherwise keep units from earlier tests.
		Hitable.ResetHitableTree();
	}

	// The player's key held for some seconds of game time.
	public static void Walk(KeyCode key, float seconds)
	{
		Input.SetKey(key, true);
		Engine.RunSeconds(seconds);
		Input.SetKey(key, false);
		// One more frame after the release lets the stop register.
		Engine.Run(1);
	}

	public static void Managers(params string[] resources)
	{
		Engine.Build(() => {
			var go = new GameObject("Managers");
			go.AddComponent<Persistence>();
			var settings = go.AddComponent<NTDSettings>();
			settings.playerSettings = new NTDSettings.PlayerSettings { playerRadius = 0.3f };
			settings.towerSettings = new NTDSettings.TowerSettings { trajectorySegmentsCount = 10 };
			settings.seekerSettings = new NTDSettings.SeekerSettings { optimizeIfInLOS = true };
			settings.dynamicGUIElementsBack = new GameObject("GUI Back");
			go.AddComponent<ZalvovexPool>();
			go.AddComponent<VolumeManager>();
			var rm = go.AddComponent<ResourceManager>();
			rm.resourceTypes = new List<ResourceManager.ResourceType>();
			foreach (string name in new[] { "gold", "gem", "tutorial", "HP", "IceResistance", "FireResistance" })
				rm.resourceTypes.Add(new ResourceManager.ResourceType { name = name, max = 100, startAmount = name == "HP" ? 100 : 0 });
			// Extra types the caller names come after the six standard ones, with the default
			// start amount.
			foreach (string name in resources)
				rm.resourceTypes.Add(new ResourceManager.ResourceType { name = name, max = 100 });
		});
	}

	// A unit with a hitable and hit points at a map position, as an enemy or tower prefab holds them.
	public static SimpleHPHolder Unit(string name, Vector2 at, float hp, bool towerTeam = false)
	{
		SimpleHPHolder holder = null;
		Engine.Build(() => {
			var go = new GameObject(name);
			// at is a map tile position, turned into world coordinates.
			go.transform.position = TileBase.LocalToWorld(at);
			var h = go.AddComponent<Hitable>();
			// The two flags are always opposite: a tower-team unit is a player's target, any other
			// unit is a tower's target.
			h.targetableByPlayerTeam = towerTeam;
			h.targetableByTowerTeam = !towerTeam;
			holder = go.AddComponent<SimpleHPHolder>();
			holder.hp = hp;
		});
		return holder;
	}
}
