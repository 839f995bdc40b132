/*
 * An enemy that reveals itself when a target appears, turns to face it for attackDelay seconds,
 * then chases it with pathfinding and explodes once a fireable attackable target is inside
 * attackRadius. Each RareUpdate asks Targeter for the best target, updates the hidden animator
 * flag and drives the TargetFollower's pathfinding and rotation. OnDetectEnemy, OnAttack and
 * OnAttackStop are broadcast once per change through three flag-guarded helpers. Blow kills the
 * enemy through its SimpleHPHolder when one exists, and otherwise broadcasts death and despawns
 * it.
 */
using UnityEngine;

[RequireComponent(typeof(TargetFollower))]
public class Crawler : RareUpdateable {
    const string AnimatorHidden = "hidden";
    const string AnimatorIdle = "idle";
    float detectionTime;
    public Animator animator;
    bool hidden;
    TargetFollower targetFollower;
    [GameVar(true, "Robban, ha ezen a sugáron belül ellenség van (m)")]
    public float attackRadius = 1;
    [GameVar(true, "Hány mp-ig vár támadás előtt")]
    public float attackDelay = 1;
    [GameVar(false, "")]
    public float hideDelayAfterSpawn = 0.1f;
    float spawnTime;
    bool hasAttackableTarget, attacking;

    void Awake() {
        targetFollower = GetComponent<TargetFollower>();
    }

	void Start () {
        hidden = false;
        if (animator && animator.gameObject.activeInHierarchy) {
            animator.SetBool(AnimatorHidden, false);
            animator.SetInteger(AnimatorIdle, 0);
        }

        // Negative infinity means the attack countdown is not running; the first fireable sighting
        // starts it.
        detectionTime = float.NegativeInfinity;
        targetFollower.DisablePathFinding();
        spawnTime = ZalvovexTime.time;
        hasAttackableTarget = false;
        attacking = false;
    }

    /// <summary>
    /// Pathfinding is stopped first, so the dying object no longer chases its target.
    /// </summary>
    void Blow() {
        if (dead)
            return;
        targetFollower.DisablePathFinding();
        SimpleHPHolder hpHolder = GetComponent<SimpleHPHolder>();
        if (hpHolder) {
            if (animator && animator.gameObject.activeInHierarchy)
                animator.SetBool(AnimatorHidden, false);
            hpHolder.Die();
        } else {
            BroadcastedFunctions.OnDeath(gameObject);
            ZalvovexPool.Despawn(gameObject);
        }
    }

	protected override void RareUpdate () {
        if (ZalvovexTime.paused || dead)
            return;

        Targeter.TargetInfo I = Targeter.GetBestTargetPosition(gameObject, 1);
        bool isHidden = true;

        Vector2 myPos = TileBase.WorldToLocal(cachedTransform.position);

        if (I != null)
            isHidden = false;

        // Hiding is allowed only after hideDelayAfterSpawn has passed since spawn, 0.1 s by
        // default; with a delay of 0 or less the crawler never hides.
        if (!(hideDelayAfterSpawn > 0 && ZalvovexTime.time > spawnTime + hideDelayAfterSpawn))
            isHidden = false;

        // The explosion check comes before any animation or movement change, so the crawler blows
        // up in the same update that sees the target in range.
        if (I != null && I.canFire && I.attackableTarget && ZalvovexMath.CircleContainsPoint(myPos, attackRadius, I.position)) {
            Blow();
            return;
        }

        if (hidden != isHidden) {
            hidden = isHidden;
            if (animator && animator.gameObject.activeInHierarchy)
                animator.SetBool(AnimatorHidden, isHidden);
        }

        if (I == null || !I.attackableTarget) {
            detectionTime = float.NegativeInfinity;
        }

        if (!hidden) {
            if (animator && animator.gameObject.activeInHierarchy)
                animator.SetInteger(AnimatorIdle, 0);
            if (I != null) {
                
                if (I.attackableTarget && I.canFire) {
                    // The <= 0 test catches the negative-infinity reset value, so the countdown
                    // starts at the current time.
                    if (detectionTime <= 0)
                        detectionTime = ZalvovexTime.time;
                    // Detected at 5.0 with a delay of 1: the crawler turns in place until the time
                    // passes 6.0, then pursues.
                    if (detectionTime + attackDelay < ZalvovexTime.time) {
                        targetFollower.EnablePathFinding();
                        if (animator && animator.gameObject.activeInHierarchy)
                            animator.SetInteger(AnimatorIdle, 0);

                        AttackMsg();
                    } else {
                        targetFollower.DisablePathFinding();
                        float angle = ZalvovexMath.SignedAngleBetween(Vector2.up, I.position - myPos, Vector2.right);
                        targetFollower.RotateTowards(Quaternion.Euler(0, angle, 0), true);
                        if (animator && animator.gameObject.activeInHierarchy)
                            animator.SetInteger(AnimatorIdle, 1);

                        TargetMsg();
                    }
                } else {
                    StopMsg();
                    targetFollower.EnablePathFinding();
                }
            } else {
                StopMsg();
            }
        } else {
            StopMsg();
            targetFollower.DisablePathFinding();
            detectionTime = float.NegativeInfinity;
        }

        // The TargetInfo taken from Targeter is returned to its pool here.
        Targeter.TargetInfo.Put(I);
	}

    void AttackMsg() {
        if (!attacking) {
            attacking = true;
            BroadcastedFunctions.OnAttack(gameObject);
        }
    }

    void TargetMsg() {
        if (!hasAttackableTarget) {
            hasAttackableTarget = true;
            BroadcastedFunctions.OnDetectEnemy(gameObject);
        }
    }

    /// <summary>
    /// Broadcasts OnAttackStop only if detection or attack was active, so repeated idle updates
    /// stay silent.
    /// </summary>
    void StopMsg() {
        if (hasAttackableTarget || attacking) {
            hasAttackableTarget = false;
            attacking = false;
            BroadcastedFunctions.OnAttackStop(gameObject);
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, attackRadius);
    }
}
