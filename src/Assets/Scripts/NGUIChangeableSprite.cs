using UnityEngine;

/// <summary>
/// Creates a sprite. The main difference is that if its scale changes it still
/// maintains its aspect ratio.
/// </summary>
public class NGUIChangeableSprite : MonoBehaviour {
	/// <summary>
	/// Whether when the scale changes we should preserve the width or the height.
	/// </summary>
	[GameVar (true, "")]	public bool matchToWidth = true;
	
	UISprite sprite;
	void Awake () {
		// A UISprite is added if none exists, so the forwarding properties below always have a
		// sprite once Awake has run.
		sprite = GetComponent <UISprite> ();
		if (sprite == null) sprite = gameObject.AddComponent <UISprite> ();
	}
	
	/// <value>
	/// The atlas used by the sprite.
	/// </value>
	public UIAtlas atlas {
		get { return sprite.atlas; }
		set { sprite.atlas = value; }
	}
	
	/// <value>
	/// The color of the sprite.
	/// </value>
	public Color color {
		get { return sprite.color; }
		set { sprite.color = value; }
	}
	
	/// <value>
	/// The name of the sprite.
	/// </value>
	public string spriteName {
		get { return sprite.spriteName; }
		set {
			sprite.spriteName = value;
			
			var atlasSprite = sprite.GetAtlasSprite ();
			// The aspect ratio is padded height over padded width. A padded sprite 100 wide and 50
			// high gives 0.5, so with matchToWidth a scale x of 200 yields y 100.
			float aspectRatio = 
				(atlasSprite.inner.height + atlasSprite.paddingBottom + atlasSprite.paddingTop) / 
					(atlasSprite.inner.width + atlasSprite.paddingLeft + atlasSprite.paddingRight);
			if (matchToWidth) {
				transform.localScale = new Vector3 (transform.localScale.x, Mathf.Abs (aspectRatio * transform.localScale.x), transform.localScale.z);
			} else {
				transform.localScale = new Vector3 (transform.localScale.y / aspectRatio, transform.localScale.y, transform.localScale.z);
			}
		}
	}
	
}
