/*
 * Randomizes a light's range, colour and height above the tile surface once on Start, in edit mode
 * as well. Example: a Random.value of 0.5 gives a range of 5.5 with the default limits.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RandomLight : MonoBehaviour 
{
	public float minRange = 1.0f;
	public float maxRange = 10.0f;

	public float minHeight = 0.1f;
	public float maxHeight = 1.5f;

	void Start() 
	{
		light.range = minRange + Random.value * (maxRange - minRange);
		light.color = new Color(Random.value, Random.value, Random.value);

		transform.position = TileBase.WorldToWorld(transform.position, minHeight + Random.value * (maxHeight - minHeight));
	}
}
