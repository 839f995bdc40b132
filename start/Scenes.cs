// The scenes, built in code as a Unity scene would hold them, registered by name.
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
	public static GameServer server;
	static GameObject listSettings;

	public static void Register()
	{
		server = new GameServer();
		Comics.Add();
		Engine.RegisterScene("Splash", Splash);
		Engine.RegisterScene("Menu", MenuScene.Build);
		foreach (string map in new[] { "Map1", "Map2", "Map3" }) Engine.RegisterScene(map, () =>
		{
			// a map loaded over the debug list holds its own settings: the list's give way
			Object.DestroyImmediate(listSettings);
			MapScene.Build(map);
		});
		Engine.RegisterScene("MapChooser", MapChooser);
	}

	public static void Stop()
	{
		server.Stop();
	}

	// The debug map list: a button per map, which loads that map.
	static void MapChooser()
	{
		Managers();
		// the settings and volume that the managers a map leaves behind (its music) read
		listSettings = new GameObject("ListSettings");
		NTDSettings s = listSettings.AddComponent<NTDSettings>();
		s.persistentObj = Engine.Prefab(() => new GameObject("Persistence").AddComponent<Persistence>().gameObject).GetComponent<Persistence>();
		s.playerSettings = new NTDSettings.PlayerSettings();
		s.seekerSettings = new NTDSettings.SeekerSettings();
		listSettings.AddComponent<VolumeManager>();
		new GameObject("MapChooser").AddComponent<MapChooser>().maps = new List<string> { "Map1", "Map2", "Map3" };
	}

	// The splash: LoadScene fades its texture in, loads the game variables, then the menus additively.
	static void Splash()
	{
		Managers();
		GameObject root = new GameObject("SplashRoot");
		GameObject texture = new GameObject("SplashTexture");
		texture.transform.parent = root.transform;
		LoadScene load = root.AddComponent<LoadScene>();
		load.texture = texture.AddComponent<UITexture>();
		load.root = root;
		load.nextScene = "Menu";
	}

	// The managers the first scene holds and keeps: game variables and analytics against the server.
	static void Managers()
	{
		GameObject managers = new GameObject("Managers");
		Object.DontDestroyOnLoad(managers);
		managers.AddComponent<GameVarManager>();
		ZalvovexAnalytics analytics = managers.AddComponent<ZalvovexAnalytics>();
		analytics.baseURL = server.Start();
		analytics.sendZalvovexAnalytics = true;
	}
}
