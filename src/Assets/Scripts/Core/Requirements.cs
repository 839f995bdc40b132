/*
 * Tracks how much of one resource the player has gained toward a target amount. Awake resolves the
 * type name to its numeric code. OnEnable registers for changes on that code and restores saved
 * progress, and OnDisable unregisters and writes progress back. Each change adds its delta, capped
 * at amount and, unless allowNegativeCount is set, floored at zero.
 */
using UnityEngine;

[AddComponentMenu("NTD/Requirements/Collect Resource")]
public class CollectResourceRequirement : Requirement, ResourceManager.Listener
{
	[ResourcePopup.PopUp]
	public string resourceType;
	public float amount;
	public bool allowNegativeCount;
	private float collected;

	private int resCode;

	private void Awake()
	{
		// Awake runs before OnEnable, so resCode is set before the listener is registered with it.
		resCode = ShmUtils.Singleton<ResourceManager>.Instance.GetResourceType(resourceType).identifier;
	}

	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			ShmUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, resCode);

			if (saveProgress && PlayerPrefsEnc.Instance.HasKey(requirementGuid))
			{
				collected = PlayerPrefsEnc.Instance.GetFloat(requirementGuid, 0);

				// completeInSave records whether the restored value already meets the target.
				completeInSave = IsCompleted();
			}
		}
	}

	private void OnDisable()
	{
		// Unregistering is skipped when the ResourceManager instance tests false.
		if (Application.isPlaying && ShmUtils.Singleton<ResourceManager>.Instance)
		{
			ShmUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, resCode);
		}

		if (Application.isPlaying && saveProgress)
		{
			PlayerPrefsEnc.Instance.SetFloat(requirementGuid, collected);
		}
	}

    public void OnPlayerResourceChange(int name, float delta, float newAmount)
    {
        if (Application.isPlaying && name == resCode)
        {
            collected += delta;

            if (!allowNegativeCount)
            {
                collected = Mathf.Max(collected, 0);
            }

            // Example: with amount 10, collected 8 and delta +5, the result is 10. With delta -20
            // it is 0, or -12 if negatives are allowed.
            collected = Mathf.Min(collected, amount);
        }
    }

    public override bool IsCompleted()
	{
		return amount <= collected;
	}

	public override string GetDescription()
	{
		return "Collect " + amount + " " + resourceType + " (" + collected + ")";
	}
}
