/*
 * Converts one resource into another every frame at speed units per second, awarding the second
 * only when UseResource reports that the first was spent; for example, speed 2 over a 0.5 s frame
 * trades 1 unit for 1.
 */
using UnityEngine;

public class AutomaticResourceTransform : MonoBehaviour
{
	[ResourcePopup.PopUp]
	public string useType;
    [ResourcePopup.PopUp]
    public string awardedType;
	
	public float speed;
	
	private int useCode;
	private int awardCode;
	
	private ResourceManager resman;
		
	void Awake()
	{
		resman = ShmUtils.Singleton<ResourceManager>.Instance;
	}
	
    void Start()
    {
		useCode = ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType(useType).identifier;
		awardCode = ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType(awardedType).identifier;
    }

	void Update ()
	{
		float delta = (speed * ShmTime.deltaTime);
		if (resman.UseResource(useCode,	delta))
		{
			resman.AddResource(awardCode, delta, ResourceManager.AdditionSource.extra);
		}
	}
}
