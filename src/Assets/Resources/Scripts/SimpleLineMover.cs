/*
 * Moves the object back and forth along the TargetMarker's points at constant speed, pausing
 * delayBetweenRuns seconds at every dEvery-th point. SetupTargets runs once: it turns an open
 * route into a closed loop and totals the loop's duration. Start removes the component when fewer
 * than two points exist. Each timed update maps the time elapsed after startDelay to a position
 * through GetPosition, may turn the object to face its motion, and feeds the animator's velocity
 * parameter.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(TargetMarker))]
public class SimpleLineMover : RareUpdateable 
{
	const string AnimatorVelocity = "velocity";

	[GameVar(true, "Mozgási sebesség (m/s)")]
	public DetatchedSerialization.DetachableFloat speed = 10.0f;
	[GameVar(true, "Hány mp-t várakozik futamok közt")]
	public DetatchedSerialization.DetachableFloat delayBetweenRuns = 0.5f;
	[GameVar(true, "Hány mozgási fázis számít egy futamnak")]
	public DetatchedSerialization.DetachableFloat delayEvery = 2.0f;
	public DetatchedSerialization.DetachableFloat startDelay = 0.0f;
	public bool autoRotate;

	public Animator velocityAnimator;

	float startTime = 0.0f;
	float totalRouteTime = 0.0f;
	int dEvery;

	List<Vector2> targets;
	bool targetsSetUp = false;

	/// <summary>
	/// Wraps time into one lap of the route, then walks the segments summing their travel times. It
	/// lerps within the matching segment, or holds on a point during its pause. Example: targets
	/// A(0,0) and B(10,0) at speed 10 with dEvery 2 become A,B,B,A. A to B takes 0 to 1 s, the
	/// pause at index 2 holds B from 1 to 1.5 s, and B back to A runs until 2.5 s.
	/// </summary>
	Vector2 GetPosition(float time)
	{
		time %= totalRouteTime;
		
		float curSum = 0.0f;
		for (int i = 1; i < targets.Count; i++)
		{
			float timeNeeded = curSum + Vector2.Distance(targets[i - 1], targets[i]) / (float) speed;

			if (curSum <= time && timeNeeded > time)
			{
				float percent =  Mathf.InverseLerp(curSum, timeNeeded, time);

				return Vector2.Lerp(targets[i - 1], targets[i], percent);					
			}
			else if (dEvery > 0 && i % dEvery == 0)
			{
				timeNeeded += delayBetweenRuns;

				if (curSum <= time && timeNeeded > time)
				{
					return targets[i];
				}
				else
				{
					curSum = timeNeeded;
				}
			}
			
			curSum = timeNeeded;
		}
		
		// Reached only when time falls inside no segment and no pause.
		return targets[0];
	}

	void SetupTargets()
	{
		if (targetsSetUp)
		{
			return;
		}

		targetsSetUp = true;

		TargetMarker tm = GetComponent<TargetMarker>();

		// Shares the marker's list, so the mirroring below also changes the marker's targets.
		targets = tm.targets;
		
		if (targets.Count < 2)
		{
			return;
		}

		// Appends the route in reverse, so A,B,C becomes A,B,C,C,B,A and a lap returns to its
		// start. A route that already ends where it began is left alone.
		if (targets[0] != targets[targets.Count - 1])
		{
			targets.Capacity *= 2;

			var count = targets.Count;

			for (int i = count - 1; i >= 0; i--)
			{
				targets.Add(targets[i]);
			}
		}

		// Fractional values are floored, and negative ones clamp to 0, which turns pauses off.
		dEvery = Mathf.FloorToInt(delayEvery);
		dEvery = Mathf.Max(dEvery, 0);
		
		totalRouteTime = 0.0f;
		for (int i = 1; i < targets.Count; i++)
		{
			if (dEvery > 0 && i % dEvery == 0)
			{
				totalRouteTime += delayBetweenRuns;
			}

			totalRouteTime += Vector2.Distance(targets[i], targets[i - 1]) / (float)speed;			
		}

		if ((dEvery > 0) && (targets.Count - 1) % dEvery == 0)
		{
			totalRouteTime += delayBetweenRuns;
		}
	}

	void Start() 
	{
		SetupTargets();

		if (targets.Count < 2)
		{
			DestroyImmediate(this);
			return;
		}

		if (velocityAnimator && velocityAnimator.gameObject.activeInHierarchy)
		{
			velocityAnimator.SetFloat(AnimatorVelocity, 0.0f);
		}

		startTime = ZalvovexTime.time;
	}

	protected override void RareTimedUpdate(float dt)
	{
		if (dead)
		{
			return;
		}

		float progress = ZalvovexTime.time - startTime;

		// Nothing moves until startDelay seconds after Start.
		if (progress > startDelay)
		{
			Vector2 oldPos = TileBase.WorldToLocal(cachedTransform.position);

			Vector2 pos = GetPosition(progress - startDelay);

			if (autoRotate)
			{
				if (oldPos != pos)
				{
					// Yaw angle from Vector2.up to this step's movement, applied around the world
					// Y axis.
					float angle = ZalvovexMath.SignedAngleBetween(Vector2.up, pos - oldPos, Vector2.right);
									
					cachedTransform.rotation = Quaternion.Euler(0.0f, angle, 0.0f);
				}
			}

			cachedTransform.position = TileBase.LocalToWorldHeightMapped(pos, 0.0f);

			if (velocityAnimator && velocityAnimator.gameObject.activeInHierarchy)
			{
				if (oldPos != pos)
				{
					velocityAnimator.SetFloat(AnimatorVelocity, speed * dt);

				}
				else
				{
					velocityAnimator.SetFloat(AnimatorVelocity, 0.0f);
				}
			}
		}
	}
}
