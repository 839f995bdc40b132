// Stand-in for NGUI's UICamera (NGUI 2.x): the UI camera and the touch being delivered; Touch and Drag (stand-in only) deliver a touch to a named object.
using UnityEngine;
using System.Collections.Generic;

public class UICamera : MonoBehaviour {
	public class MouseOrTouch {
		public Vector2 pos;
		public GameObject current;
	}

	static List<UICamera> mList = new List<UICamera>();

	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;
	public static Camera currentCamera;

	// The camera of the first enabled UICamera.
	public static Camera mainCamera {
		get { mList.RemoveAll(c => !c); return mList.Count > 0 ? mList[0].GetComponent<Camera>() : null; }
	}

	void OnEnable() {
		mList.Add(this);
	}

	void OnDisable() {
		mList.Remove(this);
	}

	// A finger put down on go and lifted again without moving: OnPress(true), OnPress(false), OnClick.
	public static void Touch(GameObject go) {
		if (!BeginTouch(go)) return;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		EndTouch();
	}

	// A finger put down on go, moved by each delta in turn (one OnDrag each), then lifted: a drag is no click.
	public static void Drag(GameObject go, params Vector2[] deltas) {
		if (!BeginTouch(go)) return;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		foreach (Vector2 delta in deltas) {
			currentTouch.pos += delta;
			go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		}
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		EndTouch();
	}

	// A finger put down on go and held (down), or lifted from it (!down): OnPress only, so frames can run while it is held.
	public static void Press(GameObject go, bool down) {
		if (!BeginTouch(go)) return;
		go.SendMessage("OnPress", down, SendMessageOptions.DontRequireReceiver);
		EndTouch();
	}

	// As in NGUI, only an active object whose collider (if any) is enabled can be touched.
	static bool BeginTouch(GameObject go) {
		Collider c = go.GetComponent<Collider>();
		if (!go.activeInHierarchy || (c != null && !c.enabled)) return false;
		currentCamera = mainCamera;
		currentTouchID = 0;
		currentTouch = new MouseOrTouch();
		currentTouch.current = go;
		if (currentCamera != null) currentTouch.pos = currentCamera.WorldToScreenPoint(go.transform.position);
		return true;
	}

	static void EndTouch() {
		currentTouch = null;
		currentTouchID = -1;
	}
}
