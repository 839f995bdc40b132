/*
 * Indexes 2D points in a square quad tree so that queries by square, by circle or for the nearest
 * point can skip whole regions. Each Node keeps up to UnitsPerLeaf elements of its own and splits
 * into four equal quadrants once full. When an element lands outside the root, the root grows
 * outward by doubling, so the tree has no fixed bounds. Elements are located by their current
 * position, so Remove and TryMove must run before an element's stored position changes; Move keeps
 * that order itself. Nodes are recycled through a static pool shared by every tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///  Quad tree for optimising inentification of objects that are 
///  in or near a specified point, circle or square.
/// 
///  NOTE: When moving an object we should only move by a small
///  ammount per update. If we move objects too quickly the quad tree
///  will not be efficient.
/// 
///  http://en.wikipedia.org/wiki/Quadtree
///  </summary>
public class QuadTree
{
  /// <summary>
  /// The tree reads the position to place and find an element, and writes it only in Move.
  /// </summary>
  public interface QuadTreeElement{
    Vector2 GetPosition();
    void SetPosition(Vector2 position);
  };

  /// <summary>
  /// Number of elements a node holds before further inserts spill into its four children; also the
  /// initial capacity of each new node's element list.
  /// </summary>
  public const int UnitsPerLeaf = 4;

  /// <summary>
  /// Optional filter applied to each geometric match; the list-based query overloads pass null,
  /// which accepts every match.
  /// </summary>
  public interface Selector{
    bool Select(QuadTreeElement element);
  };

  public interface Collector{
    void Collect(QuadTreeElement element);
  }

  public class GenericQuadTreeElement : QuadTreeElement{
  
    public GenericQuadTreeElement(Vector2 pos){
      position = pos;
    }
  
    private Vector2 position;

    public Vector2 GetPosition(){
      return position;
    }

    public void SetPosition(Vector2 newPos){
      position = newPos;
    }
  }

  /// <summary>
  /// Appends each collected element to elems without clearing it first; Reset drops the list
  /// reference so a pooled collector does not keep hold of a caller's list.
  /// </summary>
  public class ElementCollector : Collector, Resetable{
    public ElementCollector(){}

    public ElementCollector(ZalvovexList<QuadTreeElement> elems){
      this.elems = elems;
    }

    public void Reset(){
      elems = null;
    }

    public void Collect(QuadTreeElement element){
      elems.Add(element);
    }

    public ZalvovexList<QuadTreeElement> elems;
  }

  /// <summary>
  /// A square cell whose own elements list holds up to UnitsPerLeaf entries even after it has
  /// children; children is either null or holds four nodes indexed 0 top-left, 1 top-right, 2
  /// bottom-left, 3 bottom-right.
  /// </summary>
  private class Node{
    // This is always square.
    public ZalvovexList<Node> children;
    public ZalvovexList<QuadTreeElement> elements;
    // Coordinates of the bottom left corner
    public Vector2 LL;
    public float size;

    public Node(Vector2 mLL, float mSize, int UnitsPerLeaf){
      LL = mLL;
      size = mSize;
      elements = ZalvovexObjectPool<ZalvovexList<QuadTreeElement>>.Get();
      elements.Capacity = UnitsPerLeaf;
    }

    public bool IsEmpty(){
      return elements.Count == 0;
    }

    /// <summary>
    /// Visits every node in the subtree without pruning by distance. It compares squared distances
    /// and keeps the first element found on ties, checking this node's own elements before children
    /// 0 to 3. Returns null when the subtree holds no elements.
    /// </summary>
    public QuadTreeElement FindNearest(Vector2 point){
      QuadTreeElement bestElement = null;
      float dist = float.PositiveInfinity;

      for(int i = 0; i < elements.Count; i++){
        QuadTreeElement e = elements[i];

        if((e.GetPosition() - point).sqrMagnitude < dist){
          dist = (e.GetPosition() - point).sqrMagnitude;
          bestElement = e;
        }
      }

      if(children != null){
        for(int i = 0; i < 4; i++){
          Node n = children[i];
          QuadTreeElement e = n.FindNearest(point);

          if(e != null){
            if((e.GetPosition() - point).sqrMagnitude < dist){
              dist = (e.GetPosition() - point).sqrMagnitude;
              bestElement = e;
            }
          }
        }
      }
      
      return bestElement;
    }

    // If the square overlaps with this node or a corner of this node is in the square
    public bool IntersectsOrInsideSquare(Vector2 squareLL, float squareSize){
      return ZalvovexMath.SquareContainsPoint(squareLL, squareSize, LL)
        || ZalvovexMath.SquareContainsPoint(squareLL, squareSize, LL + Vector2.right * size)
        || ZalvovexMath.SquareContainsPoint(squareLL, squareSize, LL + Vector2.up      * size)
        || ZalvovexMath.SquareContainsPoint(squareLL, squareSize, LL + Vector2.one     * size);
    }

    // If the square overlaps with this node or a corner of the square is in this node
    public bool IntersectsOrSquareInside(Vector2 squareLL, float squareSize){
      return ZalvovexMath.SquareContainsPoint(LL, size, squareLL)
        || ZalvovexMath.SquareContainsPoint(LL, size, squareLL + Vector2.right * squareSize)
        || ZalvovexMath.SquareContainsPoint(LL, size, squareLL + Vector2.up * squareSize)
        || ZalvovexMath.SquareContainsPoint(LL, size, squareLL + Vector2.one * squareSize);
    }

    public void CollectIntersectors(Vector2 squareLL, float squareSize, Selector selector, Collector collector){
      // A subtree is skipped unless a corner of the node lies in the query square or a corner of
      // the square lies in the node. Every element in a visited node is still tested on its own
      // position, so these corner tests only decide pruning.
      bool touch = IntersectsOrSquareInside(squareLL, squareSize);

      // "touch" is just an optimisation
      bool intersect = IntersectsOrInsideSquare(squareLL, squareSize);

      if(!intersect && !touch){
        return;
      }

      for(int i = 0; i < elements.Count; i++){
        QuadTreeElement e = elements[i];

        if(ZalvovexMath.SquareContainsPoint(squareLL, squareSize, e.GetPosition())){
          // A null selector accepts every element inside the square.
          if(selector == null || selector.Select(e)){
            collector.Collect(e);
          }
        }
      }

      if(children != null){
        for(int i = 0; i < 4; i++){
          Node n = children[i];
          n.CollectIntersectors(squareLL, squareSize, selector, collector);
        }
      }
    }

    /// <summary>
    /// Same traversal as CollectIntersectors, but it stops at the first selected element, so it
    /// only answers whether any match exists.
    /// </summary>
    public bool CheckIntersectors(Vector2 squareLL, float squareSize, Selector selector){
      bool touch = IntersectsOrSquareInside(squareLL, squareSize);

      // "touch" is just an optimisation
      bool intersect = IntersectsOrInsideSquare(squareLL, squareSize);

      if(!intersect && !touch){
        return false;
      }

      for(int i = 0; i < elements.Count; i++){
        QuadTreeElement e = elements[i];

        if(ZalvovexMath.SquareContainsPoint(squareLL, squareSize, e.GetPosition())){
          if(selector == null || selector.Select(e)){
            return true;
          }
        }
      }

      if(children != null){
        for(int i = 0; i < 4; i++){
          Node n = children[i];
          if(n.CheckIntersectors(squareLL, squareSize, selector)){
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// The subtree is skipped unless the circle's center lies in this node or the circle meets the
    /// node's square; each element is then tested against the circle itself.
    /// </summary>
    public void CollectInRadius(Vector2 center, float radius, Selector selector, Collector collector){
      bool inside = Contains(center);
      bool someInside = ZalvovexMath.CircleIntersectsWithSquare(center, radius, LL, size);

      if(!inside && !someInside){
        return;
      }

      for(int i = 0; i < elements.Count; i++){
        QuadTreeElement e = elements[i];

        if(ZalvovexMath.CircleContainsPoint(center, radius, e.GetPosition())){
          if(selector == null || selector.Select(e)){
            collector.Collect(e);
          }
        }
      }

      if(children != null){
        for(int i = 0; i < 4; i++){
          Node n = children[i];
          n.CollectInRadius(center, radius, selector, collector);
        }
      }
    }

    public bool CheckInRadius(Vector2 center, float radius, Selector selector){
      bool inside = Contains(center);
      bool someInside = ZalvovexMath.CircleIntersectsWithSquare(center, radius, LL, size);

      if(!inside && !someInside){
        return false;
      }

      for(int i = 0; i < elements.Count; i++){
        QuadTreeElement e = elements[i];

        if(ZalvovexMath.CircleContainsPoint(center, radius, e.GetPosition())){
          if(selector == null || selector.Select(e)){
            return true;
          }
        }
      }

      if(children != null){
        for(int i = 0; i < 4; i++){
          Node n = children[i];
          if(n.CheckInRadius(center, radius, selector)){
            return true;
          }
        }
      }

      return false;
    }

    public bool Remove(QuadTreeElement element){

      // The element is found by its current position, so that position must be the one it had when
      // added.
      if(!Contains(element.GetPosition())){
        return false;
      }
      
      // A hit in this node's own list returns at once without restructuring; elements below are
      // not pulled up to refill the list.
      if(elements.Remove(element)){
        return true;
      }
      else if(children != null){
        bool result = false;
        // All four children are searched even after a hit, because the collapse check below needs
        // every child's state after removal.
        bool removeChildren = true;
        for(int i = 0; i < 4; i++){
          if(children[i].Remove(element)){
            result = true;
          }

          removeChildren = removeChildren
              && children[i].children == null
              && children[i].elements.Count == 0;
        }

        // When every child is a childless empty node, the whole quadrant set goes back to the
        // pools and this node becomes a leaf again, whether or not the element was found here.
        if(removeChildren){
          for(int i = 0; i < 4; i++){
            Node n = children[i];
            NodePool.Put(n);
          }
          ZalvovexCollectionPool<ZalvovexList<Node>, Node>.Put(children);
          children = null;
        }

        return result;
      }

      return false;
    }

    // Returns the new parent
    public Node GrowOutside(int side){
      // side is a GetCoord corner. The parent is twice as large and extends this node toward that
      // corner, with this node in the opposite quadrant 3 - side. Example: LL (0,0), size 10, side
      // 2 gives a parent at (-10,-10) of size 20, whose quadrant 1 starts at (0,0).
      Node result = NodePool.Get(GetCoord(side) - new Vector2(size, size), size * 2f, UnitsPerLeaf);
      // Creates the other three quadrants as empty nodes and leaves slot 3 - side null until the
      // next line puts this node there.
      result.SubDivide(3 - side);
      result.children[3 - side] = this; 
      return result;
    }

    /// <summary>
    /// Lower-left corner of quadrant c, in the same 0 to 3 order as children; any other c gives the
    /// origin.
    /// </summary>
    public Vector2 GetSubCoord(int c){
      switch(c){
        case 0: return new Vector2(LL.x,            LL.y + size / 2f);
        case 1: return new Vector2(LL.x + size / 2f, LL.y + size / 2f);
        case 2: return new Vector2(LL.x,            LL.y);
        case 3: return new Vector2(LL.x + size / 2f, LL.y);
      }
      return Vector2.zero;
    }

    /// <summary>
    /// Corner c of this node itself, numbered like GetSubCoord; Add chooses a growth side from
    /// these and GrowOutside depends on the numbering.
    /// </summary>
    public Vector2 GetCoord(int c){
      switch(c){
        case 0: return new Vector2(LL.x,        LL.y + size);
        case 1: return new Vector2(LL.x + size, LL.y + size);
        case 2: return LL;
        case 3: return new Vector2(LL.x + size, LL.y);
      }
      return Vector2.zero;
    }

    // Dividing must produce 4 children and
    // these children's children, if any, must be empty (null, actually).
    // Dividing is forced to all children of a node, because otherwise
    // the nodes of different depths will intersect and elements
    // will not receive their true coords in neighbour nodes
    private void SubDivide(int dontUseSide = -1){
      // When dontUseSide is 0 to 3, that slot stays null for GrowOutside to fill; the default -1
      // creates all four quadrants, each half this node's size.
      children = ZalvovexObjectPool<ZalvovexList<Node>>.Get();

      for(int i = 0; i < 4; i++){
        if(i != dontUseSide){
          children.Add(NodePool.Get(GetSubCoord(i), size / 2f, UnitsPerLeaf));
        }
        else{
          children.Add(null);
        }
      }
    }

    public bool Contains(Vector2 point){
      return IsInSquare(LL, size, point);
    }
      
    /// <summary>
    /// Static, so pooled nodes are shared by every QuadTree. Put returns a whole subtree
    /// recursively, clearing each element list and nulling children, so Get only has to reset LL
    /// and size on a reused node.
    /// </summary>
    public static class NodePool{
      private static Stack<Node> nodes = new Stack<Node>();

      public static Node Get(Vector2 mLL, float mSize, int UnitsPerLeaf){
        if(nodes.Count == 0){
          return new Node(mLL, mSize, UnitsPerLeaf);
        }
        else{
          Node result = nodes.Pop();
          result.LL = mLL;
          result.size = mSize;
          return result;
        }
      }

      public static void Put(Node n){
        if(n.children != null){

          for(int i = 0; i < 4; i++){
            Node j = n.children[i];
            Put(j);
          }

          ZalvovexCollectionPool<ZalvovexList<Node>, Node>.Put(n.children);
          n.children = null;
        }

        n.elements.Clear();
        nodes.Push(n);
      }
    }

    public bool AddElement(QuadTreeElement element)
    {
      // Returns false when no node in this subtree takes the position, which tells QuadTree.Add to
      // grow the root. A full node keeps its own elements and offers the new one to children 0 to
      // 3 in order, recursing further when a child is also full.
      if(Contains(element.GetPosition()))
      {
        if(elements.Count < UnitsPerLeaf)
        {
          elements.Add(element);
          return true;
        }
        else
        {
          // The order is important!
          if(children == null)
          {
            SubDivide();
          }

          for(int i = 0; i < 4; i++)
          {
            Node n = children[i];
            if(n.AddElement(element))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    // Tries to move element, and removes it if failed
    public bool TryMove(QuadTreeElement element, Vector2 newPosition){
      // Returns true when the node holding the element also contains newPosition; the element
      // stays put and the caller updates its position. Otherwise the element is removed and false
      // returned, so QuadTree.Move reinserts it from the root. False also comes back when the
      // element is not found.
      if(Contains(element.GetPosition())){
        if(elements.Contains(element)){
          if(Contains(newPosition)){
            return true;
          }
          Remove(element);
          return false;
        }
        else{
          if(children != null){
            for(int i = 0; i < 4; i++){
              Node n = children[i];
              if(n.TryMove(element, newPosition)){
                return true;
              }
            }

            // After no child could keep the element, childless empty children are pooled again, as
            // in Remove.
            bool removeChildren = true;
            for(int i = 0; i < 4; i++){
              removeChildren = removeChildren && children[i].children == null && children[i].elements.Count == 0;
            }

            if(removeChildren){
              for(int i = 0; i < 4; i++){
                Node n = children[i];
                NodePool.Put(n);
              }
              ZalvovexCollectionPool<ZalvovexList<Node>, Node>.Put(children);
              children = null;
            }
          }
        }
      }

      return false;
    }

    public void Visualize(){
    }
  };

  /// <summary>
  /// Works on a snapshot: Reset walks the tree depth-first and copies every element into a new
  /// list, so tree changes made after construction or Reset are not seen. Current is valid only
  /// after MoveNext returns true; before that the index is -1 and reading it throws.
  /// </summary>
  public class QuadTreeEnumerator : IEnumerator{
    private QuadTree tree;

    private List<QuadTreeElement> elements;

    private int current;

    public QuadTreeEnumerator(QuadTree tr){
      tree = tr;
      Reset();
    }

    public bool MoveNext (){
      current++;

      if(current >= elements.Count){
        return false;
      }

      return true;
    }

    public void Reset (){
      current = -1;

      elements = new List<QuadTreeElement>();
      Stack<Node> stack = new Stack<Node>();

      // An empty tree yields an empty list.
      if(tree.root != null){
        stack.Push(tree.root);
      }

      while(stack.Count > 0){
        Node n = stack.Pop();

        if(n.elements != null){
          elements.InsertRange(elements.Count, n.elements);
        }
        if(n.children != null){
          foreach(Node child in n.children){
            stack.Push(child);
          }
        }
      }
    }

    public object Current {
      get {
        return elements[current];
      }
    }
  }

  private float startSize;
  private Node root;

  /// <summary>
  /// The root is created lazily on the first Add, with its lower-left corner at that element's
  /// position and this size.
  /// </summary>
  public QuadTree(float size = 10f){
    startSize = size;
  }

  /// <summary>
  /// startPos becomes the root's lower-left corner.
  /// </summary>
  public QuadTree(Vector2 startPos, float size){
    startSize = size;
    root = Node.NodePool.Get(startPos, size, UnitsPerLeaf);
  }

  private static bool IsInSquare(Vector2 squareLL, float squareSize, Vector2 position){
    return ZalvovexMath.SquareContainsPoint(squareLL, squareSize, position);
  }

  public void Visualize(){
    if(root != null){
      root.Visualize();
    }
  }

  public void Add(QuadTreeElement element){
    if(element == null){
      return;
    }
    // No amount of growth can contain an infinite or NaN position, so the growth loop below would
    // never end for one.
    float magnitude = element.GetPosition().magnitude;
    if(float.IsInfinity(magnitude) || float.IsNaN(magnitude)){
      throw new System.Exception("Invalid element position!");
    }

    if(root == null){
      root = Node.NodePool.Get(element.GetPosition(), startSize, UnitsPerLeaf);
    }

    // Example: root LL (0,0) size 10, element (25,5). Corner distances favour 1 and 3 at 250;
    // strict less-than picks 1, giving root (0,0) size 20. The nearest corner is now 3, (20,0) at
    // 50, giving root (0,-20) size 40 with the old root as child 0. This root contains (25,5) and
    // stores it.
    while(!root.AddElement(element)){
      int side = -1;
      // Find the nearest side and grow outside that side.
      // Do this multiple times if necessary.
      float dist = float.PositiveInfinity;
      for(int i = 0; i < 4; i++){
        float d = (root.GetCoord(i) - element.GetPosition()).sqrMagnitude;
        if(d < dist){
          dist = d;
          side = i;
        }
      }

      if(side == -1){
        // side stays -1 only when no corner distance is below infinity; the root's state is logged
        // to show why.
        Debug.LogError("dst: " + dist + ", elem pos: " + element.GetPosition() + ", LL: " + root.LL + ", size: " + root.size);
      }
      root = root.GrowOutside(side);
    }
  }

  // We could ignore this function if we are never moving elements to an empty cell
  // But instead of ignoring new elements outside quad, it'll move them into
  // the first near leaf, could be a problem if the new element is in infinity
  public void Move(QuadTreeElement element, Vector2 newPosition){

    // Remove and TryMove locate the element by its old position, so each path below calls them
    // before SetPosition.
    if(root == null){
      element.SetPosition(newPosition);
      Add(element);
      return;
    }

    // A target outside the root goes through Add so that the root can grow to reach it.
    if(!root.Contains(newPosition)){
      Remove(element);
      element.SetPosition(newPosition);
      Add(element);
      return;
    }

    if(element.GetPosition() == newPosition){
      return;
    }


    // False means the element was removed from its node or was not found, so it is reinserted from
    // the root at its new position.
    if(!root.TryMove(element, newPosition)){
      element.SetPosition(newPosition);
      Add(element);
    }
    else{
      element.SetPosition(newPosition);
    }
  }

  public bool Remove(QuadTreeElement element){
    if(element == null){
      // A null element or an empty tree counts as removed; otherwise the result is whether the
      // element was found at its current position.
      return true;
    }
    if(root == null){
      return true;
    }
    return root.Remove(element);
  }

  public void CollectIntersectors(Vector2 squareLL, float squareSize, Selector selector, Collector collector){
    if(root != null){
      root.CollectIntersectors(squareLL, squareSize, selector, collector);
    }
  }

  public void CollectIntersectors(Vector2 squareLL, float squareSize, ZalvovexList<QuadTreeElement> elems){
    if(root != null){
      // Matches are appended to elems without clearing it, through a pooled ElementCollector with
      // no selector.
      var collector = ZalvovexObjectPool<ElementCollector>.Get();
      collector.elems = elems;
      root.CollectIntersectors(squareLL, squareSize, null, collector);
      ZalvovexResetablePool<ElementCollector>.Put(collector);
    }
  }

  public bool CheckIntersectors(Vector2 squareLL, float squareSize, Selector selector){
    if(root != null){
      return root.CheckIntersectors(squareLL, squareSize, selector);
    }
    else{
      return false;
    }
  }

  public void CollectInRadius(Vector2 center, float radius, Selector selector, Collector collector){
    if(root != null){
      root.CollectInRadius(center, radius, selector, collector);
    }
  }

  public void CollectInRadius(Vector2 center, float radius, ZalvovexList<QuadTreeElement> elems){
    if(root != null){
      // Same pooled-collector pattern as the square overload: circle matches are appended to
      // elems.
      var collector = ZalvovexObjectPool<ElementCollector>.Get();
      collector.elems = elems;
      root.CollectInRadius(center, radius, null, collector);
      ZalvovexResetablePool<ElementCollector>.Put(collector);
    }
  }

  public bool CheckInRadius(Vector2 center, float radius, Selector selector){
    if(root != null){
      return root.CheckInRadius(center, radius, selector);
    }
    else{
      return false;
    }
  }

  public QuadTreeElement FindNearest(Vector2 point){
    if(root != null){
      return root.FindNearest(point);
    }

    return null;
  }

  /// <summary>
  /// Elements queued by AddDelayedRemove and removed together by HandleDelayedRemoves, which then
  /// clears the list; a repeated entry only makes its second Remove return false.
  /// </summary>
  private ZalvovexList<QuadTreeElement> delayedRemoves = new ZalvovexList<QuadTreeElement>();

  public void AddDelayedRemove(QuadTreeElement element)
  {
    delayedRemoves.Add(element);
  }

  public void HandleDelayedRemoves()
  {
    for(int i = 0; i < delayedRemoves.Count; i++)
    {
      QuadTreeElement e = delayedRemoves[i];
      Remove(e);
    }

    delayedRemoves.Clear();
  }

  /// <summary>
  /// Each call builds a fresh snapshot enumerator.
  /// </summary>
  public IEnumerator GetEnumerator(){
    return new QuadTreeEnumerator(this);
  }
}
