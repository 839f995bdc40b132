/*
 * Spawns the prefab from the pool at the height-mapped start point. It then sets the line
 * renderer's two ends to the height-mapped start and end world points.
 */
using UnityEngine;

public class LightningBolt {

	public static GameObject CreateLightningBolt(GameObject prefab, Vector2 from, Vector2 to, float fromHeight, float toHeight)
	{
		GameObject bolt = ShmPool.Spawn(prefab, TileBase.LocalToWorldHeightMapped(from, fromHeight), Quaternion.identity);
		LineRenderer lr = bolt.GetComponent<LineRenderer>();
		lr.SetPosition(0, TileBase.LocalToWorldHeightMapped(from, fromHeight));
		lr.SetPosition(1, TileBase.LocalToWorldHeightMapped(to, toHeight));
		return bolt;
	}
}
