/*
 * Builds a flat terrain for the map. ResetTerrain places the object, creates new terrain data
 * sized from TileBase's dimensions plus an overdraw margin, and fills every height sample with the
 * midpoint. It then hands the data to both the Terrain and its collider, and finally marks the map
 * dirty and saves it. TileBase.Instance must exist when ResetTerrain runs.
 */
using UnityEngine;
using static ShmUtils;

[RequireComponent(typeof(TerrainCollider))]
[RequireComponent(typeof(Terrain))]
public class TerrainPlane : Singleton<TerrainPlane>
{
    public const string assetPathBase = "Assets/TileBaseSave/SavedTerrains/";
    public bool convertToOptimizedMesh = false;
	public float terrainHeight = 50;
	public int heightMapResolution = 256;
    public float overDraw = 50.0f;
    public bool mergeGroundSquares = true;

    public TerrainPlane()
    {
    }

    public void ResetTerrain()
    {
        // With heights at 0.5, the surface lands at world y = 0: terrainHeight 50 puts the object
        // at y = -25, and -25 + 0.5 * 50 = 0. An overDraw of 50 shifts x and z by -25, so the
        // terrain extends 25 units past each edge of the map.
        transform.position = new Vector3(-overDraw / 2, -terrainHeight / 2, -overDraw / 2);
        transform.rotation = Quaternion.identity;
        gameObject.isStatic = true;
        gameObject.layer = NTDSettings.PhysicsValues.TerrainBit;
        gameObject.name = "terrain";
        Terrain terrain = GetComponent<Terrain>();
        TerrainData data = null;
        bool newData = false;
        if (data == null)
        {
            data = new TerrainData();
            newData = true;
        }

        data.heightmapResolution = heightMapResolution;
        // Example: dimensions 20x20 with overDraw 50 gives 70x70, and LocalToWorld turns that into
        // a size of (70, 50, 70).
        Vector2 dims = TileBase.Instance.dimensions + Vector2.one * overDraw;
        data.size = TileBase.LocalToWorld(dims, terrainHeight);
        // The array is sized from heightmapWidth and heightmapHeight, not from
        // heightMapResolution, because Unity may adjust the resolution it stores.
        float[,] heights = new float[data.heightmapWidth, data.heightmapHeight];
        for (int x = 0; x < data.heightmapWidth; ++x)
        {
            for (int y = 0; y < data.heightmapHeight; ++y)
            {
                // Unity's SetHeights reads the array as [y, x], hence the swapped indices.
                heights[y, x] = 0.5f;
            }
        }

        data.SetHeights(0, 0, heights);

        if (newData)
        {
            // The collider and the terrain share one TerrainData, so collisions match the rendered
            // surface.
            GetComponent<TerrainCollider>().terrainData = data;
            terrain.terrainData = data;
        }

        terrain.Flush();

        TileBase.Instance.MarkDirty(true);
        TileBase.Instance.Save();
    }

    public Mesh ConvertTerrainToMesh()
    {
        return null;
    }
}
