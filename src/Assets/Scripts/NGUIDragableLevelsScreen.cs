/*
 * Scrolls moveObjects horizontally by placing each at (currentX, 0, 0). A drag scrolls only while
 * the buttons' bounds still extend past the left or right marker in the drag's direction. When a
 * focused button lies outside the markers, the content scrolls toward it at scrollToButtonSpeed
 * units per real-time second.
 */
using UnityEngine;

public class NGUIDragableLevelsScreen : MonoBehaviour {
	public GameObject leftMarker;
	public GameObject rightMarker;
	public GameObject buttons;
	public GameObject [] moveObjects;
	[GameVar (true, "")]	public float scrollToButtonSpeed = 40f;
	
	Bounds buttonsBounds;
	
	float leftBound {
		get { return leftMarker.transform.localPosition.x; }
	}
	float rightBound {
		get { return rightMarker.transform.localPosition.x; }
	}
	
	float currentX;
	float lastTime;
	void Start () {
		currentX = 0;
		lastTime = ZalvovexTime.realTime;
	}
	void Update () {
		float delta = ZalvovexTime.realTime - lastTime;
		lastTime = ZalvovexTime.realTime;
		// Recomputed every frame and cached, because OnDrag tests these bounds.
		buttonsBounds = NGUIMath.CalculateRelativeWidgetBounds (transform, buttons.transform);
		
		var oldX = currentX;
		var activeButton = NGUIButtonGroupManager.activeButton;
		if (activeButton) {
			var buttonBounds = NGUIMath.CalculateRelativeWidgetBounds (transform, activeButton.transform);
			// A focused button left of the left marker pushes the content right (positive x), and
			// one right of the right marker pushes it left.
			if (buttonBounds.min.x < leftBound) {
				currentX += scrollToButtonSpeed * delta;
			} else if (buttonBounds.max.x > rightBound) {
				currentX -= scrollToButtonSpeed * delta;
			}
		}
		if (oldX != currentX) {
			MoveAllTo (currentX);
		}
	}
	public void OnDrag (Vector2 diff) {
		var horDiff = diff.x;
		if (buttonsBounds.min.x < leftBound && horDiff > 0) {
			currentX += horDiff;
		} else if (buttonsBounds.max.x > rightBound && horDiff < 0) {
			currentX += horDiff;
		} 
		
		MoveAllTo (currentX);
	}
	
	void MoveAllTo (float x) {
		for (int i = 0; i < moveObjects.Length; ++i) {
			moveObjects [i].transform.localPosition = new Vector3 (x, 0, 0);
		}
	}
}
