/*
 * On Awake, instantiates the settings and map database prefabs only when their singletons do not
 * exist yet.
 */
using UnityEngine;

public class CreateMapObjectsIfNecessary : MonoBehaviour {

	public GameObject NTDPrefab;
	public GameObject MapDataBasePrefab;

	void Awake() {
		if (!NTDSettings.Instance) {
			Instantiate(NTDPrefab);
		}
		
		if (!MapDataBase.Instance) {
			Instantiate(MapDataBasePrefab);
		}
	}
}
