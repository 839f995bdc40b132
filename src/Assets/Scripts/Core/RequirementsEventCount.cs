/*
 * Counts occurrences of one named NTDEvent toward the count stored on eventToHandle. OnEnable
 * registers with NTDEvent and restores saved progress, and OnDisable unregisters and saves it.
 * OnEvent adds each matching event's count, capped at the target and, unless negatives are
 * allowed, floored at zero.
 */
using System;
using UnityEngine;

[AddComponentMenu("NTD/Requirements/Event Count")]
public class EventCountRequirement : Requirement, NTDEvent.Listener
{
	public NTDEvent eventToHandle;
	public bool allowNegativeCount;
	private float count;

	public string description = "Do %NEEDED% stuff (%COUNT% done).";

	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			NTDEvent.RegisterListener(this);

			if (saveProgress && PlayerPrefsEnc.Instance.HasKey(requirementGuid))
			{
				count = PlayerPrefsEnc.Instance.GetFloat(requirementGuid, 0);

				completeInSave = IsCompleted();
			}
		}
	}

	private void OnDisable()
	{
		if (Application.isPlaying)
		{
			NTDEvent.UnRegisterListener(this);

			if (saveProgress)
			{
				PlayerPrefsEnc.Instance.SetFloat(requirementGuid, count);
			}
		}
	}

    public void OnEvent(NTDEvent ev)
    {
        // Events match by name only, so any event with this name adds its count.
        if (Application.isPlaying && ev.name == eventToHandle.name)
        {
            count += ev.count;

            if (!allowNegativeCount)
            {
                count = Mathf.Max(count, 0);
            }

            // The cap means extra events after completion add nothing to the saved count.
            count = Mathf.Min(count, eventToHandle.count);
        }
    }

	public override bool IsCompleted()
	{
		return count >= eventToHandle.count;
	}

	public override string GetDescription()
	{
		// Example: with a target of 5 and 2 counted, the default text becomes "Do 5 stuff (2
		// done).".
		return description.Replace("%NEEDED%", "" + eventToHandle.count).Replace("%COUNT%", "" + count);
	}
}
