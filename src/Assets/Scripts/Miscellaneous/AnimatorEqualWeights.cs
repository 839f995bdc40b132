/*
 * Gives every animator layer the same weight, e.g. 0.25 each with four layers.
 */
using UnityEngine;

public class AnimatorEqualWeights : MonoBehaviour {
	public Animator animatorToUse;

	void Start() {
		for (int i = 0; i < animatorToUse.layerCount; i++) {
			animatorToUse.SetLayerWeight(i, 1f / animatorToUse.layerCount);
		}
	}
}
