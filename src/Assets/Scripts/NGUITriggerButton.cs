/*
 * On click, activates each toEnable object, then deactivates each toDisable object, so an object
 * in both lists ends up inactive.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUITriggerButton : MonoBehaviour
{
	public List<GameObject> toEnable;
	public List<GameObject> toDisable;

	void OnClick(){
		foreach(GameObject obj in toEnable){
			obj.SetActive(true);
		}
		
		foreach(GameObject obj in toDisable){
			obj.SetActive(false);
		}
	}
}
