/*
 * Sets each layer's weight from the list by index, so the list needs at least as many entries as
 * the animator has layers.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorSetWeights : MonoBehaviour {
	public List<float> weights;

	public Animator animatorToUse;

	void Start() {
		for (int i = 0; i < animatorToUse.layerCount; i++) {
			animatorToUse.SetLayerWeight(i, weights[i]);
		}
	}
}
