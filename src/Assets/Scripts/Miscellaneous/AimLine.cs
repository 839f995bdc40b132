/*
 * Base for components given a charge value and the from and to points of an aim.
 */
using UnityEngine;

public abstract class AimLine : MonoBehaviour {
	public abstract void SetCharge(float charge, Vector3 from, Vector3 to);
}
