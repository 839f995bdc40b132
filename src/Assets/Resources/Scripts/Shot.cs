/*
 * Moves a projectile along a precomputed trajectory and despawns it on arrival. When
 * infiniteFlight is set, it instead flies straight in the start-to-end direction until its line of
 * sight is blocked. Fire spawns a pooled shot and hands it the trajectory list, tower and impact
 * radius. Start then measures the flat distance, places the shot at the first point and may spawn
 * a crosshair at the end. RareTimedUpdate advances the shot and, on arrival or collision, despawns
 * the crosshair, broadcasts OnDeath and despawns the shot itself.
 */
using UnityEngine;

public class Shot : RareUpdateable
{
	public GameObject crosshair;
	private GameObject myCrosshair;

	[GameVar(true, "Repülési sebesség (m/s)")]
	public float speed;

	float startTime;
	float distance;

	[System.NonSerialized]
	public Tower tower;
	
	[System.NonSerialized]
	public bool useCrosshair;

	public bool scaleWithTrajectory;
	float actualSpeed = 0;

	Vector2 direction;
	public bool infiniteFlight;

	[System.NonSerialized]
	public ZalvovexList<Vector3> trajectory = new ZalvovexList<Vector3>();
	[System.NonSerialized]
	public float impactRadius = 1.0f;

	[GameVar(false, "")]
	public bool scaleModelToImpactRadius = true;
	[GameVar(false, "")]
	public bool scaleCrosshairToImpactRadius = true;
	[GameVar(false, "")]
	public float height = 0.5f;

	/// <summary>
	/// Does nothing when the trajectory has fewer than two points. Otherwise the shot takes traj as
	/// its own, and the list it held before is returned to the collection pool.
	/// </summary>
	public static void Fire(Vector2 startPos, Vector2 endPos, Shot shot, ZalvovexList<Vector3> traj, Tower tower, bool useCrosshair = true, float extraImpactRadius = 1)
	{
		if (traj != null && traj.Count > 1)
		{
			GameObject go = ZalvovexPool.Spawn(shot.gameObject, startPos, Quaternion.identity);
			Shot s = go.GetComponent<Shot>();

			if (s.trajectory != null)
			{
				ZalvovexCollectionPool<ZalvovexList<Vector3>, Vector3>.Put(s.trajectory);
			}

			s.trajectory = traj;
			s.tower = tower;
			// Starts from defaults, then takes the radius and any speed override from the tower
			// when one is given; the extra factor applies in both cases. Example: a tower radius
			// of 2 and an extraImpactRadius of 1.5 give 3.
			s.impactRadius = 1.0f;
			s.actualSpeed = s.speed;

			if (tower)
			{
				s.impactRadius = tower.impactRadius;

				if (tower.shotSpeedOverride > 0)
				{
					s.actualSpeed = tower.shotSpeedOverride;
				}
			}

			s.impactRadius *= extraImpactRadius;

			s.useCrosshair = useCrosshair;
		}
	}

	void Start()
	{
		startTime = ZalvovexTime.time;
		// Distance and direction are measured in local 2D space, so height differences do not
		// change the flight time.
		distance = (TileBase.WorldToLocal(trajectory[0]) - TileBase.WorldToLocal(trajectory[trajectory.Count - 1])).magnitude;
		direction = (TileBase.WorldToLocal(trajectory[trajectory.Count - 1]) - TileBase.WorldToLocal(trajectory[0])).normalized;

		Vector2 pos = TileBase.WorldToLocal(trajectory[trajectory.Count - 1]);

		if (crosshair && useCrosshair)
		{
			// The crosshair appears only when the impact point lies within the player's radius.
			if (PlayerMover.IsInPlayerRadius(pos) == true)
			{
				myCrosshair = ZalvovexPool.Spawn(crosshair, TileBase.LocalToWorldHeightMapped(pos, 0.0f), Quaternion.identity);

				if (scaleCrosshairToImpactRadius)
				{
					myCrosshair.transform.localScale = Vector3.one * impactRadius;
				}
			}
		}

		cachedTransform.localScale = Vector3.one;
		cachedTransform.position = trajectory[0];

		if (scaleWithTrajectory && !infiniteFlight)
		{
			cachedTransform.localScale *= ZalvovexUtils.Singleton<NTDSettings>.Instance.towerSettings.scaleWithTrajectoryStartScale;
		}
				
		if (scaleModelToImpactRadius)
		{
			cachedTransform.localScale *= impactRadius;
		}
	}


	override protected void RareTimedUpdate(float dt)
	{
		if (!ZalvovexTime.paused)
		{
			if (!infiniteFlight)
			{
				// Flight time is distance divided by actualSpeed. The code reads ratio as
				// progress: a value of 1 or more ends the flight, and anything below indexes the
				// trajectory. Example: a distance of 10 at speed 5 lasts 2 s.
				float ratio = ZalvovexMath.GetTimeRatio(startTime, distance / actualSpeed);
				
				if (ratio >= 1.0f)
				{
					if (scaleWithTrajectory)
					{
						cachedTransform.localScale = Vector3.one;
					}

					if (myCrosshair)
					{
						ZalvovexPool.Despawn(myCrosshair);
						myCrosshair = null;
					}

					BroadcastedFunctions.OnDeath(gameObject);
					ZalvovexPool.Despawn(gameObject);
				}
				else 
				{
					if (currentUpdateMode == UpdateMode.Normal)
					{
						// Example with 11 points: tCount 10 and ratio 0.55 give 5.5, placing the
						// shot halfway between points 5 and 6. Because ratio stays below 1 in this
						// branch, the end index never exceeds tCount.
						int tCount = trajectory.Count - 1;

						Vector3 start = trajectory[Mathf.FloorToInt(tCount * ratio)];
						Vector3 end = trajectory[Mathf.FloorToInt(tCount * ratio) + 1];

						float interp = tCount * ratio - Mathf.Floor(tCount * ratio);
						Vector3 newPos = Vector3.Lerp(start, end, interp);

						cachedTransform.position = newPos;
						cachedTransform.localRotation = Quaternion.LookRotation(end - start);

						if (scaleWithTrajectory)
						{
							// Scale grows from the start scale to 1 as ratio goes from 0 to 1.
							cachedTransform.localScale = Vector3.one * Mathf.Lerp(ZalvovexUtils.Singleton<NTDSettings>.Instance.towerSettings.scaleWithTrajectoryStartScale, 1, ratio);
						}
					}
					else
					{
						// Outside Normal mode the shot only follows the straight line between the
						// endpoints, with no rotation or scaling.
						cachedTransform.position = Vector3.Lerp(trajectory[0], trajectory[trajectory.Count - 1], ratio);
					}
				}
			}
			else
			{
				Vector2 oldHPos = TileBase.WorldToLocal(cachedTransform.position);
				// Moves in local 2D space and is then re-projected onto the height map at the
				// given height.
				Vector2 newHPos = oldHPos + (direction * actualSpeed * dt);

				if (NTDSettings.IsInLineOfSightNoCollider(oldHPos, newHPos, false, false) == false)
				{
					if (myCrosshair)
					{
						ZalvovexPool.Despawn(myCrosshair);
						myCrosshair = null;
					}

					BroadcastedFunctions.OnDeath(gameObject);
					ZalvovexPool.Despawn(gameObject);
				}
				else
				{
					cachedTransform.position = TileBase.LocalToWorldHeightMapped(newHPos, height);
				}
			}
		}
	}
}
