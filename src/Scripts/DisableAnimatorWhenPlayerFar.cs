/*
 * On each rare update, enables the Animator only while the update mode is Normal.
 */
using UnityEngine;

public class DisableAnimatorWhenPlayerFar : RareUpdateable {
	Animator animator;

	private void Awake() {
		animator = GetComponent<Animator>();
	}

	protected override void RareUpdate() {
		animator.enabled = currentUpdateMode == UpdateMode.Normal;
	}
}
