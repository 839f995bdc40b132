// The scenes, built in code as a Unity scene would hold them, registered by name.
using UnityEngine;

public static class Scenes
{
	public static GameServer server;

	public static void Register()
	{
		server = new GameServer();
		Comics.Add();
		Engine.RegisterScene("Splash", Splash);
		Engine.RegisterScene("Menu", MenuScene.Build);
		foreach (string map in new[] { "Map1", "Map2", "Map3" }) Engine.RegisterScene(map, MapScene.Build);
	}

	public static void Stop()
	{
		server.Stop();
	}

	// The splash: LoadScene fades its texture in, loads the game variables, then the menus additively.
	static void Splash()
	{
		GameObject managers = new GameObject("Managers");
		Object.DontDestroyOnLoad(managers);
		managers.AddComponent<GameVarManager>();
		ZalvovexAnalytics analytics = managers.AddComponent<ZalvovexAnalytics>();
		analytics.baseURL = server.Start();
		analytics.sendZalvovexAnalytics = true;

		GameObject root = new GameObject("SplashRoot");
		GameObject texture = new GameObject("SplashTexture");
		texture.transform.parent = root.transform;
		LoadScene load = root.AddComponent<LoadScene>();
		load.texture = texture.AddComponent<UITexture>();
		load.root = root;
		load.nextScene = "Menu";
	}
}
