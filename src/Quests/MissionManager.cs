/*
 * Adds mission objects under this manager, rechecks which child missions may be active, and clears
 * the saved status of every Mission in the scene.
 */
using UnityEngine;
using static ShmUtils;

public class MissionManager : Singleton<MissionManager>
{
	public UILabel label;
	
	public void AddNewMission()
	{
		new GameObject("New mission"){transform={parent = transform}}.AddComponent<Mission>();
	}

	public void RunActiveMissionCheck()
	{		
		// Inactive children are included, so waiting missions can be switched on.
		foreach (Mission mission in GetComponentsInChildren<Mission>(true))
			mission.CheckActiveMissions();
	}
	
	public void ResetAllMissions()
	{
		Mission[] missions = FindObjectsOfType(typeof(Mission)) as Mission[];
		
		foreach (Mission mission in missions)
		{
			mission.ResetSaveStatus();			
		}
	}
}
