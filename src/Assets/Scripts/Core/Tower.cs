/*
 * A tower that aims at the best target reported by Targeter and fires bursts of shots, with a
 * reload between bursts. Start clamps the timing values and then runs two coroutines. TowerUpdate
 * holds each shot for aimTime while re-querying the target, and fires only if the last query
 * allowed it. RotateAimArrow turns the aim arrow and the animator toward aimPosition. Both
 * coroutines read aimPosition and the cached arrow animations, and both do visual work only in
 * Normal update mode. Disable, also called on death, kills the Hitable, resets targeting, despawns
 * the arrow and stops both coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tower : RareUpdateable
{
	[GameVar(useDefault = false)]
	public float aimArrowHeight = 2; 
	[GameVar(useDefault = false)]
	public float aimArrowRotSpeed = 180;
	[GameVar(description = "Célzási idő minden lövés előtt (mp)")]
	public DetatchedSerialization.DetachableFloat aimTime = 0.5f;
	[GameVar(description = "Lövedékek száma egy sorozatban")]
	public DetatchedSerialization.DetachableFloat shots = 3;
	[GameVar(description = "Újratöltési idő a sorozat kilövése után (mp)")]
	public DetatchedSerialization.DetachableFloat reloadTime = 2;
	[GameVar(description = "Célponttól véletlenszerű eltérés (m)")]
	public DetatchedSerialization.DetachableFloat targetRandomRadius = 0.05f;
	public GameObject aimArrowPrefab;
	public DetatchedSerialization.DetachedFloat startDelay = 0;
	[GameVar(description = "Lövedék által spawnolt egység élete (mp)")]
	public DetatchedSerialization.DetachableFloat spawnedObjectTimeout = 0;
	private const string TowerCoroutine = "TowerUpdate";
	private const string aimAnimName = "aim";
	private const string reloadAnimName = "reload";
	private const string AnimatorAiming = "aiming"; 
	private const string AnimatorFiring = "firing"; 
	private GameObject aimArrow;
	public Shot shot;
	public DetatchedSerialization.DetachedFloat impactRadius = 1;
	public DetatchedSerialization.DetachedFloat shotSpeedOverride = 0;
	private float shotSpeed 
	{
		// A positive shotSpeedOverride replaces the Shot's own speed when Targeter is asked for a
		// target.
		get { return this.shotSpeedOverride > 0 ? (float)this.shotSpeedOverride : this.shot.speed; }
	}
	private Trajectory trajectory; 
	public Animator aimAnimator;
	public bool rotateAnimator = true;
	private Vector2 aimPosition;
	private int shotCount;

	// cached anims
	private NGUIAnimatedSprite sprite;
	private NGUIAnimatedSprite.SpriteAnimation aimAnim;
	private NGUIAnimatedSprite.SpriteAnimation reloadAnim;

	/// <summary>
	/// Shared wait used by RotateAimArrow outside Normal mode.
	/// </summary>
	private static YieldInstruction longArrowWait = new WaitForSeconds(0.6f);
	
	private void SpawnAimArrow()
	{
		// Spawns at most one arrow, parented at aimArrowHeight and tilted -90 degrees on X, and
		// caches its aim and reload animations.
		if (aimArrowPrefab != null && aimArrow == null)
		{
			aimArrow = ShmPool.Spawn(aimArrowPrefab);
			aimArrow.transform.parent = this.transform;
			aimArrow.transform.localPosition = Vector3.up * aimArrowHeight;
			aimArrow.transform.localRotation = Quaternion.Euler(-90,0,0);
			
			// cache anims
			sprite = aimArrow.GetComponent<NGUIAnimatedSprite>();
			aimAnim = sprite.GetAnimation(aimAnimName);
			reloadAnim = sprite.GetAnimation(reloadAnimName);
		}
	}
	
	private void DespawnAimArrow()
	{
		if (aimArrow != null)
		{
			// The cached animations belong to the despawned arrow, so they are cleared with it.
			ShmPool.Despawn(aimArrow);  	
			aimArrow = null;
			
			//invalidate cached anims
			sprite = null;
			aimAnim = null;
			reloadAnim = null;
		}
	}
	
	private void Awake()
	{
		// When the animator turns toward targets, the tower itself starts unrotated.
		if (this.aimAnimator != null && this.rotateAnimator)
			this.transform.rotation = Quaternion.identity;
	}
	
	private void Start()
	{ 
		this.trajectory = GetComponent<Trajectory>();

		this.ResetTargeting();
		if (this.aimAnimator)
		{
			this.aimAnimator.SetBool(Tower.AnimatorAiming, false);
			this.aimAnimator.SetBool(Tower.AnimatorFiring, false);
		}
		
		// Negative times become zero. shots is floored, so 3.7 gives 3 shots per burst, and
		// anything below 1 is logged and forced to 1.
		aimTime = Mathf.Max(aimTime, 0);
		reloadTime = Mathf.Max(reloadTime, 0);
		shotCount = Mathf.FloorToInt(shots);
		if (shotCount <= 0)
		{
			Debug.LogError("shotCount <= 0 on " + gameObject.name);
			shotCount = 1;
		}
		
		// When neither aiming nor reloading takes time, aimTime is set to 0.1 s.
		if (aimTime <= 0 && reloadTime <= 0)
		{
			aimTime = 0.1f;
			Debug.LogError("aimTime <= 0 && reloadTime < 1 on " + gameObject.name);
		}
		
		// TowerUpdate is started by name and RotateAimArrow by instance. Disable stops both
		// through StopAllCoroutines.
		this.StartCoroutine(Tower.TowerCoroutine);
		this.StartCoroutine(this.RotateAimArrow());
	}
	
	public void Disable() 
	{
		// The Hitable is killed first, then the animator flags, targeting and arrow are cleared.
		this.hitable.Die();

		if (this.aimAnimator)
		{
			this.aimAnimator.SetBool(Tower.AnimatorAiming, false);
			this.aimAnimator.SetBool(Tower.AnimatorFiring, false);
		}

		this.ResetTargeting();
		this.DespawnAimArrow();
		this.StopAllCoroutines();
	}
	
	private void OnDeath()
	{
		this.Disable();
	}
	
	public void OnShotInstantiate(GameObject obj)
	{
		// Only a positive spawnedObjectTimeout attaches a SimpleTimeout to the spawned object,
		// with that lifespan and removal on death.
		if (spawnedObjectTimeout > 0)
		{
			SimpleTimeout timeout = obj.AddComponent<SimpleTimeout>();
			timeout.removeOnDeath = true;
			timeout.lifeSpan = this.spawnedObjectTimeout;
		}
	}
	
	private IEnumerator RotateAimArrow()
	{
		// The loop runs only when there is an arrow prefab or a rotating animator; otherwise the
		// coroutine ends at once.
		if (this.aimArrowPrefab != null || (this.aimAnimator != null && this.rotateAnimator))
		{
			while (!this.dead)
			{
				if (currentUpdateMode == UpdateMode.Normal)
				{
					this.SpawnAimArrow();
					
					// The angle is measured from local down to the direction from the tower to
					// aimPosition, then negated. It gives the yaw of the arrow, and of the
					// animator after adding 180 degrees.
					var angleDiff = -ShmMath.SignedAngleBetween(
						-Vector2.up,
						this.aimPosition - TileBase.WorldToLocal(this.cachedTransform.position),
						Vector2.right);
	
					if (this.aimArrow != null)
					{
						var targetRotation = Quaternion.Euler(-90, angleDiff, 0);

						// With an aim time, the arrow turns at aimArrowRotSpeed degrees per
						// second; 180 moves it at most 3 degrees in a 1/60 s frame. With no aim
						// time it snaps to the target rotation.
						if (aimTime > 0)
						{
							this.aimArrow.transform.localRotation = Quaternion.RotateTowards(
								this.aimArrow.transform.localRotation,
								targetRotation,
								this.aimArrowRotSpeed * ShmTime.deltaTime);
						}
						else
						{			
							this.aimArrow.transform.localRotation = targetRotation;
						}
					}
	
					if (this.aimAnimator != null && this.rotateAnimator)
					{
						var aimTargetRotation = Quaternion.Euler(0, angleDiff + 180, 0);

						if (aimTime > 0)
						{
							this.aimAnimator.transform.localRotation = Quaternion.RotateTowards(
								this.aimAnimator.transform.localRotation,
								aimTargetRotation,
								this.aimArrowRotSpeed * ShmTime.deltaTime);
						}
						else
						{
							this.aimAnimator.transform.localRotation = aimTargetRotation;
						}
					}
					yield return null;
				}
				else
				{
					// Outside Normal mode the arrow is despawned and the loop rechecks every 0.6
					// s. SpawnAimArrow brings it back on return to Normal.
					DespawnAimArrow();
					yield return longArrowWait;
				}
			}
		}
	}
	
	private IEnumerator TowerUpdate()
	{
		PreciseTimer pt = new PreciseTimer(this, false);
		// startDelay is waited once, before the first burst.
		yield return pt.WaitForSeconds(this.startDelay);
		
		// In reduced update modes the target is polled every aimTime seconds, but never less often
		// than every 0.6 s.
		YieldInstruction longWait = new WaitForSeconds( Mathf.Min(0.6f, aimTime ) );
		
		while (!this.dead)
		{
			int currentShot = 0;

			while (currentShot < shotCount)
			{
				if (this.aimAnimator && currentUpdateMode == UpdateMode.Normal)
				{
					this.aimAnimator.SetBool(Tower.AnimatorAiming, true);
					this.aimAnimator.SetBool(Tower.AnimatorFiring, false);
				}
				
				bool canFire = false;
				// Sets the point, aimTime from now, that ends this shot's aiming loop.
				pt.AddGoal(aimTime);

				float extraImpactRadius = 1;

				do 
				{	
					// The target is re-queried on every pass, so aimPosition, canFire and
					// extraImpactRadius follow the latest result. Only the state after the last
					// pass decides the shot.
					var info = Targeter.GetBestTargetPosition(this.gameObject, shotSpeed);
					
					if (info != null)
					{
						this.aimPosition = info.position;
						
						// The aim animation starts only when canFire turns true during this aim.
						// Its speed spreads the remaining aim time over the frames: 0.4 s left and
						// 7 frames gives 0.05.
						if (!canFire && info.canFire && this.aimArrow != null && aimTime > 0 && this.aimAnim != null && currentUpdateMode == UpdateMode.Normal)
						{
							// start aim arrow anim
							this.aimAnim.speed = (pt.TimeToGoal() / (this.aimAnim.frames.Count + 1));
							this.sprite.StartAnimation(Tower.aimAnimName);
						}

						canFire = info.canFire;
						extraImpactRadius = info.impactRadius;
					}
					else
					{
						canFire = false;
					}
					
					if (!canFire || aimTime == 0)
					{
						// When firing is not allowed, or there is no aim time, the arrow is set to
						// its last aim frame.
						if (aimArrow != null && aimAnim != null && currentUpdateMode == UpdateMode.Normal)
						{
							// reset arrow anim
							this.sprite.SetFrame(aimAnim.frames[this.aimAnim.frames.Count - 1]);
						}
					}
					
					// Each TargetInfo is returned to its pool once it has been read.
					Targeter.TargetInfo.Put(info);
					
					if (currentUpdateMode == UpdateMode.Normal)
					{
						yield return null;
					}
					else
					{
						yield return longWait;
					}
				} while (!pt.GoalPassed());
				
				// If the last query did not allow firing, the burst ends early, and currentShot
				// keeps the number of shots already fired.
				if (canFire)
				{
					if (this.aimAnimator && currentUpdateMode == UpdateMode.Normal)
					{
						this.aimAnimator.SetBool(Tower.AnimatorAiming, false);
						this.aimAnimator.SetBool(Tower.AnimatorFiring, true);
					}
					
					// targetRandomRadius
					aimPosition += UnityEngine.Random.insideUnitCircle * targetRandomRadius;
					
					Shot.Fire(
							TileBase.WorldToLocal(this.transform.position),
							aimPosition,
							this.shot,
							this.trajectory.GetTrajectoryPositions(this.aimPosition), 
							this,
							true,
							extraImpactRadius);
					
					// Targeter is told of the shot, and targeting is reset before the next aim.
					Targeter.ShotFired(this.gameObject);
					this.ResetTargeting();
				}
				else 
				{	
					break;
				}
				
				currentShot++;
			}

			// A reload happens after at least one shot, or on every cycle in Hidden0 mode.
			// Otherwise aiming restarts at once.
			if (currentShot != 0 || currentUpdateMode == UpdateMode.Hidden0)
			{
				if (this.aimAnimator && currentUpdateMode == UpdateMode.Normal)
				{
					this.aimAnimator.SetBool(Tower.AnimatorAiming, false);
					this.aimAnimator.SetBool(Tower.AnimatorFiring, false);
				}
				
				if (this.aimArrow != null && reloadTime > 0 && this.reloadAnim != null && currentUpdateMode == UpdateMode.Normal)
				{
					// start reload arrow anim
					this.reloadAnim.speed = reloadTime / (this.reloadAnim.frames.Count + 1);
					this.sprite.StartAnimation(Tower.reloadAnimName);
				}
				
				// The reload waits on the same precise timer used for aiming.
				yield return pt.WaitForSeconds(this.reloadTime);
			}
		}
	}
	
	private void ResetTargeting()
	{
		Targeter.ResetTargeters(this.gameObject);
	}

	private void OnDrawGizmosSelected()
	{
		// Marks the height where the aim arrow is placed above the tower.
		Gizmos.DrawWireSphere(transform.position + Vector3.up * aimArrowHeight, 0.4f);	
	}
}
