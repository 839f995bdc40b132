/*
 * Root singleton of an editable map that also runs in edit mode. It stores the map size in local
 * units and converts between 2D local coordinates and 3D world positions, with local x and y
 * mapping to world x and z. At play start it builds the A* pathfinding object and scans it. It
 * tracks a dirty flag that is reflected in the object name, and creates child planes of several
 * kinds under itself. Position queries walk its ModelPlane children. Load saves and destroys the
 * current instance before instantiating a replacement.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using static ShmUtils;

[RequireComponent(typeof(OrcSpeechData))]
[ExecuteInEditMode]
public class TileBase : Singleton<TileBase> {
    /// <summary>
    /// GetFullSavename appends saveName and ".prefab": saveName "level1" gives
    /// "Assets/TileBaseSave/SavedMaps/level1.prefab".
    /// </summary>
    public const string savePathBase = "Assets/TileBaseSave/SavedMaps/";

    public string saveName = string.Empty;
    public Vector2 dimensions = new Vector2(20, 20);

    /// <summary>
    /// Not stored with the scene or prefab, so it takes its initializer value of true when an
    /// instance is loaded. AutoSaveIfNecessary checks it.
    /// </summary>
    [System.NonSerialized]
    public bool alwaysSave = true;

    /// <summary>
    /// Changed only through MarkDirty, which also refreshes the object name.
    /// </summary>
    private bool dirty = false;

    public GameObject missionRoot;

    public GameObject astar;

    public float tutorialLevel;

    [System.NonSerialized]
    public Texture2D dynamicLightMap;

    public int maxOrcCount = 10;

    public float timeForStar = 100f;

    public Bounds bounds
    {
        get
        {
            // The Vector2 arguments convert to Vector3 with z = 0. For 20x20, the center is (9, 9,
            // 0) and the size is (20, 20, 0), before each ModelPlane's bounds is encapsulated.
            Bounds ret = new Bounds(dimensions * 0.5f - Vector2.one, dimensions);
            foreach (ModelPlane plane in gameObject.GetComponentsInChildren<ModelPlane>())
            {
                ret.Encapsulate(plane.GetBounds());
            }
            return ret;
        }
    }

    public bool IsInsideRelative(Vector2 position)
    {
        // The range is half-open: with a width of 20, x = 19.99 is inside and x = 20 is outside.
        return position.x >= 0 && position.y >= 0 && position.x < dimensions.x && position.y < dimensions.y;
    }

    public static Vector2 LocalToTerrainNormalized(Vector2 position)
    {
        // Needs an active terrain. The result is 0 to 1 across it: a terrain at (-25, -25, -25)
        // with size (70, 50, 70) maps local (10, 10) to (0.5, 0.5).
        Vector2 basePos = WorldToLocal(Terrain.activeTerrain.GetPosition());
        Vector2 worldSize = WorldToLocal(Terrain.activeTerrain.terrainData.size);
        Vector2 ret = position - basePos;
        ret.x /= worldSize.x;
        ret.y /= worldSize.y;
        return ret;
    }

    public static Vector3 LocalToWorldHeightMapped(Vector2 local, float offset = 0, bool includeDefaultLayer = false)
    {
        return new Vector3(local.x, offset + NTDSettings.GetTerrainHeight(local, includeDefaultLayer), local.y);
    }

    public static Vector3 WorldToWorldHeightMapped(Vector3 world, float offset = 0)
    {
        // The existing world y is treated as a height above ground and added to the terrain height
        // and the offset.
        return new Vector3(world.x, offset + NTDSettings.GetTerrainHeight(WorldToLocal(world)) + world.y, world.z);
    }

    public static Vector3 WorldToWorld(Vector3 world, float offset = 0)
    {
        // Discards the incoming y and uses the offset as the new height.
        return new Vector3(world.x, offset, world.z);
    }

    public static Vector2 WorldToLocal(Vector3 world)
    {
        return new Vector2(world.x, world.z);
    }

    public static Vector3 LocalToWorld(float localx, float localy, float offset = 0)
    {
        return new Vector3(localx, offset, localy);
    }

    public static Vector3 LocalToWorld(Vector2 local, float offset = 0)
    {
        return new Vector3(local.x, offset, local.y);
    }

	public static Vector2 CentralPosition(Vector2 pos) {
		// Snaps to the center of the containing unit cell. Floor rounds toward negative infinity,
		// so (3.7, -0.2) becomes (3.5, -0.5).
		return new Vector2(Mathf.Floor(pos.x) + 0.5f, Mathf.Floor(pos.y) + 0.5f);	
	}

    public static Vector2 MouseHitPos()
    {
        return MouseHitPos(Matrix4x4.identity, Vector3.up);
    }

    public static Vector2 MouseHitPos(Matrix4x4 transformation, Vector3 upVector)
    {
        return Vector2.zero;
    }

    public void AutoSaveIfNecessary()
    {
        if (alwaysSave)
        {
            QuickSave();
        }
    }

    public void UpdateNameDirty()
    {
        string newName = "map: " + saveName + (IsDirty() ? " (UNSAVED!!!)" : string.Empty);
        // The name is reassigned only when the text differs.
        if (!name.Equals(newName))
        {
            name = newName;
        }
    }

    public static void CreateAstar(bool staticOpt = false)
    {
        // An existing AstarPath found by FindObjectOfType is destroyed together with its
        // GameObject before the new one is built.
        AstarPath inInst = FindObjectOfType(typeof(AstarPath)) as AstarPath;
        if (inInst)
        {
            Debug.Log("old Astar object detected, removing.");
            DestroyImmediate(inInst.gameObject);
        }

        GameObject go = new GameObject("Astar");
        AstarPath script = go.AddComponent<AstarPath>();
        // References and the graph type list are set up before the custom TilePaintGenerator graph
        // is added.
        script.SetUpReferences();
        script.astarData.FindGraphTypes();
        TilePaintGenerator infGraph = new TilePaintGenerator();
        infGraph.staticOpt = staticOpt;
        script.astarData.AddGraph(infGraph);

        // Scanning at startup is off because Start calls Scan explicitly after CreateAstar.
        script.scanOnStartup = false;
        script.minAreaSize = 1;
        script.logPathResults = PathLog.OnlyErrors;
        script.showGraphs = false;
        script.threadCount = ThreadCount.None;
        // This later assignment overrides OnlyErrors above, so path logging ends up as None.
        script.logPathResults = PathLog.None;
        script.maxNearestNodeDistance = 1000f;
        // Only with staticOpt is SerializeCurrent called, after all the settings above have been
        // applied.
        if (staticOpt)
            AstarHelper.SerializeCurrent();
    }

    public void UpdateEditorValues(bool force = false)
    {
    }

    public void Rename(string newName)
    {
    }

    public static void NewTileBase(string name)
    {
    }

    public static void RemoveTileBase(string name)
    {
    }

    public string GetFullSavename()
    {
        return savePathBase + saveName + ".prefab";
    }

    public void SaveDetachedInfo(GameObject target = null)
    {
    }

    public void QuickSave()
    {
        // Returns early whenever IsDirty reports false.
        if (!IsDirty())
            return;
    }

    public void Save()
    {
        // Acts only in edit mode, and only while this component is enabled.
        if (!Application.isPlaying && enabled)
        {
        }
    }

    public static void Load(TileBase tileBase)
    {
        // The current map is saved and destroyed first, so the old and new maps are not both in
        // the scene. Instantiate places a copy, not the passed object itself.
        if (Instance)
        {
            Instance.Save();
            DestroyImmediate(Instance.gameObject);
        }

        Instantiate(tileBase.gameObject);
    }

    public void MarkDirty(bool dirt = true)
    {
        // Acts only when the value changes, so the name refresh runs only on a transition.
        if (dirt != dirty)
        {
            dirty = dirt;
            UpdateNameDirty();
        }
    }

    public bool IsDirty()
    {
        return false;
    }

    void Start()
    {
        // ExecuteInEditMode makes Start run in the editor too. This guard keeps A* creation and
        // scanning to play mode.
        if (Application.isPlaying)
        {
            CreateAstar();
            if (AstarPath.active != null)
            {
                AstarPath.active.Scan();
            }
        }
    }

    void OnEnable()
    {
    }

    public List<GameObject> GetLiveObjectsAtPosition(Vector2 position)
    {
        // Stays null when no plane finds an object, so callers must check for null.
        // GetSavedModelsAtPosition returns an empty list in that case instead.
        List<GameObject> ret = null;
        // GetComponentsInChildren without includeInactive skips inactive ModelPlanes. It also
        // includes any ModelPlane on this object.
        List<ModelPlane> planes = new List<ModelPlane>(gameObject.GetComponentsInChildren<ModelPlane>());
        for (int i = 0; i < planes.Count; ++i)
        {
            ModelPlane plane = planes[i];
            GameObject tmp = plane.FindLiveObjectAtPosition(position);
            if (tmp)
            {
                if (ret == null)
                    ret = new List<GameObject>();
                ret.Add(tmp);
            }
        }
        return ret;
    }

    public List<GameObject> GetSavedModelsAtPosition(Vector2 position)
    {
        List<GameObject> ret = new List<GameObject>();
        List<ModelPlane> planes = new List<ModelPlane>(gameObject.GetComponentsInChildren<ModelPlane>());
        for (int i = 0; i < planes.Count; ++i)
        {
            ModelPlane plane = planes[i];
            GameObject tmp = plane.GetModelAtPosition(position);
            if (tmp != null)
            {
                ret.Add(tmp);
            }
        }
        return ret;
    }


    /// <summary>
    /// Nested base for map layers, such as TextureModelPlane. Subclasses must supply
    /// UpdateEditorValues and RenameTileBase.
    /// </summary>
    public abstract class TileBasePlane : MonoBehaviour
    {
        public abstract void UpdateEditorValues();
        public abstract void RenameTileBase(string newName, string oldName);
    }


    public void AddPaintablePlane()
    {
        GameObject go = new GameObject();
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        // tileBase is assigned before CreatePlane is called on the same component.
        go.AddComponent<PaintablePlane>().tileBase = this;
        go.GetComponent<PaintablePlane>().CreatePlane();
    }

    public GameObject AddModelPlane()
    {
        GameObject go = new GameObject();
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.AddComponent<ModelPlane>();
        return go;
    }

    public void AddTextureModelPlane()
    {
        GameObject go = new GameObject();
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        // Setting tileBase here lets RemoveGenerated mark this map dirty.
        go.AddComponent<TextureModelPlane>().tileBase = this;
    }

    public void AddAutoModulePlane()
    {
        GameObject go = new GameObject();
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.AddComponent<AutoModulePlane>();
    }

    public void AddPaintableModulePlane()
    {
        GameObject go = new GameObject();
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.AddComponent<PaintableModulePlane>();
    }

    public void AddTerrainPlane()
    {
        GameObject go = new GameObject();
        go.transform.parent = transform;
        // The object is placed by ResetTerrain, which sets its world position, so no local
        // position is reset here.
        go.AddComponent<Terrain>();
        go.AddComponent<TerrainCollider>();
        go.AddComponent<TerrainPlane>().ResetTerrain();
    }

    public void AddMission()
    {
        // Unity's bool conversion treats a destroyed root as missing, so the Missions container is
        // recreated when needed.
        if (!missionRoot)
        {
            missionRoot = new GameObject("Missions");
            missionRoot.transform.parent = transform;
        }
        GameObject goMiss = new GameObject("New mission");
        goMiss.transform.parent = missionRoot.transform;
        goMiss.AddComponent<Mission>();
    }
}
