/*
 * Tints an object's renderers by swapping in copied materials. Awake collects renderers that have
 * a _Color property, AddColor records tint colors with end times, and RareUpdate applies the
 * product of those colors on every tick. When every tint has expired the list is emptied and the
 * original shared materials come back. Each distinct color has one entry, taken from and returned
 * to an object pool. UpdateColorInfo must be called whenever other code changes a collected
 * renderer's materials, so that later restores use the new ones.
 */
using UnityEngine;
using System;

public class ColorModifier : RareUpdateable {

	[Serializable]
	public class ColorModifierData {
		public float endTime;
		public Color color;
	}

	[Serializable]
	private class MaterialData {
		public Renderer renderer;
		public Material[] originalMaterials;
		public Material[] customMaterials;
	}

	private ZalvovexList<MaterialData> materialDatas = new ZalvovexList<MaterialData>();
	private ZalvovexList<ColorModifierData> colors = new ZalvovexList<ColorModifierData>();

	/// <summary>
	/// True while the renderers show their original materials.
	/// </summary>
	private bool currentColorMode = true;

	public static void AddColor(GameObject obj, Color color, float endTime) {
		if (!obj) {
			return;
		}

		var modifier = obj.GetComponent<ColorModifier>();
		if (!modifier) {
			// Added on demand, so its Awake collects from this object at that moment.
			modifier = obj.AddComponent<ColorModifier>();
		}

		modifier.AddColor(color, endTime);
	}

	public void AddColor(Color color, float endTime) {
		ColorModifierData colorModifier = null;
		for (int i = 0; i < colors.Count; i++) {
			// Equal colors share one entry; the loop keeps the last match.
			if (colors[i].color == color) {
				colorModifier = colors[i];
			}
		}

		if (colorModifier == null) {
			colorModifier = ZalvovexObjectPool<ColorModifierData>.Get();
			colorModifier.color = color;
			colorModifier.endTime = endTime;
			colors.Add(colorModifier);
		} else {
			// For example, an entry ending at 3 and a new call ending at 2.5 still ends at 3.
			colorModifier.endTime = Mathf.Max(colorModifier.endTime, endTime);
		}
	}

	public void RemoveAllColors() {
		for (int i = 0; i < colors.Count; i++) {
			ZalvovexObjectPool<ColorModifierData>.Put(colors[i]);
		}

		colors.Clear();
		SwitchRenderers(true);
	}

	public void ApplyColors() {
		if (colors.Count > 0) {
			var updated = false;
			var color = Color.white;
			for (int i = 0; i < colors.Count; i++) {
				// Expired entries stay in the list until all of them have expired; for example,
				// red (1,0,0) times blue (0,0,1) gives black.
				if (colors[i].endTime > ZalvovexTime.time) {
					color *= colors[i].color;
					updated = true;
				}
			}

			if (!updated) {
				RemoveAllColors();
			} else {
				SwitchRenderers(false);
				// Each copied material gets the product of the tints times its own original color.
				SetCustomMaterialColor(color);
			}
		}

	}

	private void Awake() {
		Collect(gameObject, false);
	}

	private void Collect(GameObject go, bool force) {
		if (force ||
			go.GetComponent<ColorCanChange>()) {
			if (go.GetComponent<Renderer>()) {
				var renderer = go.renderer;
				// Only the first shared material is checked for _Color, but all of them are
				// copied.
				if (renderer.sharedMaterial.HasProperty("_Color")) {
					var data = ZalvovexObjectPool<MaterialData>.Get();
					data.renderer = renderer;
					data.originalMaterials = renderer.sharedMaterials;
			
					data.customMaterials = new Material[data.originalMaterials.Length];
					for (int i = 0; i < data.customMaterials.Length; i++) {
						// Working on copies means tinting never changes the shared assets.
						data.customMaterials[i] = new Material(data.originalMaterials[i]);
					}

					materialDatas.Add(data);
				}
			}

			// parse children
			for (int i = 0; i < go.transform.childCount; i++) {
				Collect(go.transform.GetChild(i).gameObject, true);
			}
		}
	}

	private void SwitchRenderers(bool original) {
		// Skips reassigning when the renderers are already in the requested mode.
		if (currentColorMode != original) {
			currentColorMode = original;

			for (int i = 0; i < materialDatas.Count; i++) {
				materialDatas[i].renderer.sharedMaterials = 
				original ? 
					materialDatas[i].originalMaterials :
					materialDatas[i].customMaterials;
			}
		}
	}

	private void SetCustomMaterialColor(Color color) {
		for (int i = 0; i < materialDatas.Count; i++) {
			for (int j = 0; j < materialDatas[i].customMaterials.Length; j++) {
				materialDatas[i].customMaterials[j].color = color * materialDatas[i].originalMaterials[j].color;
			}
		}
	}

	private void OnDeath() {
		RemoveAllColors();
	}

	protected override void RareUpdate() {
		ApplyColors();
	}

	public static void UpdateColorInfo(Renderer renderer, Material[] newMaterials) {
		var top = renderer.transform;
		// Climbs to the hierarchy root so that modifiers anywhere in the hierarchy are found.
		while (top.parent != null) {
			top = top.parent;
		}

		var colorModifiers = top.GetComponentsInChildren<ColorModifier>();
		for (int i = 0; i < colorModifiers.Length; i++) {
			for (int j = 0; j < colorModifiers[i].materialDatas.Count; j++) {
				var data = colorModifiers[i].materialDatas[j];
				if (data.renderer == renderer) {
					data.originalMaterials = newMaterials;
					// The fresh copies have no tint yet; the next ApplyColors recolors them.
					data.customMaterials = new Material[newMaterials.Length];
					for (int k = 0; k < data.customMaterials.Length; k++) {
						data.customMaterials[k] = new Material(data.originalMaterials[k]);
					}
				}
			}
		}
	}
}
