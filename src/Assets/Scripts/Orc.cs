/*
 * Melee attacker: after startDelay from spawn, at most once per attackInterval it asks Targeter
 * for the best target. If that target can be fired at and lies within attackRadius, it starts the
 * attack animation and a coroutine that deals damage around the target's position damageDelay
 * seconds later. While attacking it stops path finding and turns toward the target; otherwise path
 * finding resumes.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(TargetFollower))]
public class Orc: RareUpdateable {

	private TargetFollower tf;
	/// <summary>
	/// StartCoroutine and StopCoroutine find the coroutine by this name, so it has to match the
	/// TimedHit method.
	/// </summary>
	private const string attackCoroutine = "TimedHit";
	private const string AttackAnimator = "attack";

	[GameVar(true, "Hány mp-nként tud támadni")]
	public float attackInterval = 3;
	[GameVar(true, "Támadás után hány mp-vel történik meg a sebzés (animáció szinkronhoz)")]
	public float damageDelay = 0.40f;
	[GameVar(true, "Milyen közel lévõ ellenséget tud támadni (m)")]
	public float attackRadius = 2f;
	[GameVar(true, "Milyen sugárban sebez az ütése (m)")]
	public float damageImpactRadius = 0.2f;
	public Animator attackAnimator;
	public Damager damagePerAttack;
	private bool attacking;
	public int attackAnimationCount;
	private float attackStart;
	private float spawnTime;
	[GameVar(true)]
	public float startDelay = 5;

	void Start() {
		attacking = false;
		attackAnimator.SetBool(AttackAnimator, false);
		attackStart = 0;
		tf = GetComponent<TargetFollower>();
		spawnTime = ShmTime.time;
	}

	void OnDeath() {
		attacking = false;
		attackAnimator.SetBool(AttackAnimator, false);
		StopCoroutine(attackCoroutine);
	}

	private struct TimedHitData {
		public Vector2 target;
		public float delay;
		public Damager damager;
	}

	private Vector2 targetPos;

	IEnumerator TimedHit(TimedHitData data) {
		yield return new WaitForSeconds(data.delay);
		// Damage lands at the position captured when the attack started, on objects targetable by
		// the player team within damageImpactRadius, so a target that moved away during the delay
		// is missed.
		Hitable.GlobalHit(data.target, damageImpactRadius, data.damager, Hitable.TowerTeam);
	}

	protected override void RareUpdate() {
		if(dead || ShmTime.time < spawnTime + startDelay) {
			return;
		}

		Vector2 pos = TileBase.WorldToLocal(cachedTransform.position);
		// Cleared every update so the bool is true only on the update that starts an attack.
		attackAnimator.SetBool(AttackAnimator, false);
		// Example: with attackStart 10 and interval 3, a new attack can start only after time 13,
		// and attacking stays true until then.
		if(attackStart + attackInterval < ShmTime.time) {
			attacking = false;
			Targeter.TargetInfo target = Targeter.GetBestTargetPosition(gameObject, tf.speed);
			if(target != null && target.canFire && target.attackableTarget && ShmMath.CircleContainsPoint(pos, attackRadius, target.position)) {
				targetPos = target.position;

				attacking = true;
				TimedHitData data;
				data.damager = damagePerAttack;
				data.delay = damageDelay;
				data.target = target.position;
				StartCoroutine(attackCoroutine, data);
				attackAnimator.SetBool(AttackAnimator, true);
				attackStart = ShmTime.time;

				BroadcastedFunctions.OnAttack(gameObject);
			}
			// The target info goes back to its pool whether or not an attack started.
			Targeter.TargetInfo.Put(target);
		}

		if(attacking) {
			tf.DisablePathFinding();

			// Skipped when already at the target position, where the direction would be zero.
			if(targetPos != pos) {
				float rot = ShmMath.SignedAngleBetween(Vector2.up, targetPos-pos, Vector2.right);
				tf.RotateTowards(Quaternion.Euler(0, rot, 0), true);
			}
		} else {
			tf.EnablePathFinding();
			attackAnimator.SetBool(AttackAnimator, false);
		}
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere(transform.position, attackRadius);
	}
}
