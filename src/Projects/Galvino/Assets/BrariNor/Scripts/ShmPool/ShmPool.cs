/*
 * Reuses GameObject instances per prefab instead of instantiating anew. Get pops a stored instance
 * or instantiates one tagged with a ShmPooled link to its prefab, then parents it under
 * baseOfInstances; Put pushes it back onto that prefab's stack and deactivates it under
 * baseOfPrefabs. A reused instance is queued in objectsToStart and activated by the next Update,
 * which re-sends Start because Put cleared its started flag. CallBack listeners hear of each
 * instance the pool instantiates while pooling is on, and a coroutine prewarms the stacks after
 * startup. Reset, run from Awake, must precede any Get or Put.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShmPool : ShmUtils.Singleton<ShmPool> {
	const int poolCheckInterval = 1024;
	
	public bool enablePooling = true;
	public int preWarmObjectCount = 2;
	
	/// <summary>
	/// Each prefab maps to a LIFO stack of its deactivated instances, so the most recently returned
	/// one is reused first.
	/// </summary>
	Dictionary<GameObject, Stack<GameObject>> pool;
	HashSet<GameObject> objectsToStart;
	
	public GameObject baseOfPrefabs;
	public GameObject baseOfInstances;
	public bool debugInfo;
	
	public List<GameObject> preWarm;
	
	public interface CallBack
	{
		void OnInstantiate(GameObject pooled);
	}

	ZalvovexList<CallBack> callBacks = new ZalvovexList<CallBack>();
	
	/// <summary>
	/// With runOnExisting the new listener also sees each active ShmPooled in the scene and each
	/// stored instance, since FindObjectsOfType skips the inactive ones held in the stacks.
	/// </summary>
	public void AddCallBack(CallBack callBack, bool runOnExisting = true)
	{
		callBacks.Add(callBack);
		if (runOnExisting)
		{
			var pooled = FindObjectsOfType(typeof(ShmPooled)) as ShmPooled[];

			for (int i = 0; i < pooled.Length; i++)
			{
				callBack.OnInstantiate(pooled[i].gameObject);
			}

			foreach (var stack in pool.Values)
			{
				foreach (var instance in stack)
				{
					callBack.OnInstantiate(instance);
				}
			}
		}
	}

	public void RemoveCallBack(CallBack callBack)
	{
		callBacks.Remove(callBack);
	}

	void Awake()
	{
		Reset();
		
	}

	void Start()
	{
		if ( preWarm != null && preWarm.Count > 0 && enablePooling && ShmUtils.Singleton<TileBase>.Instance && Application.isPlaying )
			StartCoroutine(PreWarmObjects());
	}
	
	IEnumerator PreWarmObjects()
	{
		for ( int i = 0; i < 5; i++ )
			yield return null;
		
		// Makes preWarmObjectCount copies of each non-null prefab, one per frame: 3 prefabs with a
		// count of 2 give 6 instances over 6 frames.
		for ( int i = 0; i < preWarm.Count; ++i )
		{
			for ( int j = 0; j < preWarmObjectCount; ++j )
			{
				if ( preWarm[i] )
				{
					GameObject instance = Instantiate( preWarm[i] ) as GameObject;
					
					// Each instance needs a link back to the prefab
					ShmPooled pooled = instance.AddComponent<ShmPooled>();
					pooled.prefab = preWarm[i];
					
					// inform listeners like databridge to setup mediators
					for (int k = 0; k < callBacks.Count; k++)
					{
						callBacks[k].OnInstantiate(instance);
					}
					Put( instance );
					// Put cleared started, so setting it here makes the first reuse skip the Start
					// broadcast in StartObject.
					pooled.started = true;
					
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// With reCreate false the bases stay destroyed, after which Put destroys returned instances
	/// instead of storing them.
	/// </summary>
	public void Reset(bool reCreate = true)
	{
		if (baseOfPrefabs)
			Destroy(baseOfPrefabs);
		if (baseOfInstances)
			Destroy(baseOfInstances);

		if (reCreate)
		{
			baseOfPrefabs = new GameObject();
			baseOfPrefabs.name = "Prefab Pool";
			baseOfInstances = new GameObject();
			baseOfInstances.name = "Instance Pool";
		}

		pool = new Dictionary<GameObject, Stack<GameObject>>();
		objectsToStart = new HashSet<GameObject>();
	}
	
	void Update()
	{
		HashSet<GameObject> tempSet = objectsToStart;
		// Swapping in a fresh set first lets StartObject's Start broadcast queue or remove
		// instances without changing the set being iterated.
		objectsToStart = ShmObjectPool<HashSet<GameObject>>.Get();
		
		foreach ( GameObject instance in tempSet )
		{
			StartObject(instance);
		}
		
		// we also don't need the temp set anymore
		ShmCollectionPool<HashSet<GameObject>, GameObject>.Put(tempSet);
	}
	
	void StartObject(GameObject instance)
	{
		instance.SetActive(true);

		if ( instance.GetComponent<ShmPooled>().started == false )
		{
			instance.GetComponent<ShmPooled>().started = true;
			instance.BroadcastMessage("Start", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void DeactivateObject(GameObject instance)
	{
		// Removing it here stops an instance reused and returned within one frame from being
		// reactivated by Update.
		objectsToStart.Remove(instance);

		// stop all capusles, as they don't have a removeobject
		// call so they shouldn't have a deactivate
		MonoBehaviour[] behaviours = instance.GetComponentsInChildren<MonoBehaviour>();
		for ( int i = 0; i < behaviours.Length; ++i )
			behaviours[i].StopAllCoroutines();
		
		instance.SetActive(false);
		// -> also after the parent base of objects is deactivated, this doesn't happen. the previousbase of the
		// object is intact as the base was not deleted
		instance.transform.parent = baseOfPrefabs.transform;
		
		// poolable after all but still marked as started?
		instance.GetComponent<ShmPooled>().started = false;
	}

	public static GameObject Spawn(GameObject prefab)
	{
		return ShmUtils.Singleton<ShmPool>.Instance.Get(prefab);
	}

	public GameObject Get(GameObject prefab)
	{
		return Spawn(prefab, Vector3.zero, Quaternion.identity);
	}

	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return ShmUtils.Singleton<ShmPool>.Instance.Get(prefab, position, rotation);
	}

	/// <summary>
	/// Returns null outside play mode; with pooling off the copy gets no ShmPooled, so Put destroys
	/// it. A reused instance takes the position and rotation now but stays inactive until the next
	/// Update.
	/// </summary>
	public GameObject Get(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (!Application.isPlaying)
		{
			return null;
		}
		
		if ( !enablePooling )
		{
			GameObject instance = Instantiate( prefab, position, rotation ) as GameObject;
			instance.transform.parent = baseOfInstances.transform;
			return instance;
		}
		
		GameObject result = null;
		Stack<GameObject> stack;
		if ( pool.TryGetValue(prefab, out stack) && stack.Count > 0 )
		{
			result = stack.Pop();
			objectsToStart.Add(result);
		}
		else
		{
			result = Instantiate( prefab, position, rotation ) as GameObject;
			// Each instance needs a link back to the prefab
			result.AddComponent<ShmPooled>().prefab = prefab;
			
			// inform listeners like databridge to setup mediators
			for (int i = 0; i < callBacks.Count; i++)
			{
				callBacks[i].OnInstantiate(result);
			}
		}

		result.transform.parent = baseOfInstances.transform;
		result.transform.position = position;
		result.transform.rotation = rotation;
		return result;
	}

	public static void Despawn(GameObject instance)
	{
		if (Application.isPlaying)
		{
			var pool = ShmUtils.Singleton<ShmPool>.Instance;
			if (pool)
				pool.Put(instance);
		}
	}

	public void Put(GameObject instance)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		
		// Empty instance?
		if ( instance == null || !instance )
			return;
		
		// or no longer existing?
		if ( instance.transform == null || !instance.transform )
			return;
		
		// If the pool was destroyed put just destroy the object
		if ( !enablePooling || !baseOfPrefabs )
		{
			Destroy( instance );
			return;
		}
		
		GameObject prefab = null;
		ShmPooled pooled = instance.GetComponent<ShmPooled>();
		if ( pooled )
			prefab = pooled.prefab;
		
		// Destroy this object if we don't know the prefab
		if ( !prefab )
		{
			Destroy( instance );
			return;
		}
		
		// DetatchedSerialization.Reset runs once per instance, as the pool never clears the flag
		// it sets here.
		if ( !pooled.detachedReset )
		{
			pooled.detachedReset = true;
			DetatchedSerialization.Reset(instance);
		}

		Stack<GameObject> stack;
		if (!pool.TryGetValue(prefab, out stack))
		{
			stack = new Stack<GameObject>();
			pool.Add(prefab, stack);
		}
		
		stack.Push( instance );
		DeactivateObject(instance);
	}
}

/// <summary>
/// ShmPool's singleton lookup also finds this type, because FindObjectOfType matches derived types.
/// </summary>
public class ZalvovexPool : ShmPool {}
