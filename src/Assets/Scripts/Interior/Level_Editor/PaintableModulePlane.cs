/*
 * Another TileBase plane type whose one working member, GetAvg, computes a floored average tile
 * position of the static models under an object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaintableModulePlane : TileBase.TileBasePlane
{
	public PaintableModulePlane() : base() {}


	/// <summary>
	/// Gathers distinct keys of static-prefab models from every ModelPlane under go, including
	/// inactive ones, then floors their mean. With none it returns zero. Keys (0.5, 0.5) and (2.5,
	/// 0.5) give (1.5, 0.5), which floors to (1, 0).
	/// </summary>
	public static Vector2 GetAvg(GameObject go)
	{
		HashSet<Vector2> tiles = new HashSet<Vector2>();
		foreach(ModelPlane i in go.GetComponentsInChildren<ModelPlane>(true))
		{
			foreach(KeyValuePair<Vector2, ModelMap.ModelInstance> k in i.models)
			{
				if(k.Value.obj.isStatic)
				{
					tiles.Add(k.Key);
				}
			}
		}
		
		Vector2 ret = Vector2.zero;
		foreach(Vector2 i in tiles)
		{
			ret += i;
		}
		
		if(tiles.Count > 0)
			ret /= tiles.Count;
		ret.x = Mathf.Floor(ret.x);
		ret.y = Mathf.Floor(ret.y);
		
		return ret;
	}
				
	public void AddModule(TileBase module, Vector2 position, byte rotation, bool horizMirror, Vector2 rotationCenter)
	{
		
	}
	
	public override void UpdateEditorValues() {
	}
	
	public override void RenameTileBase(string newName, string oldName)
	{
	}
}
