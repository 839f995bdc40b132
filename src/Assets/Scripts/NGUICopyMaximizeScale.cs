/*
 * Each frame copies the scale of the object GetRes returns, rescaled so its y component is 1.
 */
using UnityEngine;

public class NGUICopyMaximizeScale : MonoBehaviour
{
	NGUIMaximizeResolution res;

	void Awake(){
		res = NGUICounterScale.GetRes(transform);
	}
	
	void Update(){
		Transform other = res.transform;
		
		transform.localScale = other.localScale * 1/other.localScale.y;
	}
}
