/*
 * Shrinks this object uniformly when the screen is narrower than the target aspect. A 1280x720
 * target (1.78) on a 4:3 screen (1.33) gives 0.75; wider screens keep 1.
 */
using UnityEngine;

[ExecuteInEditMode() ]
public class NGUIMaximizeResolution : MonoBehaviour {
	
	public float targetWidth = 1280;
	public float targetHeight = 720;
	// Use this for initialization
	void Start()
	{
		float targetSize = targetWidth / targetHeight;
		float screenSize = (float)Screen.width / (float)Screen.height;
		
		float mulitplyBy = 1.0f;
		if ( targetSize > screenSize )
		{
			mulitplyBy = screenSize/ targetSize;
		}
		transform.localScale = new Vector3(mulitplyBy,mulitplyBy,mulitplyBy);
	}
}
