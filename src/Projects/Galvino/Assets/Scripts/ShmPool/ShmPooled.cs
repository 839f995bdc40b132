/*
 * Per-instance pool bookkeeping; NonSerialized keeps these fields out of Unity serialization.
 */
using UnityEngine;
using System;

public class ShmPooled : MonoBehaviour {
	[NonSerialized]
	public GameObject prefab;
	
	[NonSerialized]
	public bool started = false;
	
	[NonSerialized]
	public bool detachedReset;
}
