// A small map, built in code; one builder serves every map name.
using UnityEngine;

public static class MapScene
{
	public static void Build()
	{
		MenuScene.Build();
	}
}
