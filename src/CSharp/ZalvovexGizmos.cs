/*
 * Draws wireframe boxes and squares for debugging, either with Gizmos, which draw only inside
 * gizmo callbacks, or with Debug.DrawLine, which draws in the Scene view from any code. Each
 * method builds corner points from its inputs and connects them edge by edge.
 */
using UnityEngine;

public static class ZalvovexGizmos {
	/// <summary>
	/// position is the box center and dimensions its full size, so half of each axis is added or
	/// subtracted: center (0,0,0) and size (2,4,6) give corners at x ±1, y ±2, z ±3. The back face,
	/// the front face and four connectors make the 12 edges.
	/// </summary>
	public static void DrawAARect(Vector3 position, Vector3 dimensions) {
		Vector3 LLBack = position + new Vector3(-dimensions.x/2, -dimensions.y/2, -dimensions.z/2);
		Vector3 LRBack = position + new Vector3(dimensions.x/2, -dimensions.y/2, -dimensions.z/2);
		Vector3 URBack = position + new Vector3(dimensions.x/2, dimensions.y/2, -dimensions.z/2);
		Vector3 ULBack = position + new Vector3(-dimensions.x/2, dimensions.y/2, -dimensions.z/2);
		
		Gizmos.DrawLine(LLBack, LRBack);
		Gizmos.DrawLine(LRBack, URBack);
		Gizmos.DrawLine(URBack, ULBack);
		Gizmos.DrawLine(ULBack, LLBack);
		
		Vector3 LLFront = position + new Vector3(-dimensions.x/2, -dimensions.y/2, dimensions.z/2);
		Vector3 LRFront = position + new Vector3(dimensions.x/2, -dimensions.y/2, dimensions.z/2);
		Vector3 URFront = position + new Vector3(dimensions.x/2, dimensions.y/2, dimensions.z/2);
		Vector3 ULFront = position + new Vector3(-dimensions.x/2, dimensions.y/2, dimensions.z/2);
		
		Gizmos.DrawLine(LLFront, LRFront);
		Gizmos.DrawLine(LRFront, URFront);
		Gizmos.DrawLine(URFront, ULFront);
		Gizmos.DrawLine(ULFront, LLFront);
		
		Gizmos.DrawLine(LLBack, LLFront);
		Gizmos.DrawLine(LRBack, LRFront);
		Gizmos.DrawLine(URBack, URFront);
		Gizmos.DrawLine(ULBack, ULFront);
	}
	
	/// <summary>
	/// Draws the same 12 edges from the Bounds min and max corners: the bottom face at min.y, the
	/// top face at max.y, then the four vertical edges.
	/// </summary>
	public static void DebugDrawBounds(Bounds bounds) {
		Debug.DrawLine(bounds.min, new Vector3(bounds.max.x, bounds.min.y, bounds.min.z));
		Debug.DrawLine(new Vector3(bounds.max.x, bounds.min.y, bounds.min.z), 
			new Vector3(bounds.max.x, bounds.min.y, bounds.max.z));
		Debug.DrawLine(new Vector3(bounds.max.x, bounds.min.y, bounds.max.z), 
			new Vector3(bounds.min.x, bounds.min.y, bounds.max.z));
		Debug.DrawLine(new Vector3(bounds.min.x, bounds.min.y, bounds.max.z), 
			new Vector3(bounds.min.x, bounds.min.y, bounds.min.z));
		
		Debug.DrawLine(new Vector3(bounds.min.x, bounds.max.y, bounds.min.z),
			new Vector3(bounds.max.x, bounds.max.y, bounds.min.z));
		Debug.DrawLine(new Vector3(bounds.max.x, bounds.max.y, bounds.min.z), 
			new Vector3(bounds.max.x, bounds.max.y, bounds.max.z));
		Debug.DrawLine(new Vector3(bounds.max.x, bounds.max.y, bounds.max.z), 
			new Vector3(bounds.min.x, bounds.max.y, bounds.max.z));
		Debug.DrawLine(new Vector3(bounds.min.x, bounds.max.y, bounds.max.z), 
			new Vector3(bounds.min.x, bounds.max.y, bounds.min.z));
			
		Debug.DrawLine(new Vector3(bounds.min.x, bounds.min.y, bounds.min.z), 
			new Vector3(bounds.min.x, bounds.max.y, bounds.min.z));
		Debug.DrawLine(new Vector3(bounds.max.x, bounds.min.y, bounds.min.z), 
			new Vector3(bounds.max.x, bounds.max.y, bounds.min.z));
		Debug.DrawLine(new Vector3(bounds.min.x, bounds.min.y, bounds.max.z), 
			new Vector3(bounds.min.x, bounds.max.y, bounds.max.z));
		Debug.DrawLine(new Vector3(bounds.max.x, bounds.min.y, bounds.max.z), 
			new Vector3(bounds.max.x, bounds.max.y, bounds.max.z));
	}
	
	/// <summary>
	/// LL is the lower-left corner in TileBase local coordinates, and size extends the square along
	/// +x and +y. Each corner goes through TileBase.LocalToWorld with 0 as its second argument
	/// before drawing.
	/// </summary>
	public static void DebugDrawSquare(Vector2 LL, float size) {
		Debug.DrawLine(TileBase.LocalToWorld(LL, 0f), 
						TileBase.LocalToWorld(new Vector2(LL.x + size, LL.y), 0f));
		Debug.DrawLine(TileBase.LocalToWorld(new Vector2(LL.x + size, LL.y), 0f),
						TileBase.LocalToWorld(new Vector2(LL.x + size, LL.y + size), 0f));
		Debug.DrawLine(TileBase.LocalToWorld(new Vector2(LL.x, LL.y + size), 0f),
						TileBase.LocalToWorld(new Vector2(LL.x + size, LL.y + size), 0f));
		Debug.DrawLine(TileBase.LocalToWorld(new Vector2(LL.x, LL.y + size), 0f), 
						TileBase.LocalToWorld(LL, 0f));
	}
	
	/// <summary>
	/// The square lies flat in the XZ plane at LL.y, spanning size along +x and +z: LL (1,0,1) with
	/// size 2 reaches (3,0,3).
	/// </summary>
	public static void DrawSquare(Vector3 LL, float size) {
		Gizmos.DrawLine(LL, LL + new Vector3(size, 0.0f, 0.0f));
		Gizmos.DrawLine(LL, LL + new Vector3(0.0f, 0.0f, size));
		Gizmos.DrawLine(LL + new Vector3(size, 0.0f, 0.0f), LL + new Vector3(size, 0.0f, size));
		Gizmos.DrawLine(LL + new Vector3(0.0f, 0.0f, size), LL + new Vector3(size, 0.0f, size));
	}
	
}
