/*
 * A plain class with only a parameterless constructor and no state.
 */
using UnityEngine;

public class RemoveInvisiblePolygons {
	public RemoveInvisiblePolygons() {}
}
