/*
 * Sets the named texture property to the TileBase singleton's dynamic light map. It does this on
 * one material, or on the material of every renderer under an object, inactive ones included.
 */
using UnityEngine;

public class DynamicLightMap : ShmUtils.Singleton<DynamicLightMap> {
	public string texturePropertyName = "_DynamicLightMap";

	public void SetupMat(Material mat)
	{
		mat.SetTexture(texturePropertyName, ShmUtils.Singleton<TileBase>.Instance.dynamicLightMap);
	}

	public void SetupMatRecursive(GameObject go)
	{
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			SetupMat(r.material);
		}
	}
}
