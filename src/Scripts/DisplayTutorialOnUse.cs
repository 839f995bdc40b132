/*
 * On a UseItem message, sets the tutorial resource to tutorialLevel.
 */
using UnityEngine;

public class DisplayTutorialOnUse : MonoBehaviour {

	public float tutorialLevel;
	
	public void UseItem() {
		ResourceManager.Instance.SetResource("tutorial", tutorialLevel);
	}
}
