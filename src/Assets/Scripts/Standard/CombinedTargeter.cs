/*
 * Picks an aim point from two sources: fixed positions listed on the required TargetMarker, and
 * Hitables of the chosen team found near the object. GetTargetPosition combines the sources
 * according to targetingMode, using one alone or falling back to the other when the first returns
 * null, and stores the result in lastTargetPos for the gizmo. Marker targets are chosen at random
 * or stepped through in order, with ResetTargeting advancing the index. Hitable targets are
 * filtered by priority, optional lead prediction, walkability and aimRadius; canFire is set only
 * inside hitRadius.
 */
using UnityEngine;
using static DetatchedSerialization;

[RequireComponent(typeof(TargetMarker))]
public class CombinedTargeter : Targeter {
    public enum TargetingMode {
        MarkerOverridesHitable,
        HitableOverridesMarker,
        MarkerOnly,
        HitableOnly
    }

    [GameVar(true, "Hány méterre kezdje el figyelni az ellenségeket")]
    public DetachableFloat detectionRadius = 5;
    [GameVar(true, "Hány méterről kezdjen el célozni")]
    public DetachableFloat aimRadius = 5;
    [GameVar(true, "Hány méterről tud lőni")]
    public DetachableFloat hitRadius = 5;
    [GameVar(true, "Célpont elé célozzon, belekalkulálva a lövedék repülési idejét?")]
    public bool leadTarget = true;
    [GameVar(false, "")]
    public bool targetPlayerTeam = true;
    [GameVar(false, "")]
    public bool reversePriority = false;
    [GameVar(false, "")]
    public bool checkLineOfSight = false;
    [GameVar(false, "")]
    public bool checkPlayerColliders = false;
    [GameVar(false, "")]
    public bool findNearest = false;
    [GameVar(false, "")]
    public bool onlyIfWalkable;
    [GameVar(false, "")]
    public bool onlyIfStaticWalkable = true;

    TargetMarker marker;
    public TargetingMode targetingMode;
    public bool waitForReset = true, resetToNext = true;
    int lastTarget = -1;
    Vector2 lastTargetPos;
    Hitable myHitable;
    public DetachedFloat aimAddX = 0, aimAddY = 0;
    Vector2 _aimAdd = Vector2.zero;
    /// <summary>
    /// The offset is rotated by the object's yaw, so (0, 1) at a yaw of 90 degrees becomes (1, 0).
    /// During play the first non-zero result is cached, so later rotation is not reflected; outside
    /// play mode it is recomputed on every read.
    /// </summary>
    public Vector2 aimAdd {
        get{
            if(aimAddX != 0 || aimAddY != 0) {
                if(_aimAdd == Vector2.zero || !Application.isPlaying) {
                    float rot = transform.rotation.eulerAngles.y;
                    Vector3 adder = Quaternion.Euler(0, rot, 0) * new Vector3(aimAddX, 0, aimAddY);
                    _aimAdd = new Vector2(adder.x, adder.z);
                }
                return _aimAdd;
            } else
                return Vector2.zero;
        }
        // Writes the new offset as the defaults of both detached values and clears the cache, so
        // the next read recomputes the rotation.
        set {
            aimAddX.Reset();
            aimAddX.defaultData = value.x;
            aimAddY.Reset();
            aimAddY.defaultData = value.y;
            _aimAdd = Vector2.zero;
        }
    }

    void Awake() {
        myHitable = GetComponent<Hitable>();
        marker = GetComponent<TargetMarker>();
    }

    public override bool IsTargetingPreciseTimed() {
        // True only in a marker-first or marker-only mode while the marker actually holds targets.
        return (targetingMode == TargetingMode.MarkerOverridesHitable || targetingMode == TargetingMode.MarkerOnly) && marker.targets.Count > 0;
    }

    public override void ResetTargeting() {
        // After the last marker, or when resetToNext is off, the index goes back to -1, which
        // makes the next lookup start at the first marker or at a random one.
        if (!resetToNext || lastTarget == marker.targets.Count - 1)
            lastTarget = -1;
        else
            ++lastTarget;
    }

    TargetInfo GetMarkerTargetInfo(float shotSpeed) {
        if (marker.targets.Count == 0)
            return null;

        TargetInfo info = TargetInfo.Get();
        info.canFire = true;

        if(!waitForReset)
            info.position = marker.GetRandomTarget();
        else {
            if (lastTarget < 0) {
                if (resetToNext)
                    lastTarget = 0;
                else
                    lastTarget = Random.Range(0, marker.targets.Count);
            } else
                lastTarget = Mathf.Min(lastTarget, marker.targets.Count - 1);
            info.position = marker.targets[lastTarget];
        }

        return info;
    }

    TargetInfo GetHitableTargetInfo(float shotSpeed) {
        // pos is the firing origin used for lead and line of sight; newPos, shifted by aimAdd, is
        // the centre for the search and the radius checks.
        Vector2 pos = TileBase.WorldToLocal(transform.position), newPos = pos + aimAdd;

        Vector2 bestTargetPosition = Vector2.zero;

        ZalvovexList<Hitable> hitables;

        if (checkLineOfSight)
            hitables = Hitable.FindHitablesInLineOfSight(newPos, detectionRadius, targetPlayerTeam ? Hitable.Team.Player : Hitable.Team.Enemy, myHitable, pos, checkPlayerColliders);
        else
            hitables = Hitable.FindHitables(newPos, detectionRadius, targetPlayerTeam ? Hitable.Team.Player : Hitable.Team.Enemy, myHitable);

        TargetInfo info = null;

        if (hitables != null && hitables.Count > 0) {
            float closestDist = float.PositiveInfinity;
            // Seeded with the first hitable's priority; candidates with a worse priority (lower,
            // or higher when reversePriority is set) are skipped.
            float highestPriority = hitables[0].priority;
            for (int i = 0; i < hitables.Count; ++i) {
                Hitable target = hitables[i];

                if (reversePriority) {
                    if (target.priority > highestPriority)
                        continue;
                } else if (target.priority < highestPriority)
                    continue;

                Vector2 targetPos = target.lastPos;
                bool isTargetable = true;

                if (leadTarget) {
                    Vector2 diff = target.averageMovementVelocity;
                    // Lead solves |P + V t| = s t, where P is the target's offset from pos, V its
                    // velocity and s the shot speed, giving (|V|² - s²)t² + 2(V·P)t + |P|² = 0. A
                    // target 3 away moving outward at 1, with s = 4, gives a = -15, b = 6 and c =
                    // 9, with roots 1 and -0.4; time 1 aims 4 away.
                    float a = ZalvovexMath.Sqr(diff.x) + ZalvovexMath.Sqr(diff.y) - ZalvovexMath.Sqr(shotSpeed);
                    float b = 2 * (diff.x * (targetPos.x - pos.x) + diff.y * (targetPos.y - pos.y));
                    float c = ZalvovexMath.Sqr(targetPos.x - pos.x) + ZalvovexMath.Sqr(targetPos.y - pos.y);

                    //target.lastPos + time*diff ~ targetPos + (shotSpeed*time) * unit(diff);

                    float[] answers = ZalvovexMath.SolveQuadratic(a, b, c);
                    if (answers.Length == 0) {
                        isTargetable = false;
                    } else {
                        // The second root replaces the first when it is positive and either
                        // smaller or the first is not positive; a time still below zero marks the
                        // target untargetable.
                        float time = answers[0];
                        if (answers.Length == 2) {
                            if (answers[1] < time || time <= 0) {
                                if (answers[1] > 0)
                                    time = answers[1];
                            }
                        }

                        if (time < 0) {
                            isTargetable = false;
                        } else {
                            targetPos += time * diff;
                        }
                    }

                    // A predicted point inside the player radius is rejected when the straight
                    // path from the target's current position to that point is not in line of
                    // sight.
                    if (PlayerMover.IsInPlayerRadius(targetPos) && !NTDSettings.IsInLineOfSightNoCollider(target.lastPos, targetPos, false, true)) {
                        isTargetable = false;
                    }
                }

                if (isTargetable && onlyIfWalkable && !NTDSettings.IsPointWalkable(targetPos, 0.01f, false)) {
                    isTargetable = false;
                }

                // This walkability check applies only to targets on static objects.
                if (isTargetable && onlyIfStaticWalkable && target.gameObject.isStatic && !NTDSettings.IsPointWalkable(targetPos, 0.01f, false)) {
                    isTargetable = false;
                }

                float dist = (newPos - targetPos).sqrMagnitude;

                if (isTargetable && dist < ZalvovexMath.Sqr(aimRadius)) {
                    bool isNewBestTarget = false;
                    // With findNearest, the closest of the equal top-priority targets wins;
                    // otherwise every qualifying target becomes the new best, so the last one
                    // found is kept.
                    if (target.priority == highestPriority && findNearest) {
                        if (dist < closestDist) { // from our highest priotiry and nearest
                            closestDist = dist;
                            isNewBestTarget = true;
                        }
                    } else { // simplest case: just found a higher priority target
                        isNewBestTarget = true;
                        closestDist = dist;
                    }

                    if (isNewBestTarget) {
                        highestPriority = target.priority;
                        bestTargetPosition = targetPos;

                        // In rare update modes the search stops at the first new best target.
                        if (currentUpdateMode != RareUpdateable.UpdateMode.Normal)
                            break; // if it was a rare update, only one update per frame in a given radius is allowed to do a full lookup
                    }
                }
            }

            // The list goes back to the pool before either return.
            Hitable.AddListToPool(hitables);
            // An infinite distance means nothing qualified; null then lets the fallback mode try
            // the other source.
            if (float.IsPositiveInfinity(closestDist))
                return null;
            info = TargetInfo.Get();
            info.position = bestTargetPosition;
            // aimRadius decides whether a target is chosen; canFire also needs it within
            // hitRadius, compared as squared distances.
            info.canFire = (bestTargetPosition - newPos).sqrMagnitude < ZalvovexMath.Sqr(hitRadius);
            info.attackableTarget = true;
        }

        return info;
    }

    public override TargetInfo GetTargetPosition(float shotSpeed) {
        TargetInfo TI = null;


        if (targetingMode == TargetingMode.HitableOnly) {
            TI = GetHitableTargetInfo(shotSpeed);
        } else if (targetingMode == TargetingMode.MarkerOnly) {
            TI = GetMarkerTargetInfo(shotSpeed);
        } else if (targetingMode == TargetingMode.MarkerOverridesHitable) {
            TI = GetMarkerTargetInfo(shotSpeed);
            if (TI == null)
                TI = GetHitableTargetInfo(shotSpeed);
        } else if (targetingMode == TargetingMode.HitableOverridesMarker) {
            TI = GetHitableTargetInfo(shotSpeed);
            if (TI == null)
                TI = GetMarkerTargetInfo(shotSpeed);
        } else
            Debug.LogError("Unknown targeting mode");

        if (TI != null)
            this.lastTargetPos = TI.position;
        else
            this.lastTargetPos = Vector2.zero;

        return TI;
    }

    void OnDrawGizmosSelected() {
        if (GetComponent<TargetMarker>().targets.Count == 0 || targetingMode == TargetingMode.HitableOnly || targetingMode == TargetingMode.HitableOverridesMarker) {
            Gizmos.DrawWireSphere(TileBase.LocalToWorld(TileBase.WorldToLocal(transform.position) + aimAdd), detectionRadius);
            Color old = Gizmos.color;
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(TileBase.LocalToWorld(TileBase.WorldToLocal(transform.position) + aimAdd), hitRadius);
            if (Application.isPlaying) {
                Gizmos.DrawLine(transform.position, TileBase.LocalToWorld(lastTargetPos));
            }
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(TileBase.LocalToWorld(TileBase.WorldToLocal(transform.position) + aimAdd), aimRadius);
            Gizmos.color = old;
        }
    }
}
