/*
 * Picks count distinct objects at random from the hitables near the TargetMarker's targets and
 * gives each a RandomSpawnObject that spawns objectToSpawn. It then destroys itself whether or not
 * enough objects were found.
 */
using UnityEngine;

using static DetatchedSerialization;

[RequireComponent(typeof(TargetMarker))]
public class AddRandomSpawnObject : MonoBehaviour {
	public GameObject objectToSpawn;
	public DetachedFloat count = 1;

	void Start() {
		bool success = false;
		var tm = GetComponent<TargetMarker>();
		var temp = ZalvovexObjectPool<ZalvovexList<GameObject>>.Get();
		for (int i = 0; i < tm.targets.Count; i++) {
			var list = Hitable.FindHitables(tm.targets[i], tm.targetRadius, Hitable.AllTeams, null);
			if (list != null) {
				for (int j = 0; j < list.Count; j++) {
					// An object found near several targets is kept only once.
					if (!temp.Contains(list[j].gameObject))
						temp.Add(list[j].gameObject);
				}
			}
			Hitable.AddListToPool(list);
		}
		// Both the check and the loop compare against count as a number, so a count of 2.5 needs 3
		// objects and marks 3.
		if (temp.Count >= count) {
			Wintellect.PowerCollections.Algorithms.RandomShuffleInPlace(temp);
			for (int i = 0; i < count; i++) {
				temp[i].AddComponent<RandomSpawnObject>().objectToSpawn = objectToSpawn;
			}
			success = true;
		}
		ZalvovexCollectionPool<ZalvovexList<GameObject>, GameObject>.Put(temp);

		if (!success) {
			Debug.LogError("cannot find enough target objects!!!");
		}
		Destroy(gameObject);
	}

	void OnDrawGizmos() {
		Gizmos.DrawCube(transform.position, Vector3.one);
	}
}
