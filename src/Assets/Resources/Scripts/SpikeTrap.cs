/*
 * A trap that follows a target until orcs come near, then hides, strikes from hiding when
 * something selectable steps within damageRadius, and surfaces again once no orc remains.
 * RareUpdate runs the attack and detection steps, both gated by the attack cooldown, then syncs
 * TargetFollower path finding with the trap's own flag. DigDown and DigUp switch the hitable, the
 * animator flags and the sounds. Select filters which quad tree elements count for the attack
 * check.
 */
using UnityEngine;

[RequireComponent(typeof(TargetFollower))]
public class SpikeTrap : RareUpdateable, QuadTree.Selector
{
	[GameVar(true, "Milyen közel lévő ellenségnél bújik el (m)")]
	public float enemyDetectionRadius = 20;
	[GameVar(false, "")]
	public float enemyDetectionInterval = 0.3f;
	[GameVar(true, "Milyen közeli ellenségeket sebez támadáskor (m)")]
	public float damageRadius = 0.5f;
	[GameVar(true, "Milyen gyakran tud támadni")]
	public float minAttackInterval = 1;
	[GameVar(true, "Hányszor tud támadni mielőtt megsemmisül")]
	public int maxAttacks = 5;
	[GameVar(false, "")]
	public bool checkLineOfSight = true;
	[GameVar(true, "Hány mp-ig várakozik kibújás után mielőtt elindul")]
	public float digUpMoveDelay = 1;

	private const string AnimatorHidden = "hidden";
	private const string AnimatorVelocity = "moving";
	private const string AnimatorAttacking = "attacking";
	const float VelocitySqrThreshold = 0.5f;

	float lastEnemyDetection;
	float lastAttack;
	int attackCount;
	float digUpTime;

	/// <summary>
	/// The trap's own wish for path finding; RareUpdate pushes it to the TargetFollower.
	/// </summary>
	bool pathFindingEnabled;

	public Damager damager;
	private TargetFollower targetFollower;
	public Animator animator;
	public AudioClip hideClip;
	public AudioClip showClip;
	AudioController audioController;

	protected void Awake()
	{
		audioController = GetComponent<AudioController>();
		targetFollower = GetComponent<TargetFollower>();
	}

	void Start()
	{
		lastEnemyDetection = 0.0f;
		lastAttack = 0.0f;
		attackCount = 0;
		
		animator.SetBool(AnimatorHidden, false);
		animator.SetBool(AnimatorAttacking, false);
		animator.SetBool(AnimatorVelocity, false);
		
		// Negative infinity lets path finding resume at once after Start, without waiting
		// digUpMoveDelay.
		digUpTime = float.NegativeInfinity;

		pathFindingEnabled = true;
	}	
		
	protected override void RareUpdate()
	{
		float time = ZalvovexTime.time;

		Vector2 position = TileBase.WorldToLocal(transform.position);
		
		// Detection sits under the same cooldown, so no hiding or surfacing happens for
		// minAttackInterval seconds after an attack.
		if (lastAttack + minAttackInterval < time)
		{
			// Passing this as the selector makes Select decide which nearby elements trigger the
			// strike.
			if (hitable.IsHiding() && Hitable.CheckHitables(position, damageRadius, this))
			{
				BroadcastedFunctions.OnAttack(gameObject);

				Hitable.GlobalHit(position, damageRadius, damager, (int) HitableTeam.All, hitable);
				
				lastAttack = time;
				// Surfaces in attack pose but leaves pathFindingEnabled as it was, so path finding
				// stays as DigDown left it until a detection pass with no orcs calls DigUp(true).
				DigUp(false);
				
				attackCount++;
				
				// A maxAttacks of 0 or less means unlimited attacks; with 5, the fifth attack
				// removes the trap.
				if (maxAttacks > 0 && attackCount == maxAttacks)
				{
					BroadcastedFunctions.OnDeath(gameObject);
					ZalvovexPool.Despawn(gameObject);
				}
			}
			else if (lastEnemyDetection + enemyDetectionInterval < time)
			{
				lastEnemyDetection = time;

				bool enemyDetected = false;

				if (checkLineOfSight)
				{
					enemyDetected = (Hitable.CheckHitablesInLineOfSight(position, enemyDetectionRadius, (int)HitableTeam.Orc, hitable, position, false) == true);
				}
				else
				{
					enemyDetected = (Hitable.CheckHitables(position, enemyDetectionRadius, (int) HitableTeam.Orc, hitable) == true);
				}
			

				if (enemyDetected && !hitable.IsHiding())
				{
					DigDown();
				}
				else if (!enemyDetected && hitable.IsHiding())
				{
					DigUp(true);
			
				}
			}	
		}

		animator.SetBool(AnimatorVelocity, !hitable.IsHiding() && hitable.lastMovementVelocity.sqrMagnitude > VelocitySqrThreshold);

		if (targetFollower.pathFindingEnabled && !pathFindingEnabled)
		{
			targetFollower.DisablePathFinding(false);
		}
		else if (!targetFollower.pathFindingEnabled && pathFindingEnabled && digUpMoveDelay + digUpTime < time)
		{
			targetFollower.EnablePathFinding();
		}
	}
		
	public void DigDown()
	{
		pathFindingEnabled = false;
		
		hitable.Disable();
		
		animator.SetBool(AnimatorHidden, true);
		animator.SetBool(AnimatorAttacking, false);
		animator.SetBool(AnimatorVelocity, false);
		
		audioController.PlayOnce(hideClip);
	}
	
	
	public void DigUp(bool alsoEnablePathFinding)
	{
		if (alsoEnablePathFinding)
		{
			pathFindingEnabled = true;
		
			audioController.PlayOnce(showClip);
		}
		
		hitable.Enable();
		
		animator.SetBool(AnimatorHidden, false);
		animator.SetBool(AnimatorAttacking, !alsoEnablePathFinding);
		
		digUpTime = ZalvovexTime.time;
	}	
	
	public void OnDrawGizmosSelected()
	{
		Color old = Gizmos.color;
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, enemyDetectionRadius);
		Gizmos.color = old;
		
		Gizmos.DrawWireSphere(transform.position, damageRadius);
	}

	public bool Select(QuadTree.QuadTreeElement element)
	{
		Hitable h = element as Hitable;

		if (h == PlayerMover.GetPlayerHitable())
		{
			if (ZalvovexUtils.Singleton<PlayerMover>.Instance.dodging)
			{
				return false;
			}
		}

		// The player is skipped while dodging. The trap itself, and any element not targetable by
		// the tower team, is skipped as well.
		return h != this && h.targetableByTowerTeam == true;
	}
}
