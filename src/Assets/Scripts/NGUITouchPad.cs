/*
 * Works as a virtual joystick. A press records the touch id and start point. Each Update reads
 * that touch, turns its offset into a vector in pad-size units of length at most 1, and moves the
 * background and marker to show it. GetDelta hands the vector out, or zero while paused or
 * released.
 */
using UnityEngine;

public class NGUITouchPad : MonoBehaviour
{
	int touchId = -1;
	
	bool pressed;
	Vector2 dragStart;
	Vector2 dragDiffUnits;
	Vector2 dragEnd;
	
	[GameVar]
	public float targetSizePixels = 100;

	[GameVar]
	public float targetSizeInches = 1;

	[GameVar]
	public float maxedAt = 0.5f;
	
	[GameVar]
	public bool dragOnEdge = true;

	[GameVar]
	public float dragOnEdgeBorder = 2;
	
	[GameVar]
	public float deadZone;

	public GameObject background;
	public GameObject marker;
	
	[GameVar]
	public bool normalized;
	
	[GameVar]
	public int directions;
	
	[GameVar]
	public bool hideTouchPad;
	
	Vector3 backgroundPos;
	Vector3 markerPos;
	
	Collider coll;
	
	void Start(){
		
		// When the screen dpi is known, the pad size becomes targetSizeInches times dpi and
		// overrides targetSizePixels.
		if(Screen.dpi > 0){
			targetSizePixels = Screen.dpi * targetSizeInches;
		}
		
		backgroundPos = background.transform.localPosition;
		markerPos = marker.transform.localPosition;
		
		coll = GetComponent<Collider>();
	}

	void OnPress(bool pressed){
		this.pressed = pressed;
		
		if(this.pressed){
			dragStart = UICamera.currentTouch.pos;
			
			dragDiffUnits = Vector2.zero;
			
			touchId = UICamera.currentTouchID;
		}
	}
	
	void Update () {
		if(background){
			if(pressed){
				Vector3 position = UICamera.currentCamera.ScreenToWorldPoint(dragStart);
				background.transform.position = position;
			} else {
				background.transform.localPosition = backgroundPos;
			}
			
			if(hideTouchPad)
				background.SetActive(pressed);
		}
		
		if(marker){
			if(hideTouchPad)
				marker.SetActive(pressed);

			if(pressed){
				SetMarkerPosition(dragStart + dragDiffUnits*targetSizePixels);
			} else {
				marker.transform.localPosition = markerPos;
			}
		}

		coll.enabled = !PlayerBombTargeter.canBomb;

		// The count check keeps GetRealTouch from reading a touch index that no longer exists.
		if(pressed && !ShmTime.paused && ShmUtils.Singleton<ZalvovexInput>.Instance.GetTouchCount() > touchId){
			Vector2 pos = ShmUtils.Singleton<ZalvovexInput>.Instance.GetRealTouch(touchId);
			Vector2 dif = pos-dragStart;

			if(directions > 0){
				float angle = ShmMath.SignedAngleBetween(Vector2.up, dif, Vector2.right);
				// This is integer division: with directions 4 the step is 45, so a drag at 30
				// degrees snaps to 45 and keeps its length.
				float step = 180/directions;
				angle = Mathf.Round(angle/step)*step;

				dif = ShmMath.VectorFromAngle(angle*Mathf.Deg2Rad)*dif.magnitude;
			}

			dragDiffUnits = Vector2.ClampMagnitude(dif/targetSizePixels, 1);

			// Past maxedAt the vector jumps to full length; with maxedAt 0.5, a drag of 0.6 units
			// reads as 1.
			if(dragDiffUnits.sqrMagnitude > ShmMath.Sqr(maxedAt)){
				dragDiffUnits.Normalize();
			}
			
			// Once the finger is dragOnEdgeBorder pad sizes away, the start point is pulled along
			// so it stays one clamped vector behind the finger.
			if(dragOnEdge && (dif.magnitude/targetSizePixels) >= dragOnEdgeBorder){
				dragStart = pos - dragDiffUnits*targetSizePixels;
			}
			
			if(dragDiffUnits.sqrMagnitude < ShmMath.Sqr(deadZone)){
				dragDiffUnits = Vector2.zero;
			}
		}
	}

	void SetMarkerPosition(Vector2 pos){
		Vector3 position = UICamera.currentCamera.ScreenToWorldPoint(pos);
		marker.transform.position = position;
	}

	public Vector2 GetDelta(){
		if(ShmTime.paused)
			return Vector2.zero;
		
		if(!pressed)
			return Vector2.zero;

		return normalized? dragDiffUnits.normalized : dragDiffUnits;
	}

	void OnMenuChange(){
		OnPress(false);
	}
}
