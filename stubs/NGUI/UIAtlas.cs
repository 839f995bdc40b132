// Stand-in for NGUI's UIAtlas (NGUI 2.x): a material and its sprites, found by name.
using UnityEngine;
using System.Collections.Generic;

public class UIAtlas : MonoBehaviour {
	[System.Serializable]
	public class Sprite {
		public string name;
		public Rect outer;
		public Rect inner;
		public float paddingLeft;
		public float paddingRight;
		public float paddingTop;
		public float paddingBottom;
	}

	public enum Coordinates { Pixels, TexCoords }

	public Material spriteMaterial;
	public Coordinates coordinates = Coordinates.Pixels;
	public List<Sprite> spriteList = new List<Sprite>();

	public Texture texture {
		get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; }
	}

	public Sprite GetSprite(string name) {
		return spriteList.Find(s => s.name == name);
	}
}
