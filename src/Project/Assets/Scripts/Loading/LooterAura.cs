/*
 * Pulls nearby loot toward the player. Collectables register with a quad tree through Add, Move
 * and Remove. Each Update recomputes the aura's position and radius, and while the player is alive
 * it calls StartCollect on every collectable within range that is in line of sight. Removals are
 * queued and applied only after the collection pass.
 */
using UnityEngine;

public class LooterAura : ZalvovexUtils.Singleton<LooterAura>, QuadTree.Selector, QuadTree.Collector
{
    [GameVar(true, "K�zeled� loot sebess�ge (m/s)")]
    public float collectionSpeed = 0.5f;
    [GameVar(true, "Alap sugura a looter aur�nak (m)")]
    public float startRadius = 1.0f;

    QuadTree collectables;

    Vector3 position;
    Vector2 pos2;

    [ResourcePopup.PopUp]
    public string radiusResource;
    /// <summary>
    /// Resource identifier resolved once in Start from radiusResource.
    /// </summary>
    int radiusCode;
    float radius;

    void Awake()
    {
        collectables = new QuadTree(10);
    }

    void Start()
    {
        position = transform.position;
        pos2 = TileBase.WorldToLocal(position);
        radiusCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(radiusResource).identifier;
    }

    void Update()
    {
        position = transform.position;
        pos2 = TileBase.WorldToLocal(position);

        // Example: a resource value of 2 with startRadius 1 gives radius 3. If collectionRadius is
        // 4, the larger value, 4, is used below.
        radius = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(radiusCode) + startRadius;

        if (!PlayerMover.GetPlayerHitable().IsDead())
        {
            collectables.CollectInRadius(pos2, Mathf.Max(radius, ZalvovexUtils.Singleton<NTDSettings>.Instance.playerSettings.collectionRadius), this, this);
        }

        // Removals queued during collection are applied only after the tree walk has finished.
        collectables.HandleDelayedRemoves();
    }

    public void Collect(QuadTree.QuadTreeElement elem)
    {
        Collectable ce = elem as Collectable;
        if (ce)
        {
            ce.StartCollect();
        }
    }

    public bool Select(QuadTree.QuadTreeElement element)
    {
        Collectable ce = element as Collectable;
        // Only collectables with a clear straight line from the aura are collected.
        if (ce && NTDSettings.IsInLineOfSightNoCollider(pos2, ce.GetPosition()))
        {
            return true;
        }
        return false;
    }

    public void Add(Collectable ce)
    {
        collectables.Add(ce);
    }
    public void Move(Collectable ce, Vector2 pos)
    {
        collectables.Move(ce, pos);
    }
    public void Remove(Collectable ce)
    {
        // Deferred so that removals requested during CollectInRadius don't change the tree
        // mid-walk.
        collectables.AddDelayedRemove(ce);
    }

    void OnDrawGizmosSelected()
    {
        if (collectables != null)
        {
            collectables.Visualize();
        }
    }
}
