/*
 * Under ExecuteInEditMode, outside play mode, destroys this object unless its ModelPlane still
 * names it as baseOfModels; DestroyAll removes each found instance immediately.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BaseOfModels : MonoBehaviour
{
	public ModelPlane mp;
	
	void Start()
	{
		Update();
	}
	
	public void Update()
	{
		if (!Application.isPlaying)
		{
			if (!mp || mp.baseOfModels != gameObject)
			{
				DestroyImmediate(gameObject);
			}
		}
	}
	
	public static void DestroyAll()
	{
		BaseOfModels[] boms = FindObjectsOfType(typeof(BaseOfModels)) as BaseOfModels[];
		foreach (BaseOfModels bom in boms)
		{
			DestroyImmediate(bom.gameObject);
		}
	}
}
