/*
 * Swaps a sprite between a normal and a selected sprite name from one atlas. The atlas and
 * normal-name setters also push their value to the UISprite at once, while a new selected name
 * only shows on the next SetSelected call. Awake starts the button unselected.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class NGUISelectableButton : MonoBehaviour
{
	[SerializeField][HideInInspector] UIAtlas mAtlas;
	[SerializeField][HideInInspector] string mSpriteName;
	[SerializeField][HideInInspector] string mSelectedSpriteName;
	
	UISprite sprite;
	
	public UIAtlas atlas {
		get {
			return mAtlas;
		}
		set {
			mAtlas = value;
			GetComponent<UISprite>().atlas = mAtlas;
		}
	}

	public string spriteName {
		get {
			return mSpriteName;
		}
		set {
			mSpriteName = value;
			GetComponent<UISprite>().spriteName = mSpriteName;
		}
	}
	
	public string selectedSpriteName
	{
		get {
			return mSelectedSpriteName;
		}
		set {
			mSelectedSpriteName = value;
		}
	}
	
	void Awake() {
		sprite = GetComponent<UISprite>();
		SetSelected(false);
	}
	
	public void SetSelected(bool selected){
		sprite.atlas = atlas;
		if(selected){
			sprite.spriteName = selectedSpriteName;
		} else {
			sprite.spriteName = spriteName;
		}
	}
}
