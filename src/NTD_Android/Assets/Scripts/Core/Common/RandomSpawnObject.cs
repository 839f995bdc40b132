using UnityEngine;

/// <summary>
/// Used to spawn an object at a random position on level.
/// </summary>
public class RandomSpawnObject : MonoBehaviour {

    /// <summary>
    /// The object to spawn
    /// </summary>
    public GameObject objectToSpawn;

    /// <summary>
    /// Called on death; spawns the object at this spot's terrain height, then drops this component.
    /// </summary>
    public void OnDeath()
    {
        ZalvovexPool.Spawn(objectToSpawn, TileBase.LocalToWorldHeightMapped(TileBase.WorldToLocal(transform.position), 0f, true), Quaternion.identity);

        // Only this component is destroyed, not the GameObject, so later OnDeath messages no
        // longer reach it and nothing spawns twice.
        DestroyImmediate(this);
    }
}
