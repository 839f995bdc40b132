/*
 * Spins a model about its vertical axis: drags turn it by their horizontal amount, and while not
 * pressed it turns at autoRotateSpeed degrees per real second.
 */
using UnityEngine;

public class NGUIRotateModelOnDrag : MonoBehaviour
{	
	public Transform rotationTarget;
	
	bool currentlyPressed = false;
	
	[GameVar]
	public float autoRotateSpeed = 10;
	
	float lastTime;

	void OnEnable(){
		currentlyPressed = false;
		// Restarting the clock here keeps the time spent disabled from showing up as one large
		// jump.
		lastTime = ShmTime.realTime;
	}

	void OnPress(bool pressed){
		currentlyPressed = pressed;
	}
	
	void OnDrag(Vector2 dir){
		rotationTarget.transform.Rotate(0, -dir.x, 0);
	}
	
	void Update() {
		float dt = ShmTime.realTime-lastTime;
		lastTime = ShmTime.realTime;
		
		if(!currentlyPressed){
			rotationTarget.transform.Rotate(0, dt*autoRotateSpeed, 0);
		}
	}
}
