// Stand-in for NGUI's UISprite (NGUI 2.x): keeps its atlas and sprite name.
using UnityEngine;

public class UISprite : UIWidget {
	public UIAtlas atlas;
	public string spriteName;

	public UIAtlas.Sprite GetAtlasSprite() {
		return atlas.GetSprite(spriteName);
	}

	// One local unit per atlas pixel.
	public void MakePixelPerfect() {
		Rect outer = GetAtlasSprite().outer;
		transform.localScale = new Vector3(outer.width, outer.height, 1f);
	}
}
