/*
 * Completes once the player's last known position lies inside a circle. While the area is
 * unreached, a coroutine polls every updateFrequency seconds and stops after the first hit.
 * Reaching it is saved as a flag on disable, and any saved key marks it reached on enable and
 * skips the polling.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("NTD/Requirements/Reach Area")]
public class ReachAreaRequirement : Requirement
{
	public Vector2 position;
	public float radius = 1;
	public string orderString;
	private const string CoRoutineName = "UpdateLoop";
	private bool reached;
	public float updateFrequency = 0.1f;

	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			// Only the key's presence is checked, not its stored value.
			if (saveProgress && PlayerPrefsEnc.Instance.HasKey(requirementGuid))
			{
				reached = true;
				completeInSave = IsCompleted();
			}

			if (!reached)
			{
				// The coroutine is started by name so that OnDisable can stop it by the same name.
				this.StartCoroutine (CoRoutineName);
			}
		}
	}

	private void OnDisable()
	{
		if (Application.isPlaying)
		{
			this.StopCoroutine (CoRoutineName);

			if (saveProgress && reached)
			{
				PlayerPrefsEnc.Instance.SetInt(requirementGuid, 1);
			}
		}
	}

	private IEnumerator UpdateLoop()
	{
		while (!reached)
		{
			// Polling does nothing while no player Hitable exists.
			if (PlayerMover.GetPlayerHitable() != null &&
			    ShmMath.CircleContainsPoint(this.position, this.radius, PlayerMover.GetPlayerHitable().lastPos) )
			{
				reached = true;
			}
			yield return new WaitForSeconds(updateFrequency);
		}
	}

	public override bool IsCompleted()
	{
		return reached;
	}

	public override string GetDescription()
	{
		return "Reach the " + this.orderString + " designated area";
	}

	private void OnDrawGizmosSelected()
	{
		// position is in local map coordinates and is converted to world space at height 0 for the
		// gizmo.
		Gizmos.DrawWireSphere(TileBase.LocalToWorld(this.position, 0), this.radius);
	}
}
