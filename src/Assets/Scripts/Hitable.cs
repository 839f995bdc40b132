/*
 * Each enabled Hitable inserts itself into one static quadtree keyed by its tile-space position,
 * and the static methods run radius queries over that tree for targeting, area effects and damage.
 * Teams are bits in an int mask: a query passes flags and DoesFlagMatch decides per object from
 * its targetable and AOE settings. Queries borrow a pooled selector that filters elements and
 * often also collects them, then return it to its pool. OnDisable removes the object,
 * RareFixedUpdate moves it while tracking velocity, and the tree is recreated lazily after each
 * level load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Its values are the same bits as the constants below, so it can be used where an int flag is
/// expected.
/// </summary>
public enum HitableTeam { Orc = Hitable.PlayerTeam, All = Hitable.AllTeams }

public class Hitable: RareUpdateable, QuadTree.QuadTreeElement {
	/// <summary>
	/// Single bits so several teams combine in one int; AllTeams leaves out MineGoldableTeam, so
	/// the mine-goldable shortcut in DoesFlagMatch applies only when that bit is asked for
	/// explicitly.
	/// </summary>
	public const int NoTeam = 1;
	public const int PlayerTeam = 1 << 1;
	public const int TowerTeam = 1 << 2;
	public const int AOETeam = 1 << 3;
	public const int MineGoldableTeam = 1 << 4;
	public const int AllTeams = NoTeam | PlayerTeam | TowerTeam | AOETeam;
	public static class Team { public const int Player = PlayerTeam; public const int Enemy = TowerTeam; }

	[GameVar(false)]
	public bool targetableByPlayerTeam;
	[GameVar(false)]
	public bool targetableByTowerTeam = true;
	[GameVar(true, "Területi debuffok hatnak rá?")]
	public bool affectedByAOE = true;
	[GameVar(true, "Minegolder fel tudja robbantani?")]
	public bool mineGoldable;
	[GameVar(true, "Tűz sebzés leszedi a jég effekteket?")]
	public bool fireBreaksIce = true;
	[GameVar(true, "Jég sebzés eloltja a tüzet?")]
	public bool iceBreaksFire = true;
	[GameVar(false)]
	public bool blinkOnHit = true;
	[GameVar(false)]
	public float blinkOnHitTime = 0.5f;

	public Transform fireTarget;
	/// <summary>
	/// Game time until which hits apply no effect; Enable resets it to negative infinity.
	/// </summary>
	private float invulnerabilityEnd;
	public bool staticPosition = false;
	/// <summary>
	/// Lets Enable insert the object into the tree only once; cleared on disable and level load so
	/// the next Enable re-inserts it.
	/// </summary>
	private bool updatedPositionAtLeastOnce = false;

	[NonSerialized]
	public Vector2 lastPos;
	[NonSerialized]
	public float lastDmgTime;
	public float priority = 1.0f;
	[NonSerialized]
	public Vector2 averageMovementVelocity = new Vector2(0, 0);
	[NonSerialized]
	public Vector2 lastMovementVelocity = new Vector2(0, 0);
	/// <summary>
	/// Ring buffer of the last 10 velocities; the average is recomputed only when the write index
	/// wraps to 0, that is every 10 samples.
	/// </summary>
	private const int movementAverageCount = 10;
	private Vector2[] pastVelocities = new Vector2[movementAverageCount];
	private int currentVelocityCounter = 0;
	private bool isDead;
	/// <summary>
	/// Set by Disable; hides the object from every query except the mine-goldable one without
	/// marking it dead.
	/// </summary>
	private bool hiding;
	public bool automaticVelocityCalculation = true;
	[NonSerialized]
	public IceSlowingDebuff iceSlowingDebuff;
	[NonSerialized]
	public FireDebuff fireDebuff;
	[NonSerialized]
	public IceDebuff iceDebuff;
	[NonSerialized]
	public Blinkable blinkable;

	/// <summary>
	/// Checks run in order: dead never matches, mine-goldable matches even while hiding, hiding
	/// blocks the rest, then each setting is tested against its query bit. Targeting is crossed:
	/// targetableByTowerTeam answers PlayerTeam queries and targetableByPlayerTeam answers
	/// TowerTeam ones. Example: with only targetableByTowerTeam set, flag PlayerTeam gives true and
	/// flag TowerTeam gives false. Objects targetable by neither team match only the NoTeam bit, or
	/// the AOE bit if affected by AOE.
	/// </summary>
	public bool DoesFlagMatch(int flag) {
		if (isDead) {
			return false;
		}
		if(mineGoldable && (flag & MineGoldableTeam) == MineGoldableTeam) {
			return true;
		}
		if(hiding) {
			return false;
		}
		if(targetableByPlayerTeam && (flag & TowerTeam) == TowerTeam) {
			return true;
		}
		if(targetableByTowerTeam && (flag & PlayerTeam) == PlayerTeam) {
			return true;
		}
		if(affectedByAOE && (flag & AOETeam) == AOETeam) {
			return true;
		}
		if(!targetableByPlayerTeam && !targetableByTowerTeam) {
			return (flag & NoTeam) == NoTeam;
		}
		return false;
	}

	public bool IsDead() {
		return isDead;
	}

	public bool IsHiding() {
		return hiding;
	}

	public bool IsUntargetable() {
		return IsDead() || IsHiding() || !enabled || !gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Lists returned by the Find methods come from this pool; GlobalHit hands its list back
	/// through AddListToPool once done.
	/// </summary>
	public static ZalvovexList<Hitable> GetListFromPool() {
		return ShmObjectPool<ZalvovexList<Hitable>>.Get();
	}
	public static void AddListToPool(ZalvovexList<Hitable> list) {
		ShmCollectionPool<ZalvovexList<Hitable>, Hitable>.Put(list);
	}

	/// <summary>
	/// Shared by all instances; null after a level load until an Enable recreates it, and while
	/// null every query returns a no-hit result (false or null).
	/// </summary>
	public static QuadTree hitableTree = null;

	public static void ResetHitableTree() {
		hitableTree = null;
	}

	/// <summary>
	/// Dropping the tree keeps objects from the previous scene out of queries; clearing the flag
	/// lets this object insert itself into the new tree on its next Enable.
	/// </summary>
	void OnLevelWasLoaded(int level) {
		ResetHitableTree();
		updatedPositionAtLeastOnce = false;
	}

	private static void CheckTree() {
		if(hitableTree == null) {
			hitableTree = new QuadTree(10f);
		}
	}

	/// <summary>
	/// Each live Hitable calls this on the shared tree every frame, relying on Enable having
	/// created the tree.
	/// </summary>
	void LateUpdate() {
		hitableTree.HandleDelayedRemoves();
	}

	/// <summary>
	/// Only hides the object from queries; it stays in the tree.
	/// </summary>
	public void Disable() {
		hiding = true;
	}

	public void Die() {
		isDead = true;
		Blink();
	}

	public void Blink() {
		if(currentUpdateMode == UpdateMode.Normal && blinkOnHit && gameObject.activeInHierarchy) {
			Blinkable.BlinkData data = ShmObjectPool<Blinkable.BlinkData>.Get();
			data.time = blinkOnHitTime;
			data.good = false;
			blinkable.Blink(data);
			ShmObjectPool<Blinkable.BlinkData>.Put(data);
		}
	}

	/// <summary>
	/// Clears hiding and any invulnerability, makes sure the tree exists, and inserts the object at
	/// its current tile position only on the first Enable since it was last removed.
	/// </summary>
	public void Enable() {
		hiding = false;
		invulnerabilityEnd = float.NegativeInfinity;
		CheckTree();
		if(!updatedPositionAtLeastOnce) {
			Vector2 lastPos = TileBase.WorldToLocal(transform.position);
			updatedPositionAtLeastOnce = true;
			this.lastPos = lastPos;
			hitableTree.Add(this);
		}
	}

	/// <summary>
	/// Re-enabling revives the object: it rejoins the tree, and isDead is cleared only after Enable
	/// has run.
	/// </summary>
	void OnEnable() {
		base.OnEnable();
		Enable();
		isDead = false;
	}

	/// <summary>
	/// Ensures a Blinkable exists whenever blinkOnHit is set, because Blink and GotHit call it
	/// without a null check.
	/// </summary>
	void Awake() {
		if(blinkOnHit) {
			blinkable = GetComponent<Blinkable>();
			if(!blinkable) {
				blinkable = gameObject.AddComponent<Blinkable>();
			}
		}
	}

	void Start() {
		Enable();
		isDead = false;
	}

	/// <summary>
	/// Counts as dead and hidden while disabled and leaves the tree, so queries do not return
	/// inactive objects.
	/// </summary>
	void OnDisable() {
		Disable();
		isDead = true;
		updatedPositionAtLeastOnce = false;
		if(hitableTree != null) {
			hitableTree.Remove(this);
		}
		base.OnDisable();
	}

	void OnDeath() {
		isDead = true;
		Disable();
	}

	public Vector2 GetPosition() {
		return lastPos;
	}

	public void SetPosition(Vector2 position) {
		lastPos = position;
	}

#region Target finders

	/// <summary>
	/// Returns false without searching when the tree is missing or the radius is not positive;
	/// otherwise the caller's selector decides inclusion.
	/// </summary>
	public static bool CheckHitables(Vector2 location, float radius, QuadTree.Selector selector) {
		if (hitableTree != null && radius > 0) {
			return hitableTree.CheckInRadius(location, radius, selector);
		}
		return false;
	}

	public static bool CheckHitables(Vector2 location, float radius, int targetFlags, Hitable toIgnore = null) {
		if (hitableTree != null && radius > 0) {
			LookupSelector selector = ShmObjectPool<LookupSelector>.Get();
			selector.Setup(targetFlags, toIgnore);
			bool ret = hitableTree.CheckInRadius(location, radius, selector);
			// No collector was used as there's no need to collect results, so we'll have to reset the selector manually as well since no one else would.
			ShmResetablePool<LookupSelector>.Put(selector);
			return ret;
		}
		return false;
	}

	/// <summary>
	/// Same test as above, but each candidate must also be in line of sight from lineOfSightStart,
	/// optionally checking player colliders too.
	/// </summary>
	public static bool CheckHitablesInLineOfSight(Vector2 location, float radius, int targetFlags, Hitable toIgnore, Vector2 lineOfSightStart, bool checkPlayerColliders = false) {
		if (hitableTree != null && radius > 0) {
			LookupSelector selector = ShmObjectPool<LookupSelector>.Get();
			selector.Setup(targetFlags, toIgnore, lineOfSightStart, checkPlayerColliders);
			bool ret = hitableTree.CheckInRadius(location, radius, selector);
			// No collector was used as there's no need to collect results, so we'll have to reset the selector manually as well since no one else would.
			ShmResetablePool<LookupSelector>.Put(selector);
			return ret;
		}
		return false;
	}

	/// <summary>
	/// The selector both filters and collects into its pooled list; hits is detached before the
	/// selector goes back to the pool so Reset does not recycle the list. The caller then owns the
	/// list, and gets null when the tree is missing or the radius is not positive.
	/// </summary>
	public static ZalvovexList<Hitable> FindHitables(Vector2 location, float radius, int targetFlags, Hitable toIgnore = null) {
		ZalvovexList<Hitable> hitables = null;
		if (hitableTree != null && radius > 0) {
			LookupSelector selector = ShmObjectPool<LookupSelector>.Get();
			selector.Setup(targetFlags, toIgnore);
			hitableTree.CollectInRadius(location, radius, selector, selector);
			hitables = selector.hits;
			selector.hits = null;
			ShmResetablePool<LookupSelector>.Put(selector);
		}
		return hitables;
	}

	/// <summary>
	/// Filters with a pooled selector but passes each match to the caller's collector, as IceArea
	/// and FireArea do to apply debuffs; Reset returns the selector's own unused list.
	/// </summary>
	public static void ApplyCollector(Vector2 location, float radius, int targetFlags, QuadTree.Collector collector, Hitable toIgnore = null) {
		if(hitableTree != null && radius > 0) {
			LookupSelector selector = ShmObjectPool<LookupSelector>.Get();
			selector.Setup(targetFlags, toIgnore);
			hitableTree.CollectInRadius(location, radius, selector, collector);
			ShmResetablePool<LookupSelector>.Put(selector);
		}
	}

	public static ZalvovexList<Hitable> FindHitablesInLineOfSight(Vector2 location, float radius, int targetFlags, Hitable toIgnore, Vector2 lineOfSightStart, bool checkPlayerColliders = false) {
		ZalvovexList<Hitable> hitables = null;
		if (hitableTree != null && radius > 0) {
			LookupSelector selector = ShmObjectPool<LookupSelector>.Get();
			selector.Setup(targetFlags, toIgnore, lineOfSightStart, checkPlayerColliders);
			hitableTree.CollectInRadius(location, radius, selector, selector);
			hitables = selector.hits;
			selector.hits = null;
			ShmResetablePool<LookupSelector>.Put(selector);
		}
		return hitables;
	}

	//selector and collector are the same for these methods to reduce memory allocs
	private class LookupSelector : QuadTree.Selector, QuadTree.Collector, Resetable {
		private int flags;
		private Hitable toIgnore;
		public ZalvovexList<Hitable> hits;
		private bool checkLineOfSight;
		private Vector2 lineOfSightStart;
		private bool checkPlayerColliders;

		public void Setup(int f, Hitable o) {
			flags = f;
			toIgnore = o;
			// Cleared here because Reset does not clear it, so a pooled selector would otherwise
			// keep an earlier line-of-sight setting.
			checkLineOfSight = false;
			hits = GetListFromPool();
		}

		public void Setup(int f, Hitable o, Vector2 lineOfSightStart, bool checkPlayerColliders) {
			Setup(f, o);
			this.checkLineOfSight = true;
			this.lineOfSightStart = lineOfSightStart;
			this.checkPlayerColliders = checkPlayerColliders;
		}


		public bool Select(QuadTree.QuadTreeElement element) {
			Hitable hitable = element as Hitable;
			// The cheap flag test runs first; the line-of-sight check runs only for candidates
			// that passed it.
			bool isIncluded = hitable != toIgnore && hitable.DoesFlagMatch(flags);
			if(isIncluded && checkLineOfSight) {
				isIncluded = NTDSettings.IsInLineOfSightNoCollider(lineOfSightStart, hitable.lastPos, true, checkPlayerColliders);
			}
			return isIncluded;
		}

		public void Collect(QuadTree.QuadTreeElement element) {
			hits.Add(element as Hitable);
		}

		public void Reset() {
			flags = 0;
			toIgnore = null;
			AddListToPool(hits);
			hits = null;
		}
	}

	/// <summary>
	/// Keeps the closest match: Select accepts an element only if its squared distance beats the
	/// best so far, and Collect stores it as the new best. Example, with Collect following each
	/// accepted Select: squared distances 9, 4, 6 in that order leave the one at 4; the one at 6 is
	/// rejected. Reset restores the infinite starting distance for the next use.
	/// </summary>
	private class NearestSelector : QuadTree.Selector, QuadTree.Collector, Resetable {
		private int flags;
		public Hitable best;
		private Vector2 target;
		private float distance = float.PositiveInfinity;

		public void Setup(int f, Vector2 t) {
			flags = f;
			target = t;
		}

		public bool Select(QuadTree.QuadTreeElement element) {
			Hitable hp = element as Hitable;
			return hp.DoesFlagMatch(flags) && (target-hp.GetPosition()).sqrMagnitude < distance;
		}

		public void Collect(QuadTree.QuadTreeElement element) {
			Hitable hp = element as Hitable;
			distance = (target-hp.GetPosition()).sqrMagnitude;
			best = hp;
		}

		public void Reset() {
			flags = 0;
			best = null;
			distance = float.PositiveInfinity;
		}
	}

	/// <summary>
	/// Same pattern on priority: Setup starts the bar at negative infinity, or positive when
	/// reversed to find the lowest priority, and each accepted element must beat the current best
	/// strictly, so on ties the first one found stays.
	/// </summary>
	private class HighestPrioritySelector : QuadTree.Selector, QuadTree.Collector, Resetable {
		private int flags;
		public Hitable best;
		private Vector2 target;
		private float prio;
		private bool reverse;

		public void Reset() {
			flags = 0;
			best = null;
			prio = 0;
			reverse = false;
		}

		public void Setup(int f, bool rev) {
			flags = f;
			reverse = rev;
			if(reverse) {
				prio = float.PositiveInfinity;
			} else {
				prio = float.NegativeInfinity;
			}
		}

		public bool Select(QuadTree.QuadTreeElement element) {
			Hitable hp = element as Hitable;
			bool ret = hp.DoesFlagMatch(flags);
			if(ret) {
				if(reverse) {
					ret = hp.priority < prio;
				} else {
					ret = hp.priority > prio;
				}
			}
			return ret;
		}

		public void Collect(QuadTree.QuadTreeElement element) {
			Hitable hp = element as Hitable;
			prio = hp.priority;
			best = hp;
		}
	}

	/// <summary>
	/// The default PlayerTeam flag matches objects targetable by the tower team (see
	/// DoesFlagMatch); returns null when nothing matches or there is no tree.
	/// </summary>
	public static Hitable FindNearestHitableInRadius(Vector2 location, float radius, int targetFlags=Hitable.PlayerTeam) {
		if (hitableTree != null && radius > 0) {
			NearestSelector selector = ShmObjectPool<NearestSelector>.Get();
			selector.Setup(targetFlags, location);
			hitableTree.CollectInRadius(location, radius, selector, selector);
			// Read before Put because Reset clears best.
			Hitable res = selector.best;
			ShmResetablePool<NearestSelector>.Put(selector);
			return res;
		}
		return null;
	}

	public static Hitable FindHighestPriorityHitableInRadius(Vector2 location, float radius, int targetFlags=Hitable.PlayerTeam, bool reversePriority=false) {
		if (hitableTree != null && radius > 0) {
			HighestPrioritySelector selector = ShmObjectPool<HighestPrioritySelector>.Get();
			selector.Setup(targetFlags, reversePriority);
			hitableTree.CollectInRadius(location, radius, selector, selector);
			Hitable res = selector.best;
			ShmResetablePool<HighestPrioritySelector>.Put(selector);
			return res;
		}
		return null;
	}
#endregion

#region Damage
	/// <summary>
	/// Filters like LookupSelector but deals the damage as each match is collected, so no list is
	/// built.
	/// </summary>
	private class HitSelector : QuadTree.Selector, QuadTree.Collector, Resetable {
		private int flags;
		private Hitable toIgnore;
		private Damager damager;

		public void Reset() {
			flags = 0;
			toIgnore = null;
			damager = null;
		}

		public void Setup(int f, Hitable ignore, Damager damager) {
			flags = f;
			toIgnore = ignore;
			this.damager = damager;
		}

		public bool Select(QuadTree.QuadTreeElement element) {
			Hitable hp = element as Hitable;
			return hp != toIgnore && hp.DoesFlagMatch(flags);
		}

		public void Collect(QuadTree.QuadTreeElement element) {
			Hitable hp = element as Hitable;
			hp.GotHit(damager);
		}
	}

	/// <summary>
	/// Collects targets into a list first and hits them afterwards; the implicit bool check skips
	/// entries whose Unity object was destroyed in between. Returns true if any target was passed
	/// to GotHit, even if GotHit then ignored it, such as for zero damage.
	/// </summary>
	public static bool GlobalHit(Vector2 position, float radius, Damager origin, int targetFlags, Hitable toIgnore = null) {
		ZalvovexList<Hitable> hitables = FindHitables(position, radius, targetFlags, toIgnore);
		bool atLeastOneHit = false;
		if (hitables != null) {
			for(int i = 0; i < hitables.Count; ++i)
				if (hitables[i]) {
					hitables[i].GotHit(origin);
					atLeastOneHit = true;
				}
		}
		AddListToPool(hitables);
		return atLeastOneHit;
	}

	/// <summary>
	/// Zero or negative damage, and dead, disabled or inactive targets, are ignored outright. Fire
	/// damage removes an active ice slow and ice damage removes active fire; such a breaking hit,
	/// or any hit during invulnerability, has no further effect. Otherwise HandleHit is broadcast
	/// with the Damager to this object and its children, then the object blinks.
	/// </summary>
	public void GotHit(Damager other) {
		if(other.damage <= 0) {
			return;
		}
		if (!enabled || isDead || !gameObject.activeInHierarchy) {
			return;
		}
		bool applyEffect = true;
		if(fireBreaksIce && other.damageType == Damager.ElementType.Fire
			&& iceSlowingDebuff && iceSlowingDebuff.enabled
			) {
			iceSlowingDebuff.Remove();
			applyEffect = false;
		}
		if(iceBreaksFire && other.damageType == Damager.ElementType.Ice
			&& fireDebuff && fireDebuff.enabled
			) {
			fireDebuff.Remove();
			applyEffect = false;
		}
		if(invulnerabilityEnd > ShmTime.time) {
			applyEffect = false;
		}
		if(applyEffect) {
			BroadcastMessage("HandleHit", other, SendMessageOptions.DontRequireReceiver);
			if(currentUpdateMode == UpdateMode.Normal && blinkOnHit && gameObject.activeInHierarchy) {
				Blinkable.BlinkData data = ShmObjectPool<Blinkable.BlinkData>.Get();
				data.time = blinkOnHitTime;
				data.good = false;
				blinkable.Blink(data);
				ShmObjectPool<Blinkable.BlinkData>.Put(data);
			}
		}
	}

	/// <summary>
	/// Example: at game time 20 with sec 3, hits before time 23 apply no effect; the good blink
	/// lasts the same 3 seconds.
	/// </summary>
	public void SetInvulnerabilitySeconds(float sec) {
		invulnerabilityEnd = ShmTime.time + sec;
		Blinkable.BlinkData data = ShmObjectPool<Blinkable.BlinkData>.Get();
		data.time = sec;
		data.good = true;
		if(blinkable)
			blinkable.Blink(data);
		ShmObjectPool<Blinkable.BlinkData>.Put(data);
	}
#endregion


#region Runtime
	void OnDrawGizmosSelected() {
		if (hitableTree != null) {
			hitableTree.Visualize();
		}
	}

	/// <summary>
	/// Skipped while paused, dead or static. Velocity is the tile-space move from lastPos divided
	/// by dt, so moving from (0,0) to (1,0) with dt 0.5 gives (2,0). With automatic velocity the
	/// tree is updated only when the object actually moved; otherwise it is moved every step.
	/// </summary>
	protected override void RareFixedUpdate(float dt) {
		if(!ShmTime.paused && !isDead && !staticPosition) {
			Vector2 pos = TileBase.WorldToLocal(transform.position);
			bool hasToMove = true;
			if(automaticVelocityCalculation) {
				Vector2 curVelocity = (pos - lastPos) / dt;
				AddVelocity(curVelocity);
				hasToMove = curVelocity.sqrMagnitude > 0;
			}
			if(hasToMove) {
				hitableTree.Move(this, pos);
			}
		}
	}

	/// <summary>
	/// The average is recomputed after the 10th, 20th and later samples, so it holds its previous
	/// value for up to 9 samples and stays zero until the first 10 arrive.
	/// </summary>
	public void AddVelocity(Vector2 curVelocity) {
		lastMovementVelocity = curVelocity;
		pastVelocities[currentVelocityCounter] = curVelocity;
		currentVelocityCounter = (currentVelocityCounter+1) % movementAverageCount;
		if(currentVelocityCounter == 0)
		{
			averageMovementVelocity = Vector2.zero;
			for(int i = 0; i < movementAverageCount; ++i)
			{
				averageMovementVelocity += pastVelocities[i];
			}
			averageMovementVelocity /= movementAverageCount;
		}
	}
#endregion
}
