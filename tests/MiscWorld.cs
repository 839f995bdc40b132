/*
 * Sets up the objects the misc tests need before a scene runs. Fresh clears engine state, points
 * saved preferences at a new temporary file and sets VolumeManager's private static volume back to
 * -1 by reflection. Settings builds the settings object with its managers, and Button makes a bare
 * button checker under an optional parent.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// The managers a game scene holds for the misc jobs, with their inspector values.
static class MiscWorld
{
	public static void Fresh()
	{
		Engine.Reset();
		// A random file name for each call means every test starts with no saved values left
		// behind by another.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "MiscTests-" + Path.GetRandomFileName() + ".json");
		typeof(VolumeManager).GetField("_volume", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1f);
	}

	public static GameObject Settings()
	{
		// The settings hold the Persistence component of the object this builder makes.
		GameObject persistence = Engine.Prefab(() => { var p = new GameObject("Persistence"); p.AddComponent<Persistence>(); return p; });
		var go = new GameObject("Settings");
		NTDSettings s = go.AddComponent<NTDSettings>();
		s.persistentObj = persistence.GetComponent<Persistence>();
		s.playerSettings = new NTDSettings.PlayerSettings();
		s.playerSettings.musicFadeTimeOnSound = 0.5f;
		s.towerSettings = new NTDSettings.TowerSettings();
		s.seekerSettings = new NTDSettings.SeekerSettings();
		s.exportSettings = new NTDSettings.ExportSettings();
		s.bgMusicVolume = 1f;
		go.AddComponent<ShmPool>();
		go.AddComponent<ZalvovexInput>();
		go.AddComponent<DeviceSpeedManager>();
		go.AddComponent<Vibrator>();
		ResourceManager rm = go.AddComponent<ResourceManager>();
		rm.resourceTypes = new List<ResourceManager.ResourceType>();
		// All five resource types get zero bounds and are saved.
		foreach (string name in new[] { "invalid", "gold", "gem", "HP", "tutorial" })
			rm.resourceTypes.Add(new ResourceManager.ResourceType { name = name, max = 0, min = 0, saveValue = true });
		return go;
	}

	public static NGUIButtonChecker Button(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<NGUIButtonChecker>();
	}
}
