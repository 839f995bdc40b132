/*
 * Keeps candidate sub-objects with chance weights. RandomizeAll calls PlaceRandomTile on every
 * instance in the scene, or only on those under the given root.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomizedSubTile : MonoBehaviour {

	[System.Serializable]
	public class SubTile
	{
		public GameObject obj;
		public float chance=1f;
	}
	public List<SubTile> subTiles;
	
	public static void RandomizeAll(GameObject root = null)
	{
		if (root == null)
		{
			foreach(var i in FindObjectsOfType(typeof(RandomizedSubTile)) as RandomizedSubTile[])
				i.PlaceRandomTile();
		}
		else
		{
			foreach(var i in root.GetComponentsInChildren<RandomizedSubTile>())
				i.PlaceRandomTile();
		}
	}
	
	public void PlaceRandomTile()
	{
		
	}
}
