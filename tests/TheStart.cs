// The start as the tests run it: the scenes registered, the splash loaded, and the player's touches and keys.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public static class TheStart
{
	public static void Register(string testName)
	{
		Engine.Reset();
		// A random file per test keeps one test's saved values from reaching another.
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), testName + "-" + Path.GetRandomFileName() + ".json");
		// This value is static, so it is cleared for each test.
		NGUIButtonGroupManager.lastChangeTime = 0;
		Scenes.Register();
	}

	public static void Stop()
	{
		Scenes.Stop();
		Engine.Reset();
	}

	// The splash loads the game variables from the server, then the menus scene.
	public static void Boot()
	{
		Engine.LoadFirst("Splash");
		Engine.RunSeconds(5);
	}

	public static GameObject Find(string name)
	{
		// true includes inactive objects, so hidden buttons are found too; a missing name gives
		// null.
		foreach (Transform t in GameObject.Find("UI Root").GetComponentsInChildren<Transform>(true))
			if (t.name == name) return t.gameObject;
		return null;
	}

	public static string Text(string name)
	{
		return Find(name).GetComponent<UILabel>().text;
	}

	// A touch, then the frames a menu change takes (its fade).
	public static void Touch(string name)
	{
		UICamera.Touch(Find(name));
		Engine.RunSeconds(0.2f);
	}

	public static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Run(3);
	}

	// Steps until done (or 10 s of real time): for answers from the server.
	public static void RunUntil(Func<bool> done)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!done() && sw.Elapsed.TotalSeconds < 10) Engine.Step();
	}
}
