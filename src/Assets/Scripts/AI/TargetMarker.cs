/*
 * Holds target points for a unit in local 2D coordinates. The serialized list holds offsets from
 * the marker's position, which Start turns into absolute positions after optionally prepending the
 * marker's own spot and shuffling.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Wintellect.PowerCollections;
using static DetatchedSerialization;

public class TargetMarker : MonoBehaviour
{ 
    [Serialized]
    [NonSerialized]
    public List<Vector2> targets = new List<Vector2>();

    [GameVar(true, "Megadott célnél sugár (változó felhasználás) (m)")]
    public DetachableFloat targetRadius = 0.3f;

    public bool displayChained = false;

    public bool addStartPosition = false;
    public bool shuffleOnStart = false;

    void Start()
    {
        if (addStartPosition)
        {
            // A zero offset becomes the marker's own position after the conversion below.
            targets.Insert(0, Vector2.zero);
        }

        if (shuffleOnStart)
        {
            Algorithms.RandomShuffleInPlace(targets);
        }

        ChangeAllRelativeToAbsolute();
    }

    void OnDisable()
    {
        // The list is emptied on disable, and Start does not run again when the component is
        // re-enabled.
        targets.Clear();
    }
    
    public void AddTarget(Vector2 position)
    {
        targets.Add(AbsoluteToRelativePos(position));
    }

    public void RemoveTarget(Vector2 position)
    {
        targets.Remove(AbsoluteToRelativePos(position));
    }

    public Vector2 GetRandomTarget()
    {
        // Random.Range with ints excludes the upper bound; on an empty list, the indexer throws.
        return targets[UnityEngine.Random.Range(0, targets.Count)];
    }

    public Vector2 GetRandomTargetInRadius()
    {
        // Adds a random offset inside a circle of radius targetRadius around the picked point.
        return targets[UnityEngine.Random.Range(0, targets.Count)] + UnityEngine.Random.insideUnitCircle * targetRadius;
    }

    public Vector2 AbsoluteToRelativePos(Vector2 abs)
    {
        return abs - TileBase.WorldToLocal(transform.position);
    }

    public Vector2 RelativeToAbsolutePos(Vector2 rel)
    {
        return TileBase.WorldToLocal(transform.position) + rel;
    }

    /// <summary>
    /// Outside play mode the points are still offsets and get converted; during play they were
    /// already made absolute in Start.
    /// </summary>
    public Vector2 RelativeToAbsolutePosIfNecessary(Vector2 rel)
    {
        if (!Application.isPlaying)
        {
            return RelativeToAbsolutePos(rel);
        }
        else
        {
            return rel;
        }
    }

    public void ChangeAllAbsoluteToRelative()
    {
        for (int i = 0; i < targets.Count; i++)
        {
            targets[i] = AbsoluteToRelativePos(targets[i]);
        }
    }

    public void ChangeAllRelativeToAbsolute()
    {
        for (int i = 0; i < targets.Count; i++)
        {
            targets[i] = RelativeToAbsolutePos(targets[i]);
        }
    }

    void OnDrawGizmosSelected()
    {
    }
}
