using UnityEngine;
using static ShmUtils;
using Hedgehog.Json;

public class MissionManager : Singleton<MissionManager>
{
	public UILabel label;
	
	public void AddNewMission()
	{
		new GameObject("New mission"){transform={parent = transform}}.AddComponent<Mission>();
	}

	public void RunActiveMissionCheck()
	{		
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
