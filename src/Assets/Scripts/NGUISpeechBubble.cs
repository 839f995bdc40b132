/*
 * Builds on-screen speech bubbles. Spawn takes the normal or tutorial prefab from a pool, puts it
 * under the front dynamic GUI layer and records the prefab, which Position later reads for base
 * scale and offset. SetText fills the label and stretches the background to fit. Update hides the
 * label, background and arrow while game time is paused.
 */
using UnityEngine;

public class NGUISpeechBubble : MonoBehaviour
{	
	public UILabel text;
	public UISprite background;
	/// <summary>
	/// Inner and outer sizes of the background atlas sprite, read in Awake; their difference is the
	/// border added around the text.
	/// </summary>
	Vector2 bgInner;
	Vector2 bgOuter;
	
	public UISprite LLArrow;
	
	[System.NonSerialized]
	public GameObject prefabObject;

	void Update(){
		
		text.enabled = !ShmTime.paused;
		
		if(background)
			background.enabled = !ShmTime.paused;
		
		if(LLArrow)
			LLArrow.enabled = !ShmTime.paused;
		
	}
	
	public static GameObject Spawn(bool tutorial=false)
	{
		GameObject prefab = null;
		
		if(!tutorial){
			prefab = ShmUtils.Singleton<NTDSettings>.Instance.speechBubble.gameObject;
		} else {
			prefab = ShmUtils.Singleton<NTDSettings>.Instance.tutorialBubble.gameObject;
		}
		
		GameObject obj = ShmPool.Spawn(prefab);
		obj.transform.parent = ShmUtils.Singleton<NTDSettings>.Instance.dynamicGUIElementsFront.transform;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		
		obj.GetComponent<NGUISpeechBubble>().prefabObject = prefab;
		
		return obj;
	}
	
	public static void SetText(GameObject bubble, string text){
		NGUISpeechBubble ngui = bubble.GetComponent<NGUISpeechBubble>();
		
		ngui.SetText(text);		
	}

	public static void Position(GameObject bubble, Vector3 root){
		NGUISpeechBubble ngui = bubble.GetComponent<NGUISpeechBubble>();
		
		// Goes from world space to screen space with the main camera, then back to a world point
		// on the UI camera, so the bubble sits over the point on screen.
		Vector3 rootScreenPos = Camera.main.WorldToScreenPoint(root);
		Vector3 uiPos = UICamera.mainCamera.ScreenToWorldPoint(rootScreenPos);
		
		GameObject prefabObject = ngui.prefabObject;
		
		bubble.transform.position = uiPos;
		bubble.transform.localScale = prefabObject.transform.localScale;
		
		if(ngui.background){
			// Flattens z to 0, then shifts by half the scaled background plus the prefab offset;
			// at bubble scale 1, a (200, 80, 1) background moves it by (100, 40, 0.5).
			bubble.transform.localPosition = new Vector3(bubble.transform.localPosition.x, bubble.transform.localPosition.y, 0) + Vector3.Scale(bubble.transform.localScale, ngui.background.transform.localScale)/2f + prefabObject.transform.localPosition;
		} else {
			bubble.transform.localPosition = new Vector3(bubble.transform.localPosition.x, bubble.transform.localPosition.y, 0);
		}
	}
	
	void Awake()
	{
		if(background){
			bgInner = new Vector2(background.GetAtlasSprite().inner.width, background.GetAtlasSprite().inner.height);
			bgOuter = new Vector2(background.GetAtlasSprite().outer.width, background.GetAtlasSprite().outer.height);
		}
	}
	
	public void SetText(string tooltipText){
			// Null or empty text leaves the label and background size unchanged.
			if(!string.IsNullOrEmpty(tooltipText)){
				// Turns a literal backslash followed by n into a real line break.
				text.text = tooltipText.Replace("\\n", "\n");
				if(background){
					Vector2 textSize = Vector2.Scale(text.font.CalculatePrintedSize(text.text, text.supportEncoding, text.symbolStyle), text.transform.localScale);
					
					float extraWidth = bgOuter.x-bgInner.x;
					float extraHeight = bgOuter.y-bgInner.y;
					
					background.transform.localScale = textSize + new Vector2(extraWidth, extraHeight);
				}
			}
	}
}
