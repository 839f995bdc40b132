/*
 * Each rare update re-reads its tile-space position, so the area follows the object. It gives
 * every AOE-affected Hitable within radius times the x scale a FireDebuff set up with this area's
 * damager, rate and effect. The component is added on first contact and reset on every pass.
 */
using UnityEngine;

public class FireArea: RareUpdateable, QuadTree.Collector {
	public GameObject effect;
	public Damager lastingDamage;
	public float damageRate;

	public float radius = 2;
	private Vector2 position;

	private float ActualRadius() {
		return radius * cachedTransform.localScale.x;
	}

	protected override void RareUpdate() {
		position = TileBase.WorldToLocal(transform.position);
		Hitable.ApplyCollector(position, ActualRadius(), Hitable.AOETeam, this);
	}

	public void Collect(QuadTree.QuadTreeElement element) {
		Hitable hitable = element as Hitable;
		FireDebuff fd = hitable.fireDebuff;
		if(fd == null) {
			fd = hitable.gameObject.AddComponent<FireDebuff>();
			hitable.fireDebuff = fd;
		}
		fd.damager = lastingDamage;
		fd.damageRate = damageRate;
		fd.effectPrefab = effect;
		fd.Reset();
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere(transform.position, radius * transform.localScale.x);
	}
}
