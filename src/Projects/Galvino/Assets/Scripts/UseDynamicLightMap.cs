/*
 * On Start, when NTDSettings exists, passes this renderer's material, or with recursive this
 * GameObject, to DynamicLightMap.
 */
using UnityEngine;

public class UseDynamicLightMap : MonoBehaviour {
	public bool recursive = true;
	void Start ()
	{
		if (ShmUtils.Singleton<NTDSettings>.Instance)
		{
			if (!recursive)
			{
					ShmUtils.Singleton<DynamicLightMap>.Instance.SetupMat(renderer.material);
			}
			else
			{
					ShmUtils.Singleton<DynamicLightMap>.Instance.SetupMatRecursive(gameObject);
			}
		}
	}
}
