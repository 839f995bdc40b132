/*
 * On devices rated Normal speed, attaches a shadow instance as a child, centred on the object and
 * scaled uniformly by shadowSize; other speeds get no shadow.
 */
using UnityEngine;

public class HasShadow: MonoBehaviour {
	[GameVar (false)]
	public float shadowSize = 1f;

	void Awake() {
		if(ShmUtils.Singleton<DeviceSpeedManager>.Instance.speed == DeviceSpeedManager.Speed.Normal) {
			GameObject shadow = Instantiate(ShmUtils.Singleton<NTDSettings>.Instance.shadow) as GameObject;
			shadow.transform.parent = transform;
			shadow.transform.localScale = Vector3.one * shadowSize;
			shadow.transform.localPosition = Vector3.zero;
		}
	}
}
