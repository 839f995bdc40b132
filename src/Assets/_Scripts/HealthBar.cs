/*
 * Each frame sets the material's _AlphaCutoff to the named resource's current amount over its max
 * from Start, so 30 of 100 gives 0.3.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	float max = 0;
	
	[ResourcePopup.PopUp]
	public string resource;
	
	Renderer cachedRenderer;
	
	int resCode;
	
	void Awake()
	{
		cachedRenderer = renderer;
	}
	
	void Start()
	{
		var resType = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(resource);
		max = resType.max;
		resCode = resType.identifier;
	}
	
	
	void Update()
	{
		float current = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(resCode);
		
		float ratio = current / max;
		
		cachedRenderer.material.SetFloat("_AlphaCutoff", ratio);
	}
}
