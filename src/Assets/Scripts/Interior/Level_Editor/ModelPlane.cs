/*
 * Keeps a grid of model placements in `models` and mirrors it as instantiated prefabs under one
 * scene object that carries a BaseOfModels pointing back to this plane. Edits change the map
 * first. They then either rebuild every child through CreateAllChildren or rebuild one through
 * RegenerateChild. Keys are tile centres at half-unit offsets, because every editing entry point
 * snaps with Floor plus 0.5. Per-instance component state goes both ways through
 * DetatchedSerialization: SavePrefabDifferences copies live objects' serialized strings into the
 * map, and CreateAllChildren or EmitPrefabDifferences apply them back. `liveObjects` caches which
 * child sits at each key.
 */
using System.Collections.Generic;
using UnityEngine;
using static ShmUtils;

public class ModelPlane : TileBase.TileBasePlane
{
	public const string modelBrushName = "ModelBrush";
	const float LevelDiffMultiplier = 0.9285714f;
	[System.NonSerialized]
	static public EditorSavedValue<bool> autoFill = new EditorSavedValue<bool>("ModelPlane/autoFill", false);
    public string layerName = "layer";
	/// <summary>
	/// The live children are rebuilt from this map; only serialized component data flows back into
	/// it from the children.
	/// </summary>
	public ModelMap models = new ModelMap();
	const string fillDataName = "dungeon_uniqueness";
	public int level;
	[System.NonSerialized]
	public bool inEditMode;
	public bool locked = false;
	/// <summary>
	/// Finds, among every BaseOfModels in the scene, the one whose mp is this plane, and caches it.
	/// With none found it caches null. With two or more it destroys all of them and returns null,
	/// so CreateBaseOfModels will make a fresh single one on its next call.
	/// </summary>
	public GameObject baseOfModels
	{
		get
		{
			// The implicit bool check also catches a Unity object that was destroyed but not yet
			// nulled.
			if(_baseOfModels == null || !_baseOfModels)
			{
				BaseOfModels[] array = FindObjectsOfType(typeof(BaseOfModels)) as BaseOfModels[];
				GameObject found = null;
				foreach(var i in array)
				{
					if (i.mp == this)
					{
						if(found == null)
						{
							found = i.gameObject;
						}
						else
						{
							//more than one base found, destroy them all
							BaseOfModels.DestroyAll();
							return null;
						}
					}
				}
				_baseOfModels = found;
			}
			return _baseOfModels;
		}
	}
	GameObject _baseOfModels;
	Dictionary<Vector2, GameObject> _liveObjects;
	/// <summary>
	/// Holds tile key to child object, built lazily from the base's children. It calls
	/// CreateBaseOfModels first, so reading it may create the base.
	/// </summary>
	public Dictionary<Vector2, GameObject> liveObjects
	{
		get
		{
			if(_liveObjects == null) _liveObjects = new Dictionary<Vector2, GameObject>();
			
			CreateBaseOfModels();
			// A count that differs from either the child count or the model count marks the cache
			// stale. That is how additions elsewhere are picked up without updating it directly.
			if(_liveObjects.Count != baseOfModels.transform.childCount || _liveObjects.Count != models.Count)
				_liveObjects.Clear();
			
			if(_liveObjects.Count == 0)
			{
				foreach(Transform child in baseOfModels.transform)
				{
					// Dictionary.Add throws if two children map to the same tile key, so each tile
					// must hold at most one child.
					_liveObjects.Add(TileBase.WorldToLocal(child.position), child.gameObject);
				}
			}
			return _liveObjects;
		}
	}
	
	public Bounds GetBounds()
	{
		// Starts from a box sized by the TileBase dimensions and centred one unit short of their
		// middle. It then grows the box to cover each model's tile corner, e.g. key (3.5, 2.5)
		// adds the point (3, 2, 0).
		Bounds ret = new Bounds(TileBase.LocalToWorld(ZalvovexUtils.Singleton<TileBase>.Instance.dimensions*0.5f - Vector2.one, 0f), TileBase.LocalToWorld(ZalvovexUtils.Singleton<TileBase>.Instance.dimensions, 0f));
		foreach(KeyValuePair<Vector2, ModelMap.ModelInstance> i in models)
		{
			ret.Encapsulate((Vector3)i.Key - new Vector3(0.5f, 0.5f));
		}
		return ret;
	}
	

	public override void RenameTileBase(string newName, string oldName)
	{
	}
	/// <summary>
	/// Outlines the TileBase dimensions on the XZ plane from this transform, then draws grey lines
	/// at each interior whole unit.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (inEditMode)
		{
			TileBase tileBase = ZalvovexUtils.Singleton<TileBase>.Instance;
			Gizmos.color = Color.white;
			Gizmos.DrawLine(transform.position, transform.position + new Vector3(tileBase.dimensions.x, 0, 0));
			Gizmos.DrawLine(transform.position, transform.position + new Vector3(0, 0, tileBase.dimensions.y));
			Gizmos.DrawLine(transform.position + new Vector3(tileBase.dimensions.x, 0, 0), transform.position + new Vector3(tileBase.dimensions.x, 0, tileBase.dimensions.y));
			Gizmos.DrawLine(transform.position + new Vector3(0, 0, tileBase.dimensions.y), transform.position + new Vector3(tileBase.dimensions.x, 0, tileBase.dimensions.y));
			
			for (int i = 1; i < tileBase.dimensions.x; i++)
			{
				Gizmos.color = Color.grey;
				Gizmos.DrawLine(transform.position + new Vector3(i, 0, 0), transform.position + new Vector3(i, 0, tileBase.dimensions.y));
			}
			for (int i = 1; i < tileBase.dimensions.y; i++)
			{
				Gizmos.color = Color.grey;
				Gizmos.DrawLine(transform.position + new Vector3(0, 0, i), transform.position + new Vector3(tileBase.dimensions.x, 0, i));
			}
		}
		
	}
	
	
	public void MoveEverything(Vector2 offset)
	{
		// Flooring keeps keys on the half-unit centres, e.g. offset (2.7, -0.3) becomes (2, -1). A
		// zero result returns before any rebuild.
		offset.x = Mathf.Floor(offset.x);
		offset.y = Mathf.Floor(offset.y);
		if(offset.Equals(Vector2.zero))return;
		// Fills a new map instead of rekeying the one being enumerated.
		ModelMap newModels = new ModelMap();
		foreach(KeyValuePair<Vector2, ModelMap.ModelInstance> i in models)
		{
			newModels.Add(i.Key + offset, i.Value);
		}
		models = newModels;
		models.ForceSnapToGrid();
		
		CreateAllChildren(true);
	}
	
	/// <summary>
	/// Rotates every key a quarter turn per step about the point center + (0.5, 0.5), then
	/// optionally mirrors across x = center.x + 0.5. With center (0, 0), one step turns (2.5, 0.5)
	/// into (0.5, -1.5), and (0.5, 0.5) stays put.
	/// </summary>
	public void RotateAndMirror(Vector2 center, byte rotation, bool horizMirror)
	{
		ModelMap newModels = new ModelMap();
		foreach(KeyValuePair<Vector2, ModelMap.ModelInstance> i in models)
		{
			Vector2 key = i.Key;
			key -= center;
			for(int j = 0; j<rotation; j++)
			{
				key = new Vector2(key.y, -key.x+1);
			}
			if(horizMirror)
			{
				key.x = -key.x+1;
			}
			key += center;
			ModelMap.ModelInstance ins = new ModelMap.ModelInstance(i.Value.obj, i.Value.serializedData);
			// Adds the quarter turns to each model's own rotation. A mirror then negates it mod 4
			// (1 becomes 3) and toggles flipHoriz, so the mirrored pieces face the right way.
			ins.rotation = (byte)((i.Value.rotation + rotation) % 4);
			if(horizMirror)
				ins.rotation = (byte)((4 - ins.rotation) % 4);
			ins.flipVert = i.Value.flipVert;
			ins.flipHoriz = i.Value.flipHoriz != horizMirror;
			newModels.Add(key, ins);
		}
		models = newModels;
		models.ForceSnapToGrid();
		CreateAllChildren(true);
	}

	/// <summary>
	/// Rounds rather than floors the offset. It moves only when a model sits exactly at `from`, yet
	/// it always marks TileBase dirty and forces a full rebuild.
	/// </summary>
	public void MoveModel(Vector2 from, Vector2 offset)
	{
		offset.x = Mathf.Round(offset.x);
		offset.y = Mathf.Round(offset.y);
		if (offset != Vector2.zero)
		{
			ModelMap.ModelInstance ins = models.At (from);
			if(ins != null)
			{
				models.RemoveAt (from);
				models.Add (from + offset, ins);
			}
		}

		ZalvovexUtils.Singleton<TileBase>.Instance.MarkDirty (true);
		CreateAllChildren(true);
	}

	public override void UpdateEditorValues() {
	}
	
	void Awake()
	{
		if(Application.isPlaying)
			inEditMode = false;
		
		// Without force, this rebuilds only when the base is missing or its child count no longer
		// matches the map.
		CreateAllChildren();
	}
	
    public void RemoveAllChildren()
    {
		if (baseOfModels)
			DestroyImmediate(baseOfModels);
		_liveObjects = null;
		var array = FindObjectsOfType(typeof(BaseOfModels)) as BaseOfModels[];
		foreach(var i in array)
		{
			i.Update();
		}
    }
    
	/// <summary>
	/// Does nothing when the TileBase singleton does not exist. A newly created base is not stored
	/// directly; the baseOfModels getter finds it on its next scene search, before the name is set.
	/// </summary>
	void CreateBaseOfModels()
	{
		if(ZalvovexUtils.Singleton<TileBase>.Instance)
		{
			if (!baseOfModels)
			{
				var go = new GameObject();
				go.isStatic = true;
				go.AddComponent<BaseOfModels>().mp = this;
			}
			baseOfModels.name = "(TEMP) base of "+layerName + " - " +ZalvovexUtils.Singleton<TileBase>.Instance.saveName;
			
		}
	}
    
    /// <summary>
    /// `pos` must equal a stored key exactly. The new child is not added to the cache, so the next
    /// liveObjects read sees a count mismatch and rebuilds the cache.
    /// </summary>
    public void RegenerateChild(Vector2 pos)
    {
    	if (liveObjects.Count == 0)
		{
			CreateAllChildren();
		}
		var mdl = models.At (pos);
		if(mdl != null)
		{
			if ( liveObjects.ContainsKey(pos) )
			{
				DestroyImmediate( liveObjects[pos] );
				liveObjects.Remove(pos);
			}
			
			GameObject spIns = (GameObject)GameObject.Instantiate(mdl.obj);
			
			spIns.transform.parent = baseOfModels.transform;
			// Uses this plane's local z as the height passed to LocalToWorld. Rotation is quarter
			// turns about Y, and the flips are negative scale on X and Z.
			spIns.transform.position = TileBase.LocalToWorld(pos, transform.localPosition.z);
			spIns.transform.rotation = Quaternion.Euler(0, mdl.rotation * 90, 0);
			spIns.transform.localScale = new Vector3(mdl.flipHoriz?-1:1, 1f, (mdl.flipVert?-1:1));
			
			DetatchedSerialization.Reset(spIns);
			// Failed deserialization wipes the stored string, so later rebuilds do not try that
			// data again.
			if (mdl.serializedData.Length > 0 && !DetatchedSerialization.Deserialize(spIns, mdl.serializedData, true))
			{
				mdl.serializedData = string.Empty;
			}
			foreach(var i in spIns.GetComponentsInChildren<RandomizedSubTile>())
				i.PlaceRandomTile();
		}
    }
	/// <summary>
	/// Rebuilds everything when forced, when the base is missing, or when TileBase is enabled and
	/// the child count differs from the model count. Otherwise it only reapplies serialized data to
	/// the existing children.
	/// </summary>
	public void CreateAllChildren(bool force = false)
	{
		bool recreateAll = force;
		recreateAll = recreateAll || !baseOfModels;
		if(ZalvovexUtils.Singleton<TileBase>.Instance.enabled)
			recreateAll = recreateAll || (baseOfModels.transform.childCount != models.Count);
		
		if (recreateAll)
		{
			//delete everything
			RemoveAllChildren();
			
			CreateBaseOfModels();
			
			int i=0;
			
			float z = transform.localPosition.z;

			Transform bomt = baseOfModels.transform;
			
			foreach(KeyValuePair<Vector2, ModelMap.ModelInstance> m in models)
			{
				i++;
				GameObject spIns = (GameObject)GameObject.Instantiate(m.Value.obj);
				
				spIns.transform.parent = bomt;
				spIns.transform.position = TileBase.LocalToWorld(m.Key, z);
				spIns.transform.rotation = Quaternion.Euler(0, m.Value.rotation * 90, 0);
				spIns.transform.localScale = new Vector3(m.Value.flipHoriz?-1:1, 1f, (m.Value.flipVert?-1:1));
				
				DetatchedSerialization.Reset(spIns);
				if (m.Value.serializedData.Length > 0 && !DetatchedSerialization.Deserialize(spIns, m.Value.serializedData, true))
				{
					m.Value.serializedData = string.Empty;
				}
			}
			
			// Runs only after every child exists, so the uniqueness fix and the random sub-tile
			// choice see the whole layer.
			AssertObjectUniqueness.FixObjects(baseOfModels);
			RandomizedSubTile.RandomizeAll(baseOfModels);
		}
		else
		{
			EmitPrefabDifferences();
		}
	}
	
	
	/// <summary>
	/// Finds each child's model by converting the child's world position back to a tile key. A
	/// deserialization exception is logged with the prefab name and tile and does not stop the
	/// other children.
	/// </summary>
	public void EmitPrefabDifferences()
	{
		foreach(Transform i in baseOfModels.transform)
		{
			ModelMap.ModelInstance mi = models.At(TileBase.WorldToLocal(i.position));
			if( mi != null)
			{
				if (mi.serializedData.Length > 0)
				{
					try
					{
						DetatchedSerialization.Deserialize(i.gameObject, mi.serializedData, false);
					}
					catch(System.Exception e)
					{
						Debug.Log("when deserializing " + mi.obj.name + " at "+ TileBase.WorldToLocal(i.position)+": " + e);
					}
				}
			}
		}
	}

	
	/// <summary>
	/// With no argument, it serializes the live object of every model. With an object, it acts only
	/// if that object is the top-level live object for its own tile. The map is written and
	/// TileBase marked dirty only when the string actually changed.
	/// </summary>
	public void SavePrefabDifferences(GameObject go = null)
	{
		if (models != null)
		{
			if (go == null)
			{
				foreach (KeyValuePair<Vector2, ModelMap.ModelInstance> kp in models)
				{
					GameObject spPar = FindLiveObjectAtPosition(kp.Key);
					
					if (spPar)
					{
						string nsd = DetatchedSerialization.Serialize(spPar);
						if (!kp.Value.serializedData.Equals(nsd))
						{
							kp.Value.serializedData = nsd;
							ZalvovexUtils.Singleton<TileBase>.Instance.MarkDirty(true);
						}
					}
				}
			}
			else
			{
				GameObject spPar = FindLiveObjectAtPosition(TileBase.WorldToLocal(go.transform.position));
				if(spPar == go)
				{
					string nsd = DetatchedSerialization.Serialize(spPar);
					ModelMap.ModelInstance mi = models.At(TileBase.WorldToLocal(go.transform.position));
					if(mi != null)
					{
						if (!mi.serializedData.Equals(nsd))
						{
							mi.serializedData = nsd;
							ZalvovexUtils.Singleton<TileBase>.Instance.MarkDirty(true);
						}
					}

				}
					
			}
		}
	}
	
	public void RemoveAt(Vector2 position)
	{
		//check if ZalvovexUtils.Singleton<TileBase>.Instance is disabled
		if(!ZalvovexUtils.Singleton<TileBase>.Instance.enabled)return;
		CreateBaseOfModels();
		
		// Snaps to the tile centre, e.g. (3.9, -0.2) becomes (3.5, -0.5).
		position.x = Mathf.Floor(position.x) + 0.5f;
		position.y = Mathf.Floor(position.y) + 0.5f;
		
		GameObject childObj = FindLiveObjectAtPosition(position);
		
		// The map entry is removed only when a live object was found for it.
		if (childObj)
		{
			//delete
			DestroyImmediate(childObj);
			models.RemoveAt(position);
		}
	}
	
	public void Add(GameObject obj, Vector2 position, int rotation = 0)
	{
		//check if ZalvovexUtils.Singleton<TileBase>.Instance is disabled
		if(!ZalvovexUtils.Singleton<TileBase>.Instance.enabled)return;
		
		CreateBaseOfModels();
		position.x = Mathf.Floor(position.x) + 0.5f;
		position.y = Mathf.Floor(position.y) + 0.5f;
		
		// Starts with empty serialized data, so the new child gets plain prefab defaults. Only
		// that one child is then built.
		ModelMap.ModelInstance ins = new ModelMap.ModelInstance(obj, string.Empty);
		ins.rotation = (byte)rotation;
		models.Add(position, ins);
		
		RegenerateChild(position);
	}
	
	public void RotateAt(Vector2 position)
	{
		//check if ZalvovexUtils.Singleton<TileBase>.Instance is disabled
		if(!ZalvovexUtils.Singleton<TileBase>.Instance.enabled)return;
		CreateBaseOfModels();
		
		position.x = Mathf.Floor(position.x) + 0.5f;
		position.y = Mathf.Floor(position.y) + 0.5f;
		
		ModelMap.ModelInstance mi = models.At(position);
		if (mi != null)
		{
			// Cycles through 0 to 3 and turns the existing child in place, with no rebuild.
			mi.rotation = (byte)((mi.rotation + 1) % 4);
			GameObject childObj = FindLiveObjectAtPosition(position);
			if (childObj)
			{
				childObj.transform.rotation = Quaternion.Euler(0, mi.rotation * 90, 0);
			}
			
		}
	}
	public void SetRotationAt(Vector2 position, byte rotation)
	{
		//check if ZalvovexUtils.Singleton<TileBase>.Instance is disabled
		if(!ZalvovexUtils.Singleton<TileBase>.Instance.enabled)return;
		CreateBaseOfModels();
		
		position.x = Mathf.Floor(position.x) + 0.5f;
		position.y = Mathf.Floor(position.y) + 0.5f;
		
		ModelMap.ModelInstance mi = models.At(position);
		if (mi != null)
		{
			mi.rotation = rotation;
			GameObject childObj = FindLiveObjectAtPosition(position);
			if (childObj)
			{
				childObj.transform.rotation = Quaternion.Euler(0, mi.rotation * 90, 0);
			}
			
		}
	}
	
	/// <summary>
	/// Looks up the key exactly, without snapping, and returns the prefab rather than the placed
	/// instance.
	/// </summary>
	public GameObject GetModelAtPosition(Vector2 position)
	{
		ModelMap.ModelInstance mi = models.At(position);
		if (mi != null)
			return mi.obj;
		return null;
	}
	
	/// <summary>
	/// Returns null when the map has no model at the snapped tile. On a cache miss it logs and
	/// falls back to a linear scan for a child within a squared distance of 0.1 (about 0.32 units).
	/// </summary>
	public GameObject FindLiveObjectAtPosition(Vector2 position)
	{
		position.x = Mathf.Floor(position.x) + 0.5f;
		position.y = Mathf.Floor(position.y) + 0.5f;
		
		if (models.At(position) == null)
			return null;
		GameObject ret;
		if (liveObjects.TryGetValue(position, out ret))
			return ret;
			
		Debug.Log("Object not found in liveobjects!!");
		
		GameObject childObj = null;
		
		for (int i = 0; i < baseOfModels.transform.childCount; i++)
		{
			Transform child = baseOfModels.transform.GetChild(i);
			if((TileBase.WorldToLocal(child.position) - position).sqrMagnitude < 0.1f)
			{
				childObj = child.gameObject;
				break;
			}
		}
		return childObj;
	}

	public bool CheckLocked()
	{
		return locked;
	}


    public void FillWithFillData(Bounds size, bool checkOtherPlanesToo = false)
	{
	}
	
	public void FillWithFillData(bool checkOtherPlanesToo = false)
	{
	}
	
	public void ResetAllToDefault()
	{
	}
}
