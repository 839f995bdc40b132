/*
 * Each rare update applies its ice debuff descriptor to every AOE-affected Hitable within radius
 * times the x scale. It adds an IceDebuff component on first contact and resets it on each pass.
 * The centre is read once in Start, so moving the object does not move the area.
 */
using UnityEngine;

public class IceArea: RareUpdateable, QuadTree.Collector {
	public IceDebuff.IceDebuffDescriptor descriptor;

	public float radius = 2f;
	private Vector2 position;

	void Start() {
		position = TileBase.WorldToLocal(transform.position);
	}

	private float ActualRadius() {
		return radius * transform.localScale.x;
	}

	protected override void RareUpdate() {
		Hitable.ApplyCollector(position, ActualRadius(), Hitable.AOETeam, this);
	}

	public void Collect(QuadTree.QuadTreeElement element) {
		Hitable hitable = element as Hitable;
		IceDebuff debuff = hitable.iceDebuff;
		if(debuff == null) {
			debuff = hitable.gameObject.AddComponent<IceDebuff>();
			hitable.iceDebuff = debuff;
		}
		debuff.descriptor = descriptor;
		debuff.Reset();
	}

	void OnDrawGizmosSelected() {
		Gizmos.DrawWireSphere(transform.position, ActualRadius());
	}
}
