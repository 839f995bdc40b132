// Stand-in for NGUI's UIDragObject (NGUI 2.x): only its drag effect kinds are used.
using UnityEngine;

public class UIDragObject : MonoBehaviour {
	public enum DragEffect { None, MomentumAndSpring }
}
