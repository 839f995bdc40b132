// The menus scene, built in code.
using UnityEngine;

public static class MenuScene
{
	public static void Build()
	{
		new GameObject("Menus");
	}
}
