/*
 * Shows one resource's amount on a label, counting up towards each new value and hiding the label
 * displayTimeout seconds after the last counting step. Start looks up the resource code and
 * registers as a ResourceManager listener; OnEnable re-registers only once Start has run, and
 * OnDisable unregisters. SetupValues waits one frame, reads the current amount and then starts
 * UpdateLoop, which animates the number. OnPlayerResourceChange only moves the target.
 */
using UnityEngine;
using System.Collections;

public class ResourceDisplay : MonoBehaviour, ResourceManager.Listener
{
	[ResourcePopup.PopUp]
	public string resource;

	public UILabel label;

	public bool floor = true;

	public float updateRate = 10.0f;
	public float displayTimeout = 1.0f;
	public float updateFrequencyWhenNoEvent = 0.2f;

	float displayStart = 0.0f;

	public bool tween;

	float currentAmount;
	float targetAmount;
	int resCode;
	bool started;

	void Start()
	{
		resCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(resource).identifier;

		ZalvovexUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, resCode);

		StartCoroutine(SetupValues());
		started = true;
	}

	void OnEnable()
	{
		if (started)
		{
			ZalvovexUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, resCode);

			StartCoroutine(SetupValues());
		}
	}

	void OnDisable()
	{
		if ((Application.isPlaying) && ZalvovexUtils.Singleton<ResourceManager>.Instance)
		{
			ZalvovexUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, resCode);
		}
	}

	IEnumerator SetupValues()
	{
		yield return null;

		currentAmount = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(resCode);

		targetAmount = currentAmount;

		StartCoroutine(UpdateLoop());
	}

	public void OnPlayerResourceChange(int name, float delta, float newAmount)
	{
		if (name == resCode)
		{
			targetAmount = newAmount;
			// A drop takes effect at once with no counting; only rises are animated.
			currentAmount = Mathf.Min(currentAmount, newAmount);
		}
	}

	IEnumerator UpdateLoop()
	{
		while (true)
		{
			if (targetAmount > currentAmount)
			{
				displayStart = ZalvovexTime.time;

				// Example: an updateRate of 10 and a 0.1 s frame move the number by 1 per step.
				currentAmount = Mathf.MoveTowards(currentAmount, targetAmount, updateRate * ZalvovexTime.deltaTime);

				float displayAmount = currentAmount;

				if (floor)
				{
					displayAmount = Mathf.Floor(displayAmount);
				}

				label.text = resource + ": " + displayAmount;
			}

			bool wasEnabled = label.enabled;

			label.enabled = (displayStart + displayTimeout > ZalvovexTime.time);

			// The scale tween restarts only when the label switches from hidden to shown.
			if (tween && label.enabled && !wasEnabled)
			{
				TweenScale ts = label.GetComponent<TweenScale>();
				ts.enabled = true;
				ts.Reset();
				ts.Play(true);
			}

			// Polls less often while the label is hidden.
			if (!label.enabled)
			{
				yield return new WaitForSeconds(updateFrequencyWhenNoEvent);
			}
			else
			{
				yield return null;
			}
		}
	}
}
