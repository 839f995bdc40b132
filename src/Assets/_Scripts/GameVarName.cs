/*
 * Applies cached game vars to its GameObject on Awake in play mode only.
 */
using UnityEngine;
using static DetatchedSerialization;

[ExecuteInEditMode]
public class GameVarName : MonoBehaviour
{
	public string gameVarName
	{
		get
		{
			return GameVarManager.GetName(gameObject);
		}
	}

	void Awake()
	{
		if (Application.isPlaying)
			GameVarManager.LoadGameVars(gameObject);
	}

}
