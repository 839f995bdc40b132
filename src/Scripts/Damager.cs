/*
 * A serializable damage amount plus an element type.
 */
using System;
using UnityEngine;

[GameVar.GameVarHolder]
[Serializable]
public class Damager {
	public enum ElementType {
		Fire,
		Earth,
		Gas,
		Ice,
		Base,
		PlayerBomb,
	}

	[GameVar(true, "sebzés egység")]
	public float damage = 1;
	[GameVar(true, "sebzés típusa")]
	public ElementType damageType = ElementType.Base;

	public Damager() {}

	public Damager(float dmg = 1f) {
		damage = dmg;
	}

	public Damager(Damager other, float multiplier = 1f) {
		// For example, damage 4 with multiplier 0.5 gives 2, and the type is kept.
		damage = other.damage * multiplier;
		damageType = other.damageType;
	}
}
