/*
 * A quad tree element whose position getter and setter both throw when called; FixObjects does
 * nothing.
 */
using UnityEngine;

public class AssertObjectUniqueness : MonoBehaviour, QuadTree.QuadTreeElement {
	public Vector2 GetPosition() {
		throw new System.Exception("AssertObjectUniqueness getpos!");
	}

	public void SetPosition(Vector2 pos) {
		throw new System.Exception("AssertObjectUniqueness setpos!");
	}

	public static void FixObjects(GameObject root = null) {
	}
}
