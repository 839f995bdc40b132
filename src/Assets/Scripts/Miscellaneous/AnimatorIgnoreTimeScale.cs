/*
 * Drives layer 0 from ZalvovexTime.realTime, replaying the state current at Awake as a normalized
 * time that loops every 10 seconds; at 23 seconds it plays at 0.3.
 */
using UnityEngine;

public class AnimatorIgnoreTimeScale : MonoBehaviour {
	public string state = "idle";

	Animator animator;

	float totalTime;

	int nameHash;

	void Awake() {
		animator = GetComponent<Animator>();
		nameHash = animator.GetCurrentAnimatorStateInfo(0).nameHash;
		totalTime = 10;
	}

	void Update() {
		var currTime = (ZalvovexTime.realTime % totalTime) / totalTime;
		animator.Play(nameHash, 0, currTime);
	}
}
