/*
 * Shows saved maps as buttons. In the editor outside play mode, the list is rebuilt each frame
 * from saved TileBase assets. A click loads that scene additively and hides the buttons.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MapChooser : MonoBehaviour
{
	public List<string> maps;

	[System.NonSerialized]
	bool enableDisplay = true;
	void Update ()
	{
		if (Application.isEditor && !Application.isPlaying)
		{
			maps.Clear();
			foreach(TileBase tb in ZalvovexAssets.GetAtPath<TileBase>("Assets/TileBaseSave/SavedMaps/"))
			{
				maps.Add(tb.saveName);
			}
			transform.position = Vector3.zero;		
		}
		// Escape is ignored until a map has been picked. After that it reloads the current level,
		// which drops the additively loaded map.
		if (!enableDisplay  && Input.GetKeyUp(KeyCode.Escape))
		{
			Application.LoadLevel(Application.loadedLevel);
		}
	}

	void OnGUI ()
	{
		if (enableDisplay)
		{
			GUILayout.Space(200);
			GUILayout.BeginVertical();
			foreach(string s in maps)
			{
				if (GUILayout.Button(s))
				{
					Resources.UnloadUnusedAssets();
					enableDisplay = false;					
					Application.LoadLevelAdditive(s);
				}
			}
			GUILayout.EndVertical();
		}
	}
}
