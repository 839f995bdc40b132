/*
 * Drives a rolling mob that charges, rolls in a straight line at a target and then rests, with
 * every phase timed from burstChargeStart inside RareTimedUpdate. While charging it turns toward
 * the target and re-locks targetDirection on each tick. The roll keeps that direction and moves
 * burstSpeed per second, and a step onto unwalkable or too-steep ground stuns it for stunTime
 * instead. With no attackable target it hands movement back to the TargetFollower's pathfinding
 * and broadcasts OnAttackStop once. Blow kills the object through its SimpleHPHolder.
 */
using UnityEngine;

public class BurstCrawler : RareUpdateable
{
    public Animator animator;

    [GameVar(true, "Gurul�s sebess�ge (m/s)")]
    public float burstSpeed;

    [GameVar(true, "Gurul�s el�tti v�rakoz�s ideje mp-ben")]
    public float burstCharge = 2;
    [GameVar(true, "Gurul�s ideje mp-ben")]
    public float burstTime;
    [GameVar(true, "Gurul�s ut�ni v�rakoz�s ideje mp-ben")]
    public float burstCooldown = 2;

    /// <summary>
    /// Start of the current cycle. Charging lasts burstCharge, rolling lasts the next burstTime,
    /// and a new charge may begin once burstCooldown more has passed.
    /// </summary>
    private float burstChargeStart;
    [GameVar(true, "Milyen sug�rban fallal �tk�z�sn�l hal meg (m)")]
    public float wallRadius = 2;

    public bool checkLineOfSight = false;

    bool blown = false;
    bool burstStarted = false;
    Vector2 targetDirection;

    private const string AnimatorRolling = "rolling";
    private const string AnimatorRollStart = "rollstart";
    private const string AnimatorVelocity = "velocity";
    private const string AnimatorStunned = "stunned";

    TargetFollower tf;
    bool attackStopDisplayed = false;
    AudioClip walkSound;
    public AudioClip rollSound;
    AudioController audioController;

    [GameVar(true, "")]
    public float stunTime = 5;
    float stunStart = Mathf.NegativeInfinity;

    #region Mono
    void Awake()
    {
        audioController = GetComponent<AudioController>();
        walkSound = audioController.movementSound;
    }
    void Start()
    {
        // Negative infinity makes every phase test true on the first tick, so the cooldown branch
        // is the one that starts the first charge.
        burstChargeStart = Mathf.NegativeInfinity;
        blown = false;
        burstStarted = false;
        animator.SetBool(AnimatorRolling, false);
        animator.SetBool(AnimatorRollStart, false);
        tf = GetComponent<TargetFollower>();
        attackStopDisplayed = false;
        // Negative infinity keeps isStunned false until the first crash.
        stunStart = Mathf.NegativeInfinity;
    }

    #endregion

    public bool isStunned
    {
        get
        {
            return ShmTime.time < stunStart + stunTime;
        }
    }

    protected override void RareTimedUpdate(float deltaTime)
    {
        if (!ShmTime.paused && !hitable.IsDead())
        {
            float time = ShmTime.time;
            if (isStunned)
            {
                animator.SetBool(AnimatorRolling, false);
                animator.SetBool(AnimatorRollStart, false);
                animator.SetBool(AnimatorStunned, true);
            }
            else
            {
                animator.SetBool(AnimatorStunned, false);
                // Example with burstCharge 2, burstTime 1 and burstCooldown 2, for a charge
                // started at 10: charging until 12, rolling until 13, the idle branch until 15,
                // then the cooldown branch restarts the cycle.
                bool chargeReady = (burstChargeStart + burstCharge) < time;
                bool readyToRoll = (burstChargeStart + burstCharge + burstTime) < time;
                bool cooldown = (burstChargeStart + burstCharge + burstTime + burstCooldown) < time;

                Vector2 mypos = TileBase.WorldToLocal(transform.position);

                Targeter.TargetInfo target = Targeter.GetBestTargetPosition(gameObject, burstSpeed);

                if (target != null && target.attackableTarget)
                {
                    tf.DisablePathFinding(false);
                    animator.SetFloat(AnimatorVelocity, 0);
                    // Charging branch. It runs only after the cooldown branch has set
                    // burstStarted.
                    if (burstStarted && !chargeReady)
                    {
                        animator.SetBool(AnimatorRolling, false);
                        if (target != null && target.canFire)
                        {
                            if (!checkLineOfSight || NTDSettings.IsInLineOfSightNoCollider(mypos, target.position, true, false))
                            {
                                BroadcastedFunctions.OnDetectEnemy(gameObject);
                                animator.SetBool(AnimatorRollStart, true);
                                if (target.position != mypos)
                                {
                                    // The direction is refreshed only here, and only when the
                                    // target is not at the same spot, so the roll heads to where
                                    // the target was on the last charging tick.
                                    targetDirection = (target.position - mypos).normalized;
                                    float angle = ShmMath.SignedAngleBetween(Vector2.up, targetDirection, Vector2.right);
                                    tf.RotateTowards(Quaternion.Euler(0, angle, 0), false);
                                }
                                audioController.SetMovementSound(rollSound);
                            }
                            else
                            {
                                animator.SetBool(AnimatorRollStart, false);
                                // Losing line of sight resets the charge clock, so the charge must
                                // run unbroken for burstCharge seconds.
                                burstChargeStart = time;
                                audioController.SetMovementSound(walkSound);
                            }
                        }
                        else
                        {
                            animator.SetBool(AnimatorRollStart, false);
                            // The same reset applies when the target cannot be fired at.
                            burstChargeStart = time;
                            audioController.SetMovementSound(walkSound);
                        }
                    }
                    else if (chargeReady && !readyToRoll)
                    {
                        attackStopDisplayed = false;
                        BroadcastedFunctions.OnAttack(gameObject);
                        // Cleared so the charging branch cannot run again until the next cooldown.
                        burstStarted = false;
                        animator.SetBool(AnimatorRollStart, false);
                        animator.SetBool(AnimatorRolling, true);
                        // Moves at most burstSpeed times deltaTime along the locked direction.
                        Vector2 newPos = Vector2.MoveTowards(mypos, mypos + targetDirection, burstSpeed * deltaTime);
                        // Blocked or too-steep ground stuns instead of moving. burstChargeStart is
                        // not touched, so the roll window can end while the mob is still stunned.
                        if (!NTDSettings.IsTerrainSteepnessWalkable(newPos) || !NTDSettings.IsPointWalkable(newPos, wallRadius, false))
                        {
                            hitable.Blink();
                            stunStart = ShmTime.time;
                            BroadcastedFunctions.OnTookDamage(gameObject);
                        }
                        else
                        {
                            transform.position = TileBase.LocalToWorldHeightMapped(newPos, 0, false);
                        }
                    }
                    else if (cooldown)
                    {
                        animator.SetBool(AnimatorRolling, false);
                        // Arms the next charge.
                        burstStarted = true;
                        burstChargeStart = time;
                    }
                    else
                    { // Elso inicializalas
                        animator.SetBool(AnimatorRolling, false);
                        animator.SetBool(AnimatorRollStart, false);
                        audioController.SetMovementSound(walkSound);
                    }
                }
                else
                {
                    // OnAttackStop is broadcast only once per loss of target. The flag clears
                    // again when a roll starts.
                    if (!attackStopDisplayed)
                    {
                        BroadcastedFunctions.OnAttackStop(gameObject);
                        attackStopDisplayed = true;
                    }
                    animator.SetBool(AnimatorRolling, false);
                    animator.SetBool(AnimatorRollStart, false);
                    audioController.SetMovementSound(walkSound);
                    tf.EnablePathFinding();
                }

                // The target is passed back at the end of every tick, even when it is null.
                Targeter.TargetInfo.Put(target);
            }
        }
    }

    void Blow()
    {
        // The guard ensures repeated calls kill only once.
        if (!blown)
        {
            blown = true;
            animator.SetBool(AnimatorRolling, false);
            animator.SetBool(AnimatorRollStart, false);
            GetComponent<SimpleHPHolder>().Die();
        }
    }

    void OnDrawGizmosSelected()
    {
        Color prevColor = Gizmos.color;
        Gizmos.color = Color.red;
        // Shows the radius used for the walkability check while rolling.
        Gizmos.DrawWireSphere(transform.position, wallRadius);
        Gizmos.color = prevColor;
    }
}
