/*
 * Tracks one quest. On Awake its Requirement components are collected in ascending order; a
 * coroutine started in OnEnable polls them until all are disabled, and then the mission completes.
 * Completion is persisted in PlayerPrefsEnc under the object's GUID, and a saved completion
 * destroys the mission on load. The mission stays inactive until every mission listed in
 * activateAfter has completed or been destroyed. MissionManager rechecks this for all child
 * missions each time a mission completes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static ShmUtils;
using Wintellect.PowerCollections;

[RequireComponent(typeof(ZalvovexGuid))]
public class Mission : MonoBehaviour
{
	[NonSerialized]
	public bool missionCompleted = false; // this will be loaded from the SAVE file via PlayerPrefs
	
	List<Requirement> requirements;
	
	public string description;

	public bool save = true;
	public float updateFrequency = 0.5f;

	public List<Mission> activateAfter = new List<Mission>();
	
	/// <summary>
	/// Registry of enabled missions; deactivating a mission removes it, and reactivating adds it
	/// again.
	/// </summary>
	public static List<Mission> missions = new List<Mission>();
	
	void OnEnable()
	{
		missions.Add(this);
		StartCoroutine(CheckRequirements());
	}
	
	void OnDisable()
	{
		missions.Remove(this);
	}
	
	void Awake()
	{				
		if(Application.isPlaying)
		{
			Requirement[] found = GetComponents<Requirement>();			
			requirements = new List<Requirement>();
			foreach(Requirement req in found)
			{
				// Inserts after the last requirement with a smaller order, keeping the list
				// sorted. For example, orders [1,3] plus 2 gives [1,2,3]; if none is smaller the
				// index is -1, so it goes to the front. Equal orders end up newest-first.
				requirements.Insert(Algorithms.FindLastIndexWhere<Requirement>(requirements, (Requirement o) => o.order < req.order) + 1, req);
			}
			
			string thisGUID = GetComponent<ZalvovexGuid>().zalvovexGUID;
			if (save && PlayerPrefsEnc.Instance.HasKey(thisGUID))
			{
				// if we load an SAVE with a completed mission, remove this mission
				missionCompleted = true;
				gameObject.SetActive(false);
				RemoveMission ();
			}
		}
	}

	void RemoveMission()
	{
		if(Application.isPlaying) Destroy (gameObject);
	}
	
	void Start ()
	{
		if(Application.isPlaying)
		{
			CheckActiveMissions();
		}
	}

	public void CheckActiveMissions()
	{
		if(Application.isPlaying)
		{
			// Deactivating stops the polling coroutine; reactivating runs OnEnable, which
			// re-registers the mission and restarts polling.
			gameObject.SetActive(false);

			if (!missionCompleted)
			{
				foreach(Mission mission in activateAfter)
				{
					// Destroyed prerequisites compare as false, so completed missions, which
					// destroy themselves, no longer block.
					if(mission && !mission.missionCompleted) return;
				}

				// turn on only if everything went right.
				gameObject.SetActive(true);
			}
		}
	}
	
	// some requirements might not be interesting since they might be fulfilled before we check	
	IEnumerator CheckRequirements()
	{
		// A mission with no requirements, or with all of them already disabled, completes on the
		// first pass.
		while(!missionCompleted) {
			bool anyEnabled = false;
			foreach(Requirement req in requirements)
			{
				if(req.enabled && req.IsCompleted())
				{
					req.enabled = false;
					// Requirements flagged completeInSave finish silently.
					if (!req.completeInSave)
					{
						NotificationManager.Instance.DisplayNotification("Completed: " + req.GetDescription());
					}
				}
				if(req.enabled) anyEnabled = true;
			}
			
			if(!anyEnabled)
			{
				OnMissionCompleted();
			}
			
			yield return new WaitForSeconds(updateFrequency);
		}
	}
	
	public void OnMissionCompleted()
	{
		if(Application.isPlaying)
		{
			// Marking the mission complete first lets the manager's recheck activate dependent
			// missions before this object is destroyed.
			CompleteMission();

			NotificationManager.Instance.DisplayNotification(description +" completed.");

			if (save)
			{
				string thisGUID = GetComponent<ZalvovexGuid>().zalvovexGUID;
				PlayerPrefsEnc.Instance.SetInt(thisGUID, 1);
			}
			
			// The per-requirement save keys are deleted because the mission's own key now records
			// completion.
			foreach(Requirement req in requirements)
			{
				string thisGUID = req.requirementGuid;
				if (PlayerPrefsEnc.Instance.HasKey(thisGUID))
				{
					PlayerPrefsEnc.Instance.DeleteKey(thisGUID);
				}
			}

			PlayerPrefsEnc.Instance.Save(false);
			
			RemoveMission();
		}
	}
	
	public void DrawGUI(UILabel label)
	{
		label.text += description + "\n";
		foreach(Requirement req in requirements)
		{
			req.DrawGUI(label);
		}
	}
	
	//complete mission
	public void CompleteMission()
	{
		if(Application.isPlaying){
			missionCompleted = true;
			gameObject.SetActive(false);
			MissionManager.Instance.RunActiveMissionCheck();			
		}
	}
	
	public void ResetSaveStatus()
	{
		string thisGUID = GetComponent<ZalvovexGuid>().zalvovexGUID;
		PlayerPrefsEnc.Instance.DeleteKey (thisGUID);
		// Uses GetComponents rather than the sorted list, which is only built during play.
		foreach(Requirement req in GetComponents<Requirement>())
		{
			PlayerPrefsEnc.Instance.DeleteKey (req.requirementGuid);
		}
		PlayerPrefsEnc.Instance.Save(false);
	}
}
