/*
 * A pickup that waits on the map until StartCollect is called, then homes in on the player on each
 * rare update and pays out once it is inside the collection radius. Start fixes the local position
 * and can scatter the item to a random walkable point. While the item is idle, RareTimedUpdate
 * keeps the LooterAura's spatial index in step with its movement. Collect rolls the amount, then
 * applies the gold multiplier, notifications, analytics, resource and reward updates and an
 * optional item grant; the object is then sent to the pool.
 */
using UnityEngine;

public class Collectable : RareUpdateable, QuadTree.QuadTreeElement {
    [ResourcePopup.PopUp]
    public string type;
    [GameVar(true, "Minimum h?ny egys?get adjon")]
    public float randomMin = 10;
    [GameVar(true, "Maximum h?ny egys?get adjon")]
    public float randomMax = 10;
    [GameVar(true, "Looter Aura hat az itemre?")]
    public bool useLooterAura = true;
    [GameVar(false, "")]
    public bool affectedByGoldMultiplier;
    [GameVar(false, "")]
    public bool notifyOnPickup = true;
    [GameVar(false, "")]
    public float notifySize = 1;
    Vector2 localPos;
    public NGUIInGameSprite notifySprite;
    [GameVar(false, "")]
    public float randomMoveRadius;
    int goldMultCode, resCode;
    bool isCollecting;

    [GameVar(false, "")]
    public float playerReward;
    public string addItem;
    /// <summary>
    /// Uses the item name when addItem is set and the resource type otherwise; analytics use it,
    /// and CollectableReplace uses it as the key for its statistics.
    /// </summary>
    public string reportedType { get { return !string.IsNullOrEmpty(addItem) ? addItem : type; } }

    public Vector2 GetPosition() {
        return localPos;
    }

    /// <summary>
    /// The height-mapped transform and the cached localPos returned by GetPosition are updated
    /// together, so the quadtree and the visible object agree.
    /// </summary>
    public void SetPosition(Vector2 position) {
        cachedTransform.position = TileBase.LocalToWorldHeightMapped(position, 0, false);
        localPos = position;
    }

    void Start() {
        localPos = TileBase.WorldToLocal(transform.position);

        // The resource identifiers are looked up once here, so Collect can work with integer
        // codes.
        goldMultCode = ResourceManager.Instance.GetResourceType("GoldMultiplier").identifier;
        resCode = ResourceManager.Instance.GetResourceType(type).identifier;

        isCollecting = false;
        // Items launched on a OneTimeTrajectory skip the scatter, because that component drives
        // their movement.
        if (randomMoveRadius > 0 && !GetComponent<OneTimeTrajectory>()) {
            Vector2 target = NTDSettings.GetRandomWalkablePointInRadius(localPos, 0, randomMoveRadius);
            transform.position = TileBase.LocalToWorldHeightMapped(target, 0, false);
            localPos = target;
        }

        if (useLooterAura)
            LooterAura.Instance.Add(this);
    }


    protected override void RareTimedUpdate(float dt) {
        if (PlayerMover.GetPlayerHitable().IsDead() || ZalvovexTime.paused)
            return;

        // This local shadows the field; when the two differ the item has moved since it was last
        // indexed, and the new position goes to LooterAura.Move.
        Vector2 localPos = TileBase.WorldToLocal(cachedTransform.position);

        if (useLooterAura && !isCollecting) {
            if (localPos != this.localPos)
                LooterAura.Instance.Move(this, localPos);
        } else if (isCollecting) {
            // While a trajectory component is still attached, the item neither homes in nor gets
            // collected.
            if (GetComponent<OneTimeTrajectory>())
                return;
            Vector2 target = PlayerMover.cachedPlayerLastPos;
            float dist = Vector2.Distance(localPos, target);
            if (dist < NTDSettings.Instance.playerSettings.collectionRadius) {
                // Payout comes first, then the death broadcast, then the object returns to the
                // pool.
                this.Collect();
                BroadcastedFunctions.OnDeath(gameObject);
                ZalvovexPool.Despawn(gameObject);
            } else {
                // MoveTowards advances by at most dt * collectionSpeed without overshooting: with
                // a speed of 4 and dt of 0.1, the item moves 0.4 toward the player.
                Vector2 newPos = Vector2.MoveTowards(localPos, target, dt * LooterAura.Instance.collectionSpeed);
                this.SetPosition(newPos);
            }
        }
    }

    public void StartCollect() {
        this.isCollecting = true;
        // Leaving the aura's index stops the idle branch from re-indexing the item while it homes
        // in.
        LooterAura.Instance.Remove(this);
    }

    void Collect() {
        // Uniform in [randomMin, randomMax]: 10 and 20 with Random.value 0.25 give 12.5, and the
        // defaults of 10 and 10 always give 10.
        float amount = randomMin + (randomMax - randomMin) * Random.value;
        // The broadcast happens before the gold multiplier, so listeners such as
        // CollectableReplace receive the base amount.
        this.gameObject.BroadcastMessage("OnCollectablePickup", amount, SendMessageOptions.DontRequireReceiver);
        if (this.affectedByGoldMultiplier)
            amount += amount * ResourceManager.Instance.GetResource(goldMultCode);

        if (notifyOnPickup) {
            if (!string.IsNullOrEmpty(addItem))
                NGUIFloatingTextManager.Instance.CreateFloatingText("+" + amount + " " + addItem);
            if (notifySprite) {
                NGUIItemPickupDrawer.PickUpData data = NGUIItemPickupDrawer.PickUpData.Get();
                data.sprite = notifySprite.spriteName;
                data.amount = amount;
                data.sizeMultiplier = notifySize;
                NGUIItemPickupDrawer.Instance.OnItemPickup(data);
            }
        }

        // Gold pickups are left out of both analytics calls.
        if(type != "gold") {
            ZalvovexAnalytics.Instance.AddCollectablePickup(reportedType, amount);
            ZalvovexAnalytics.GAAction("collectablePickup:" + TileBase.Instance.saveName + ":" + reportedType, amount);
        }

        ResourceManager.Instance.OnPickUpCollectable(resCode, amount);
        RewardManager.Instance.AddReward(playerReward, RewardManager.ScoreType.pickupScore);

        // Grants exactly one unit of the named item whatever the amount; if no item has that name,
        // nothing is granted.
        if (!string.IsNullOrEmpty(addItem)) {
            Item item = Item.allItems.Find(delegate(Item o) { return o.itemName == addItem; });
            if(item != null) {
                item.Add(1);
                NGUIItemCaller.TryAssign(item);
            }
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, NTDSettings.Instance.playerSettings.collectionRadius);
    }
}
