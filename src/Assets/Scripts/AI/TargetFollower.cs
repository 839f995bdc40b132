/*
 * Moves a unit along a path toward a target chosen by its Targeter components, on a rare-update
 * tick. RareTimedUpdate decides when to query a new destination with UpdateDestination. On
 * success, CalculatePath starts the FindPath coroutine, which asks the A* Seeker for a route,
 * converts it to local 2D points, optionally smooths it and swaps it into the pooled path field.
 * Move then walks the waypoints at speed and detects arrival through OnTargetReached. With local
 * avoidance on, Move hands a desired velocity to an RVO agent and takes the agent's interpolated
 * position instead. The measured velocity then drives the walk animator and the facing of
 * objectToRotate, while DisablePathFinding, EnablePathFinding and OnDeath release the path and
 * lock or remove the agent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using Pathfinding;
using static DetatchedSerialization;
using Pathfinding.RVO;
using System.Xml.Serialization;
using static ShmUtils;

public class TargetFollower : RareUpdateable
{
    /// <summary>
    /// In Slow update mode a recalculation must also wait this many seconds after lastUpdate, so
    /// the effective interval is the larger of this and pathUpdateSpeed.
    /// </summary>
    const float pathUpdateSpeedWhenNotVisible = 5f;
    /// <summary>
    /// Default interval, and also the delay FindPath adds by pushing lastUpdate into the future
    /// when a new path is empty or ends within pathFindingRadius of hitable.lastPos.
    /// </summary>
    const float pathUpdateSpeedWhenCantMove = 1f;

    #region Public Fields
    /// <summary>
    /// Seconds between periodic recalculations; only read when periodicDestinationUpdate is true.
    /// </summary>
    [GameVar(false, "")]
    public float pathUpdateSpeed = pathUpdateSpeedWhenCantMove;

    [GameVar(true, "Mozgási sebesség (m/s)")]
    public float speed = 2;

    /// <summary>
    /// When false, a recalculation happens only while lastUpdate is at or below zero (its initial
    /// value, or after UpdateDestinationImmediately), and CalculatePath discards the old path
    /// before searching.
    /// </summary>
    [GameVar(false, "")]
    public bool periodicDestinationUpdate = true;

    /// <summary>
    /// Pooled result from Targeter; UpdateDestination returns the previous one to the pool before
    /// replacing it.
    /// </summary>
    [NonSerialized]
    public Targeter.TargetInfo target = null;

    [NonSerialized]
    public bool hasTarget = false;

    /// <summary>
    /// Set by OnTargetReached and cleared when FindPath installs a new path; while it is true, Move
    /// zeroes the direction it hands to local avoidance.
    /// </summary>
    [NonSerialized]
    public bool onTarget = false;

    /// <summary>
    /// Used as clearance for walkability checks, as extra arrival tolerance when the end is in line
    /// of sight, and as the minimum gap for the point FindWalkablePortionOfRoute appends.
    /// </summary>
    [GameVar(false, "")]
    public float pathFindingRadius = 0.5f;

    /// <summary>
    /// Set to negative infinity on both axes when the target is reached or pathfinding is
    /// re-enabled.
    /// </summary>
    [NonSerialized]
    public Vector2 lastTarget = Vector2.zero;
    #endregion

    #region Local Avoidance Fields
    [GameVar(false, "")]
    public bool localAvoidance = false;

    /// <summary>
    /// When true, the RVO agent is locked while standing on the target and unlocked whenever Move
    /// heads for a waypoint that is not the last one.
    /// </summary>
    [GameVar(false, "")]
    public bool avoidanceLock = false;

    /// <summary>
    /// Static obstacle push has magnitude 1 / (distance * avoidanceFalloff); for example 0.5 m from
    /// an edge with falloff 1 gives 2, before avoidanceForce scales the sum.
    /// </summary>
    [GameVar(false, "")]
    public float avoidanceFalloff = 1;

    [GameVar(false, "")]
    public float avoidanceForce = 1;

    /// <summary>
    /// Seconds local avoidance stays off after StartAvoidanceTimeout.
    /// </summary>
    [GameVar(false, "")]
    public float avoidanceTimeout = 1;

    /// <summary>
    /// Avoidance counts as active only once avoidanceTimeoutStart + avoidanceTimeout is earlier
    /// than the current time.
    /// </summary>
    [NonSerialized]
    public float avoidanceTimeoutStart = 0;
    #endregion

    #region Path Fields
    /// <summary>
    /// Waypoints in local 2D coordinates, owned by this component and handed back to
    /// ShmCollectionPool whenever they are replaced or dropped; null means no path.
    /// </summary>
    private ZalvovexList<Vector2> path = null;
    private TileBase tb = null;
    public bool pathFindingEnabled = true;
    /// <summary>
    /// -1 marks a fresh path; Move clamps it into range before indexing.
    /// </summary>
    private int currentWaypointIndex = -1;

    /// <summary>
    /// RVO radius used while the current target is attackable; other targets use the global
    /// localAvoidanceRadius.
    /// </summary>
    [GameVar(false, "")]
    public float attackableTargetAvoidanceRadius = 0.1f;

    private NTDSettings settings;
    private Seeker seeker;

    /// <summary>
    /// Created once and reused; if Start runs again, the existing agent is re-added to the
    /// simulator.
    /// </summary>
    private IAgent rvoAgent = null;
    private Simulator simulator;
    #endregion

    #region Animation Fields
    public Transform objectToRotate;
    public Animator walkAnimator;
    private const string AnimationVelocity = "velocity";

    [GameVar(false, "")]
    public float velocityAnimMultiplier = 1;

    /// <summary>
    /// Rotation only happens when the measured velocity exceeds this value.
    /// </summary>
    [GameVar(false, "")]
    public float minRotateVelocity = 0.01f;

    /// <summary>
    /// Angle differences in degrees at or below this value leave the rotation unchanged.
    /// </summary>
    [GameVar(false, "")]
    public float minRotationAngle = 10;

    /// <summary>
    /// Degrees per second; for example 360 with a 0.02 s frame turns at most 7.2 degrees per call.
    /// </summary>
    [GameVar(false, "")]
    public float rotationSpeed = 360;
    #endregion

    #region Private Fields
    /// <summary>
    /// Prevents a second FindPath coroutine from starting while one is still running.
    /// </summary>
    private bool gettingPath;
    /// <summary>
    /// Time of the last destination or path update; a value at or below zero forces recalculation,
    /// and FindPath may set it ahead of the current time.
    /// </summary>
    private float lastUpdate = float.NegativeInfinity;

    /// <summary>
    /// Seconds after Start during which the unit does not move and the animator velocity is held at
    /// 0.
    /// </summary>
    [GameVar(true,"")]
    public float spawnDelay = 0;
    private float startTime;
    /// <summary>
    /// 0 means no slow-movement window is running; otherwise it holds the time Move first saw RVO
    /// moving too slowly.
    /// </summary>
    private float localAvoidanceAtVelocityDisableStartTime = 0;

    /// <summary>
    /// Enables the second search in FindPath with tagsChange set to -1 after the first search ends
    /// in Error.
    /// </summary>
    [GameVar(true,"")]
    public bool tryPlayerColliders = true;
    #endregion

    void Awake()
    {
        transform.localRotation = Quaternion.identity;
    }

    void Start()
    {
        // References are resolved first because the avoidance setup below reads settings.
        SetupRefs();

        hasTarget = false;
        lastUpdate = float.NegativeInfinity;
        currentWaypointIndex = -1;
        pathFindingEnabled = true;
        gettingPath = false;
        onTarget = true;
        target = null;

        startTime = ShmTime.time;

        // Returns any held path to the pool before the reference is dropped.
        ShmCollectionPool<ZalvovexList<Vector2>, Vector2>.Put(path);
        path = null;

        // Local avoidance needs both this unit's flag and the global seekerSettings switch.
        localAvoidance = localAvoidance && Singleton<NTDSettings>.Instance.seekerSettings.localAvoidanceEnabled;

        if (localAvoidance)
        {
            if (simulator == null)
            {
                var sim = FindObjectOfType(typeof(RVOSimulator)) as RVOSimulator;
                if (sim == null)
                {
                    Debug.LogError("No RVOSimulator component found in the scene. Please add one.");
                    localAvoidance = false;
                    // Without a simulator, local avoidance is turned off and the rest of the agent
                    // setup is skipped.
                    return;
                }
                else
                {
                    simulator = sim.GetSimulator();
                }
            }

            if (rvoAgent == null)
            {
                rvoAgent = simulator.AddAgent(cachedTransform.position);
            }
            else
            {
                simulator.AddAgent(rvoAgent);
            }

            rvoAgent.Height = 1;
            // Uses the same WorldToWorld conversion that FindPath uses for the search start point.
            rvoAgent.Position = TileBase.WorldToWorld(cachedTransform.position);
            rvoAgent.Radius = Singleton<NTDSettings>.Instance.seekerSettings.localAvoidanceRadius;
            rvoAgent.MaxSpeed = speed;
            rvoAgent.DesiredVelocity = Vector3.zero;

            rvoAgent.MaxNeighbours = settings.seekerSettings.localAvoidanceMaxNeighbors;
            rvoAgent.NeighbourDist = settings.seekerSettings.localAvoidanceNeighborDist;
            rvoAgent.AgentTimeHorizon = settings.seekerSettings.localAvoidanceTimeHorizon;

            // A locked agent stays locked until Move heads for a non-final waypoint.
            if (avoidanceLock)
            {
                rvoAgent.Locked = true;
            }

            localAvoidanceAtVelocityDisableStartTime = 0;
        }
    } 

    /// <summary>
    /// Starts at most one FindPath coroutine, and only when a target exists; with periodic updates
    /// the unit keeps following the old path until the coroutine swaps in the new one.
    /// </summary>
    void CalculatePath()
    {
        if ((target != null) && !gettingPath)
        {
            if (!periodicDestinationUpdate)
            {
                // need to delete the path so it isn't considered valid anymore
                ShmCollectionPool<ZalvovexList<Vector2>, Vector2>.Put(path);
                path = null;
            }
            hasTarget = true;
            gettingPath = true;
            StartCoroutine(FindPath());
        }
    }

    /// <summary>
    /// Cuts the route back with Resize at the first consecutive pair without line of sight, then
    /// stops scanning; the closest walkable point between that pair is appended only when it lies
    /// more than pathFindingRadius from the pair's first point.
    /// </summary>
    void FindWalkablePortionOfRoute(ZalvovexList<Vector2> points)
    {
        for (int i = 0; i < points.Count - 1; i++)
        {
            if (!NTDSettings.IsInLineOfSightNoCollider(points[i], points[i + 1], false))
            {
                var p1 = points[i];
                var p2 = points[i + 1];
                points.Resize(i);
                var walkablePoint = NTDSettings.FindClosestWalkablePoint(p1, p2, pathFindingRadius);
                if (Vector2.Distance(p1, walkablePoint) > pathFindingRadius)
                {
                    points.Add(walkablePoint);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Coroutine that yields one frame at a time while the search is NotCalculated or Partial, so
    /// the result arrives over several frames.
    /// </summary>
    IEnumerator FindPath()
    {
        var newpath = ShmObjectPool<ZalvovexList<Vector2>>.Get();
        var targetPos = target.position;

        // When this shortcut applies, the new path is just the target point and no search runs.
        if (Singleton<NTDSettings>.Instance.seekerSettings.optimizeIfInLOS &&
            NTDSettings.IsInLineOfSightNoCollider(TileBase.WorldToLocal(cachedTransform.position), targetPos, false))
        {
            // removes pathfinding inefficiencies where the target is in line of sight but goes multiple directions instead. (for example with a sniper unit)
            newpath.Add(target.position);
        }
        else
        {
            bool checkWalkability = false;

            // The first search runs with tagsChange set to 1; the retry below switches it to -1.
            seeker.traversableTags.tagsChange = 1;

            var currentPos3 = TileBase.WorldToWorld(cachedTransform.position);
            var targetPos3 = TileBase.LocalToWorld(targetPos);

            Path p = seeker.StartPath(currentPos3, targetPos3);
            // Each Claim is matched by a Release, before the retry and after the points are
            // copied.
            p.Claim(this);
            while ((p.CompleteState) == PathCompleteState.NotCalculated || p.CompleteState == PathCompleteState.Partial)
            {
                yield return null;
            }

            if (p.CompleteState == PathCompleteState.Error && tryPlayerColliders)
            {
                // we probably failed because x,y unit assigned "havePlayerColliders = false"
                // so we check if the path is still possible by including them, but then the rest of the path will only be walkable until the closest player-collider
                checkWalkability = true;
                seeker.traversableTags.tagsChange = -1;
                p.Release(this);
                p = seeker.StartPath(TileBase.WorldToWorld(cachedTransform.position), TileBase.LocalToWorld(targetPos));
                p.Claim(this);
                while ((p.CompleteState) == PathCompleteState.NotCalculated || p.CompleteState == PathCompleteState.Partial)
                {
                    yield return null;
                }
            }

            // On Error, newpath stays empty, and the unit receives an empty path.
            if (p.CompleteState != PathCompleteState.Error)
            {
                // Starts at 1 to skip vectorPath[0], the point the search starts from.
                for (int i = 1; i < p.vectorPath.Count; i++)
                {
                    newpath.Add(TileBase.WorldToLocal(p.vectorPath[i]));
                }
                // Smoothing works on a temporary List, whose result is copied back into the pooled
                // list.
                var smoothed = new List<Vector2>(newpath);
                if (Singleton<NTDSettings>.Instance.seekerSettings.useNTDSmoother) NTDSmoother.SmoothPath(smoothed);
                if (Singleton<NTDSettings>.Instance.seekerSettings.randomPathModifier) NTDSmoother.RandomizePath(smoothed);
                newpath.Clear();
                newpath.AddRange(smoothed);
            }
            p.Release(this);
            p = null;

            // Only routes found by the retry are cut back to their walkable part.
            if (checkWalkability)
            {
                FindWalkablePortionOfRoute(newpath);
            }
        }

        // The old path goes back to the pool only now, so Move keeps using it while the search
        // runs.
        ShmCollectionPool<ZalvovexList<Vector2>, Vector2>.Put(path);
        lastUpdate = ShmTime.time;
        path = newpath;

        hasTarget = true;
        onTarget = false;
        currentWaypointIndex = -1;
        gettingPath = false;
        
        // Defers the next recalculation. For example, at time 10 lastUpdate becomes 11, so with
        // pathUpdateSpeed 1 the next periodic update waits until after 12 instead of 11.
        if ((newpath.Count == 0) || (Vector2.Distance(newpath[newpath.Count-1],hitable.lastPos) < pathFindingRadius))
        {
            lastUpdate = ShmTime.time + pathUpdateSpeedWhenCantMove;
        }
    }

    /// <summary>
    /// Has an effect only in Normal mode; in Slow mode the regular interval still applies.
    /// </summary>
    public void UpdateDestinationImmediately()
    {
        if (currentUpdateMode == UpdateMode.Normal)
        {
            lastUpdate = float.NegativeInfinity;
        }
    }

    /// <summary>
    /// Resolves references lazily; the funnel and simple-smooth modifiers are added only together
    /// with a newly added Seeker, and only when useFunnelModifier is set.
    /// </summary>
    private void SetupRefs()
    {
        if (tb == null)
        {
            tb = Singleton<TileBase>.Instance;
        }

        if (settings == null)
        {
            settings = Singleton<NTDSettings>.Instance;
        }

        if (seeker == null)
        {
            seeker = gameObject.AddComponent<Seeker>();
            seeker.drawGizmos = false;
            if (settings.seekerSettings.useFunnelModifier)
            {
                gameObject.AddComponent<FunnelModifier>();
                var ssm = gameObject.AddComponent<SimpleSmoothModifier>();
                ssm.smoothType = SimpleSmoothModifier.SmoothType.OffsetSimple;
                ssm.offset = Singleton<NTDSettings>.Instance.seekerSettings.simpleSmoothModifierOffset;
                ssm.iterations = Singleton<NTDSettings>.Instance.seekerSettings.simpleSmoothModifierIterations;
            }
        }
    }

    protected override void RareTimedUpdate (float deltaTime)
	{
        // While disabled, paused or within spawnDelay, the animator velocity is zeroed and the
        // unit does not move.
        if (!pathFindingEnabled || ShmTime.paused || (ShmTime.time < (startTime + spawnDelay)))
        {
            if (walkAnimator && walkAnimator.gameObject.activeInHierarchy)
            {
                walkAnimator.SetFloat(AnimationVelocity, 0);
            }
            return;
        }

        // The initial NegativeInfinity, or a reset through UpdateDestinationImmediately, forces a
        // recalculation.
        bool recalculatePath = (lastUpdate <= 0);
        if (periodicDestinationUpdate && !recalculatePath)
        {
            recalculatePath = (ShmTime.time > (lastUpdate + pathUpdateSpeed));
            if (recalculatePath && (currentUpdateMode == UpdateMode.Slow))
            {
                recalculatePath = (ShmTime.time > (lastUpdate + pathUpdateSpeedWhenNotVisible));
            }
        }

        if (recalculatePath)
        {
            // Set before the query, so a failed query also waits a full interval before the next
            // try.
            lastUpdate = ShmTime.time;
            if (UpdateDestination())
            {
                CalculatePath();

                if (localAvoidance)
                {
                    if ((target != null) && (rvoAgent != null))
                    {
                        rvoAgent.Radius = target.attackableTarget ? attackableTargetAvoidanceRadius :
                                                                    Singleton<NTDSettings>.Instance.seekerSettings.localAvoidanceRadius;
                    }
                }
            }
            else
            {
                // With no fireable target, hasTarget stays true only while the unit has not
                // arrived.
                hasTarget = !onTarget;
            }
        }

        Vector2 prevPos = TileBase.WorldToLocal(cachedTransform.position);

        Move(deltaTime);

        Vector2 nextPos = TileBase.WorldToLocal(cachedTransform.position);

        // Speed from this tick's displacement; for example 0.1 moved in 0.05 s gives 2.
        float vel = (prevPos - nextPos).magnitude / deltaTime;

        // used for cases where the animator for the unit is not activated all the time because of optimization
        if (hitable && hitable.automaticVelocityCalculation)
        {
            vel = hitable.averageMovementVelocity.magnitude;
        }

        if (walkAnimator && walkAnimator.gameObject.activeInHierarchy)
        {
            walkAnimator.SetFloat(AnimationVelocity, vel);
        }

        // Faces the movement only when the speed exceeds minRotateVelocity and the displacement is
        // nonzero.
        if (objectToRotate && (vel > minRotateVelocity))
        {
            Vector2 movement = nextPos - prevPos;
            if (movement.sqrMagnitude > 0.0f)
            {
                // The signed angle from local up to the movement becomes a yaw about Y.
                float ang = ShmMath.SignedAngleBetween(Vector2.up, movement, Vector2.right);
                RotateTowards(Quaternion.Euler(0, ang, 0));
            }
        }
	}

    /// <summary>
    /// Identity when objectToRotate is not set.
    /// </summary>
    public Quaternion GetRotation()
    {
        return objectToRotate ? objectToRotate.transform.localRotation : Quaternion.identity;
    }

    /// <summary>
    /// With full, the rotation snaps; otherwise it turns at most rotationSpeed * deltaTime degrees,
    /// and only when the difference exceeds minRotationAngle.
    /// </summary>
    public void RotateTowards(Quaternion targetRotation, bool full = false)
    {
        if (objectToRotate)
        {
            if (full)
            {
                objectToRotate.localRotation = targetRotation;
            }
            else
            {
                float rotDifference = Quaternion.Angle(objectToRotate.localRotation, targetRotation);
                if (rotDifference > minRotationAngle)
                {
                    objectToRotate.localRotation = Quaternion.RotateTowards(objectToRotate.localRotation, targetRotation, rotationSpeed * ShmTime.deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Same condition that Move checks inline before running avoidance.
    /// </summary>
    public bool IsLocalAvoidanceActive()
    {
        return localAvoidance && (currentUpdateMode == UpdateMode.Normal) && (avoidanceTimeout + avoidanceTimeoutStart < ShmTime.time);
    }

    /// <summary>
    /// Computes the new position in local 2D, either by waypoint stepping or from the RVO agent,
    /// and writes it to the transform once at the end.
    /// </summary>
    void Move(float deltaTime)
    {
        Vector2 prevPos = TileBase.WorldToLocal(cachedTransform.position);

        var newPos = prevPos;
        Vector2 dir = Vector2.zero;

        // Without a path, newPos stays at the current position unless avoidance moves it.
        if ((path != null) && (path.Count > 0))
        {
            // Waypoint following is skipped only when avoidance is active and the unit is already
            // on target.
            if (!IsLocalAvoidanceActive() || !onTarget)
            {
                // Turns the fresh-path marker -1 into 0.
                currentWaypointIndex = Mathf.Clamp(currentWaypointIndex, 0, path.Count-1);

                // Skips waypoints closer than pickNextWaypointDist (compared squared), never going
                // past the last one.
                while (currentWaypointIndex < (path.Count - 1))
                {
                    float dist = (path[currentWaypointIndex] - prevPos).sqrMagnitude;
                    if (dist < ShmMath.Sqr(settings.seekerSettings.pickNextWaypointDist))
                    {
                        currentWaypointIndex++;
                    }
                    else
                    {
                        break;
                    }
                }

                var distToMove = speed * deltaTime;
                Vector2 currentTarget = path[currentWaypointIndex];

                // MoveTowards never overshoots, so newPos equals currentTarget when the waypoint
                // is within distToMove.
                newPos = Vector2.MoveTowards(prevPos, currentTarget, distToMove);
                dir = currentTarget - prevPos;

                // if a unit's speed >= pickNextWaypointDist, then skip waypoints (e.g in case of lag)
                while ((distToMove > (newPos - prevPos).magnitude) && (newPos == currentTarget) && (currentWaypointIndex < (path.Count - 1)))
                {
                    // Each retry moves from prevPos with the full distToMove. For example, a
                    // budget of 1.0 with the waypoint 0.4 away reaches it, so the index advances
                    // and the unit moves 1.0 from prevPos toward the next waypoint.
                    currentWaypointIndex++;

                    currentTarget = path[currentWaypointIndex];
                    newPos = Vector2.MoveTowards(prevPos, currentTarget, distToMove);
                    dir = currentTarget - prevPos;
                }

                // Distance from the pre-move position to the chosen waypoint.
                float remainingDist = dir.magnitude;

                // On the last waypoint, arrival means being within endReachedDistance, or within
                // pathFindingRadius + endReachedDistance with line of sight. For example, with 0.2
                // and 0.5, a unit 0.6 away arrives only if it can see the point.
                if (currentWaypointIndex == (path.Count - 1))
                {
                    if ((remainingDist <= Singleton<NTDSettings>.Instance.seekerSettings.endReachedDistance) ||
                        (((remainingDist <= (pathFindingRadius + Singleton<NTDSettings>.Instance.seekerSettings.endReachedDistance)) && NTDSettings.IsInLineOfSightNoCollider(prevPos, currentTarget, false))))
                    { // reached end
                        OnTargetReached();
                    }
                }
                else
                {
                    if (localAvoidance && avoidanceLock)
                    {
                        rvoAgent.Locked = false;
                    }
                }


                if (onTarget)
                {
                    // Standing on target gives avoidance no path direction, so only the static
                    // push remains.
                    dir = Vector2.zero;
                }
            }
        }

        if (localAvoidance)
        {
            // local avoidance
            if ((currentUpdateMode == UpdateMode.Normal) && (avoidanceTimeout + avoidanceTimeoutStart < ShmTime.time))
            {
                var worldPos = TileBase.LocalToWorld(prevPos);
                var obstacles = rvoAgent.NeighbourObstacles;
                Vector3 staticForce = Vector3.zero;

                // Each obstacle edge runs from obstacles[i] to its next; edges whose nearest point
                // is an endpoint, or that the unit lies exactly on, are skipped.
                if (Singleton<NTDSettings>.Instance.seekerSettings.localAvoidanceStaticObstacles)
                {
                    for (int i = 0; i < obstacles.Count; i++)
                    {
                        Vector3 p = obstacles[i].position;
                        Vector3 p2 = obstacles[i].next.position;

                        Vector3 nearest = Pathfinding.AstarMath.NearestPointStrict(p, p2, worldPos);
                        Vector3 v = worldPos - nearest;

                        if (nearest == p || nearest == p2 || v == Vector3.zero)
                        {
                            continue;
                        }

                        float factor = v.sqrMagnitude;

                        // Dividing by the squared length leaves a push of magnitude 1 / (distance
                        // * avoidanceFalloff) pointing away from the edge.
                        v /= factor * avoidanceFalloff;

                        staticForce += v;
                    }
                }

                if (dir == Vector2.zero)
                {
                    rvoAgent.DesiredVelocity = staticForce * avoidanceForce;
                }
                else
                {
                    // Full speed toward the waypoint plus the scaled obstacle push.
                    rvoAgent.DesiredVelocity = TileBase.LocalToWorld(dir.normalized * speed) + staticForce * avoidanceForce;
                }

                // Replaces the waypoint result with the agent's interpolated position.
                newPos = TileBase.WorldToLocal(rvoAgent.InterpolatedPosition);

                // Starts a timer when RVO moves less than the planned step and slower than
                // disableLocalAvoidanceAtVelocity. Once started, the timer runs out after
                // disableLocalAvoidanceAtVelocityTime and triggers the avoidance timeout, whatever
                // the speed by then.
                if (localAvoidanceAtVelocityDisableStartTime == 0)
                {
                    float rvoMoveDist = Vector2.Distance(newPos, prevPos);
                    float norm_dist = dir.magnitude / deltaTime;
                    if ((rvoMoveDist < norm_dist) && (rvoMoveDist / deltaTime < Singleton<NTDSettings>.Instance.seekerSettings.disableLocalAvoidanceAtVelocity))
                    {
                        localAvoidanceAtVelocityDisableStartTime = ShmTime.time;
                    }
                }
                else if (ShmTime.time > (localAvoidanceAtVelocityDisableStartTime + Singleton<NTDSettings>.Instance.seekerSettings.disableLocalAvoidanceAtVelocityTime))
                {
                    localAvoidanceAtVelocityDisableStartTime = 0;
                    StartAvoidanceTimeout();
                }

                // An RVO position that fails any walkability check switches avoidance off for
                // avoidanceTimeout, though this tick's position is still applied below.
                if (!NTDSettings.IsPointWalkable(newPos, pathFindingRadius, true) ||
                    !NTDSettings.IsHeightDiffWalkable(TileBase.WorldToLocal(cachedTransform.position), newPos, false, false) ||
                    !NTDSettings.IsTileGraphWalkable(newPos))
                {
                    StartAvoidanceTimeout();
                }
            }
            else
            {
                rvoAgent.Position = TileBase.LocalToWorld(newPos);
            }
        }

        cachedTransform.position = TileBase.LocalToWorld(newPos);
    }

    /// <summary>
    /// Switches local avoidance off for avoidanceTimeout seconds, during which Move keeps the agent
    /// at the unit's position.
    /// </summary>
    public void StartAvoidanceTimeout()
    {
        avoidanceTimeoutStart = ShmTime.time;
    }

    /// <summary>
    /// Runs only on the enabled-to-disabled transition; it returns the path to the pool and locks
    /// the agent so it holds its place.
    /// </summary>
    public void DisablePathFinding(bool resetRotation = false)
    {
        if (pathFindingEnabled)
        {
            ShmCollectionPool<ZalvovexList<Vector2>, Vector2>.Put(path);
            path = null;
            pathFindingEnabled = false;
            target = null;
            if (localAvoidance && rvoAgent != null)
            {
                rvoAgent.Locked = true;
            }
            if (resetRotation && objectToRotate)
            {
                objectToRotate.localRotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Forces a new destination query on the next tick (in Normal mode) and unlocks the agent.
    /// </summary>
    public void EnablePathFinding()
    {
        if (!pathFindingEnabled)
        {
            pathFindingEnabled = true;
            lastTarget = Vector2.one*float.NegativeInfinity;
            UpdateDestinationImmediately();
            if (localAvoidance && rvoAgent != null)
            {
                rvoAgent.Locked = false;
            }
        }
    }
    
    /// <summary>
    /// Accepts only a non-null result with canFire set; otherwise it returns false and the current
    /// target stays.
    /// </summary>
    bool UpdateDestination()
    {
        var tgInfo = Targeter.GetBestTargetPosition(this.gameObject, speed);
        if ((tgInfo != null) && tgInfo.canFire)
        {
            Targeter.TargetInfo.Put(target);
            target = tgInfo;
            lastTarget = tgInfo.position;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Acts once per arrival. It forces a new query unless FindPath deferred lastUpdate into the
    /// future, then resets every Targeter, stops the agent's desired velocity and locks it when
    /// avoidanceLock is set.
    /// </summary>
    void OnTargetReached()
    {
        if (!onTarget)
        {
            if (lastUpdate <= ShmTime.time)
            {
                UpdateDestinationImmediately();
            }
            lastTarget = Vector2.one * float.NegativeInfinity;
            Targeter.ResetTargeters(this.gameObject);
            onTarget = true;
            if (localAvoidance)
            {
                rvoAgent.DesiredVelocity = Vector3.zero;
                if (avoidanceLock)
                {
                    rvoAgent.Locked = true;
                }
            }
        }
    }

    /// <summary>
    /// Drops the current path and re-enables at once; the re-query is immediate only in Normal
    /// mode.
    /// </summary>
    public void StopMomentarily()
    {
        if (pathFindingEnabled)
        {
            DisablePathFinding();
            EnablePathFinding();
        }
    }

    /// <summary>
    /// Draws a line to the target, the path in green and a line to the current waypoint in blue.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (target != null)
        {
            Gizmos.DrawLine(cachedTransform.position, TileBase.LocalToWorld(target.position));

            if (path != null)
            {
                for (int i = 1; i < path.Count; i++)
                {
                    Debug.DrawLine(TileBase.LocalToWorld(path[i - 1]), TileBase.LocalToWorld(path[i]), Color.green);
                }

                if ((currentWaypointIndex >= 0) && (currentWaypointIndex < path.Count))
                {
                    Debug.DrawLine(this.transform.position, TileBase.LocalToWorld(path[currentWaypointIndex]), Color.blue);
                }
            }
        }
    }

    /// <summary>
    /// After disabling, the agent is removed from the simulator and cleared, so a later Start would
    /// create a new one.
    /// </summary>
    void OnDeath()
    {
        DisablePathFinding();

        if (localAvoidance && rvoAgent != null)
        {
            simulator.RemoveAgent(rvoAgent);
            rvoAgent = null;
        }
    }
}
