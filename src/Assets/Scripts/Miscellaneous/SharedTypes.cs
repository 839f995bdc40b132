/*
 * Declares shared types with no executable logic: enums, callback delegate signatures, interfaces
 * and small data structs, spread over the global namespace and the AnimationOrTween, Pathfinding,
 * Pathfinding.RVO, Pathfinding.Util, Pathfinding.Voxels and Wintellect.PowerCollections
 * namespaces. The only link between them is IUpdatableGraph.CanUpdateAsync, which returns a
 * GraphUpdateThreading value.
 */
using UnityEngine;
using System.Collections.Generic;

internal struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}

public enum ConnectionType
{
    Connection,
    ModifyNode
}

/// <summary>
/// Receives the path being followed and the current position, and returns an array of positions
/// instead of a single target.
/// </summary>
public delegate Vector3[] GetNextTargetDelegate(Pathfinding.Path p, Vector3 currentPosition);

public interface GlobalInterstitialInterface
{
    void Start();
    void Stop();
    void Cache(string name);
    void Display(string name);
}

public enum GraphDebugMode
{
    Areas,
    G,
    H,
    F,
    Penalty,
    Connections,
    Tags
}

public enum GraphUpdateThreading
{
    UnityThread,
    SeparateThread,
    SeparateAndUnityInit
}

public enum Heuristic
{
    Manhattan,
    DiagonalManhattan,
    Euclidean,
    None
}

public delegate void NodeDelegate(Pathfinding.GraphNode node);
public delegate void OnGraphDelegate(Pathfinding.NavGraph graph);
public delegate void OnPathDelegate(Pathfinding.Path p);
public delegate void OnScanDelegate(AstarPath script);
public delegate void OnScanStatus(Pathfinding.Progress progress);
public delegate void OnVoidDelegate();

/// <summary>
/// Values are numbered from 0 in declaration order, so inserting or reordering members changes the
/// integer held by any stored or compared value.
/// </summary>
public enum PathCompleteState
{
    NotCalculated,
    Error,
    Complete,
    Partial
}

public enum PathLog
{
    None,
    Normal,
    Heavy,
    InGame,
    OnlyErrors
}

public enum PathState
{
    Created,
    PathQueue,
    Processing,
    ReturnQueue,
    Returned
}

public interface Resetable
{
    void Reset();
}

namespace AnimationOrTween
{
    public enum Direction
    {
        /// <summary>
        /// Explicit values give Reverse and Forward opposite signs with Toggle at zero, so
        /// default(Direction) is Toggle.
        /// </summary>
        Reverse = -1,
        Toggle = 0,
        Forward = 1
    }

    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        /// <summary>
        /// DoNotDisable sits at zero, so it is the default value of this enum.
        /// </summary>
        DoNotDisable = 0,
        DisableAfterForward = 1
    }

    public enum EnableCondition
    {
        DoNothing,
        EnableThenPlay
    }
}

namespace Pathfinding
{
    public enum ColliderType
    {
        Sphere,
        Capsule,
        Ray
    }

    public delegate void GraphNodeDelegate(GraphNode node);
    /// <summary>
    /// Unlike GraphNodeDelegate, this variant returns a bool. It is the callback type that
    /// INavmesh.GetNodes takes.
    /// </summary>
    public delegate bool GraphNodeDelegateCancelable(GraphNode node);

    public interface IFunnelGraph
    {
        void BuildFunnelCorridor(List<GraphNode> path, int sIndex, int eIndex, List<Vector3> left, List<Vector3> right);
        void AddPortal(GraphNode n1, GraphNode n2, List<Vector3> left, List<Vector3> right);
    }

    public interface INavmesh
    {
        void GetNodes(GraphNodeDelegateCancelable del);
    }

    public interface IRaycastableGraph
    {
        bool Linecast(Vector3 start, Vector3 end);
        bool Linecast(Vector3 start, Vector3 end, GraphNode hint);
        /// <summary>
        /// The overloads add, in turn, a starting node hint, an out hit result and a list that
        /// receives the nodes traced along the line.
        /// </summary>
        bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
        bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace);
    }

    public interface IUpdatableGraph
    {
        void UpdateArea(GraphUpdateObject o);
        void UpdateAreaInit(GraphUpdateObject o);
        GraphUpdateThreading CanUpdateAsync(GraphUpdateObject o);
    }

    public enum NumNeighbours
    {
        Four,
        Eight
    }

    public enum RayDirection
    {
        Up,
        Down,
        Both
    }
}

namespace Pathfinding.RVO
{
    public struct Line
    {
        public Vector2 point;
        public Vector2 dir;
    }
}

namespace Pathfinding.Util
{
    public interface IAstarPooledObject
    {
        void OnEnterPool();
    }
}

namespace Pathfinding.Voxels
{
    public struct VoxelContour
    {
        /// <summary>
        /// The vertex count is stored apart from the arrays, so it need not match verts.Length.
        /// </summary>
        public int nverts;
        public int[] verts;
        public int[] rverts;
        public int reg;
        public int area;
    }

    public struct VoxelMesh
    {
        public Int3[] verts;
        public int[] tris;
    }
}

namespace Wintellect.PowerCollections
{
    public delegate bool BinaryPredicate<T>(T item1, T item2);

    /// <summary>
    /// These five policies are an enum with implicit values 0 to 4.
    /// </summary>
    internal enum DuplicatePolicy
    {
        InsertFirst,
        InsertLast,
        ReplaceFirst,
        ReplaceLast,
        DoNothing
    }
}
