// The start: registers the scenes built in code, loads the splash, runs the engine stand-in's player loop,
// and reads typed lines that stand in for the player's hands (see README.md).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Register();
		// what the game's server holds for this run: a message of the day and one promo code
		Scenes.server.gameVars["MessageOfTheDay/NGUIMOTD/text"] = "Welcome to NTD!";
		Scenes.server.promoCodes["NTDGEMS"] = "gems10";
		Engine.LoadFirst(args.Length > 0 ? args[0] : "Splash");
		Engine.RunSeconds(1);
		string line;
		// Reading stops on a quit or at the end of input, whichever comes first.
		while (!Engine.quit && (line = Console.ReadLine()) != null)
		{
			Command(line.Trim());
		}
		// Input ran out without a quit, so quit as a typed one would.
		if (!Engine.quit) Command("quit");
		Scenes.Stop();
	}

	public static void Command(string line)
	{
		string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # do nothing, so scripts can hold notes.
		if (words.Length == 0 || words[0].StartsWith("#")) return;
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "wait":
				float seconds;
				// With the invariant culture "0.5" is half a second in any locale, and "1,000"
				// reads as 1000.
				if (float.TryParse(rest, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seconds)) Engine.RunSeconds(seconds); else Console.WriteLine("no number of seconds: " + rest);
				return;
			case "press":
				// a tap: down for a few frames, as a finger or a key is
				Hold(rest, true);
				Engine.Run(3);
				Hold(rest, false);
				break;
			case "hold":
				Hold(rest, true);
				break;
			case "release":
				Hold(rest, false);
				break;
			case "axis":
				string[] axis = rest.Split(' ');
				float value;
				if (axis.Length > 1 && float.TryParse(axis[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)) Input.SetAxis(axis[0], value); else Console.WriteLine("no axis and value: " + rest);
				break;
			case "touch":
				GameObject go = GameObject.Find(rest);
				if (go) UICamera.Touch(go); else Console.WriteLine("no active object named " + rest);
				break;
			case "type":
				// Only the first space splits, so the text may hold spaces; with no text the field
				// is emptied.
				string[] typed = rest.Split(new[] { ' ' }, 2);
				GameObject field = GameObject.Find(typed[0]);
				if (field && field.GetComponent<UILabel>()) field.GetComponent<UILabel>().text = typed.Length > 1 ? typed[1] : ""; else Console.WriteLine("no active field named " + typed[0]);
				break;
			case "click":
				GUILayout.Click(rest);
				break;
			case "look":
				Look();
				return;
			case "quit":
				Application.Quit();
				Engine.Step();
				return;
			default:
				Console.WriteLine("words: wait <seconds>, press|hold|release <key|object>, axis <name> <value>, touch <object>, type <object> <text>, click <label>, look, quit");
				return;
		}
		// Input commands get half a second of play after them; wait, look, quit and unknown words
		// return first.
		Engine.RunSeconds(0.5f);
	}

	// A key held down or let go, or a finger put down on an object or lifted from it.
	static void Hold(string name, bool down)
	{
		KeyCode key;
		GameObject go;
		// Key names are tried first and ignore case; a number also parses as a KeyCode.
		if (Enum.TryParse(name, true, out key)) Input.SetKey(key, down);
		else if (go = GameObject.Find(name)) UICamera.Press(go, down);
		else Console.WriteLine("no key or active object named " + name);
	}

	static void Look()
	{
		if (MenuManager.Instance) Console.WriteLine("menu: " + MenuManager.Instance.currentMenu);
		Console.WriteLine("scene: " + Application.loadedLevelName);
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
		{
			if (!string.IsNullOrEmpty(label.text)) Console.WriteLine("  " + label.name + ": " + label.text);
		}
	}
}
