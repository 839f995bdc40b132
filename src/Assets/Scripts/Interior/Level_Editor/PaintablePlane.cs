/*
 * Builds a mesh on the local XY plane out of square quads, each gridSize wide, whose UVs pick a
 * cell from a tileCount by tileCount texture atlas. DrawTile paints or erases a block of cells
 * sized selectionSize + 1 in each axis. Fill clears the mesh and paints TileBase bounds plus an
 * overDraw margin. Each quad is stored as four consecutive vertices and six consecutive triangle
 * indices, and both the quad lookup and erasing depend on that layout. tileOffset chooses the
 * atlas cell.
 */
using System.Collections.Generic;
using UnityEngine;


public class PaintablePlane : TileBase.TileBasePlane
{
	public const int highLevel = 1400;
	   	public enum PlaneType
	{
		Ground,
		RightSide,
		Front
	}
				
	public TileBase tileBase;
	
	public PlaneType type;
	
	public int level;
	
	public string layerName = "layer";
	
	public const float zDiff = 0.001f;
	
	public const string SavePath = "Assets/TileBaseSave/SavedMeshes/";
	
	
	public int tileCount = 8;
	public int overDraw = 10;
	public int gridSize = 2;


	[System.NonSerialized]
	public Vector2 tileOffset;
	[System.NonSerialized]
	public Vector2 selectionSize;
	[System.NonSerialized]
	public bool inEditMode;
	
	/// <summary>
	/// Returns (1, 1) when the renderer, material or texture is missing, so callers never divide by
	/// zero.
	/// </summary>
	public Vector2 GetTextureSize()
	{
		if (renderer == null || renderer.sharedMaterial == null || renderer.sharedMaterial.mainTexture == null)
			return Vector2.one;

		
		Texture texture = renderer.sharedMaterial.mainTexture;
		Vector2 size = new Vector2(texture.width, texture.height);
		return size;
	}
	
	void OnDrawGizmosSelected()
	{
		if (inEditMode)
		{
			// Draws in local space so the grid lies on the plane, then resets the matrix for other
			// gizmos.
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = Color.white;
			
			Vector3 area = new Vector3(tileBase.dimensions.x+overDraw*2, tileBase.dimensions.y+overDraw*2, 0);
			ZalvovexGizmos.DrawAARect(
				Vector3.zero - new Vector3(overDraw, overDraw, 0f) + area*0.5f,
				area
			);
			
			// Lines start at gridSize - overDraw, e.g. -8, -6, -4 and so on for overDraw 10 and
			// gridSize 2.
			for (int i = gridSize - overDraw; i < tileBase.dimensions.x+overDraw; i+=gridSize)
			{
				Gizmos.color = Color.grey;
				Gizmos.DrawLine(new Vector3(i, -overDraw),
					new Vector3(i, tileBase.dimensions.y+overDraw));
			}
			for (int i = gridSize - overDraw; i < tileBase.dimensions.y+overDraw; i+=gridSize)
			{
				Gizmos.color = Color.grey;
				Gizmos.DrawLine(new Vector3(-overDraw, i),
					new Vector3(tileBase.dimensions.x+overDraw, i));
			}
			Gizmos.matrix = Matrix4x4.identity;
		}
		
	}
	
	
	public override void RenameTileBase(string newName, string oldName)
	{
	}
	
	
	//creation
	
	public void CreateAssetForMesh(bool force = false)
	{
	}
	/// <summary>
	/// Marks TileBase dirty, makes sure a MeshRenderer and a MeshFilter exist, and gives the filter
	/// a new empty mesh to paint into.
	/// </summary>
	public void CreatePlane()
	{
		tileBase.MarkDirty(true);
		if (renderer == null)
			gameObject.AddComponent<MeshRenderer>();
		if (GetComponent<MeshFilter>() == null)
			gameObject.AddComponent<MeshFilter>();
		
		Mesh mesh = new Mesh();
		mesh.name = "paintablePlane";
		
		GetComponent<MeshFilter>().sharedMesh = mesh;
		
	}
	
	public void Clear()
	{
		tileBase.MarkDirty(true);
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		// Triangles are emptied before vertices so no index points past the shortened vertex
		// array.
		mesh.triangles = null;
		mesh.uv1 = null;
		mesh.uv2 = null;
		mesh.vertices = null;
		mesh.colors = null;
		mesh.normals = null;
		mesh.RecalculateBounds();
		
		GetComponent<MeshFilter>().sharedMesh = mesh;
		
		CreateAssetForMesh();
		
	}
	
	public void Fill()
	{
		Clear();
		Bounds area = tileBase.bounds;
		// Snaps the start to the grid, with x moved one step up, e.g. gridSize 2 and min (-3, -3)
		// start at x -2, y -4.
		float minY = Mathf.Floor(area.min.y / gridSize) * gridSize;
		float minX = (Mathf.Floor(area.min.x / gridSize) + 1) * gridSize;
		
		// Steps by the painted block size, since each DrawTile call covers (|selectionSize| + 1)
		// cells per axis. The cast truncates any fractional selection.
		for(float y = minY - overDraw; y < area.max.y + overDraw; y+= gridSize*(int)(Mathf.Abs(selectionSize.y)+1))
		{
			for(float x = minX - overDraw; x < area.max.x + overDraw; x+= gridSize*(int)(Mathf.Abs(selectionSize.x)+1))
			{
				DrawTile(new Vector2(x, y), false);
			}
		}
	}
	
	public void DrawTile(Vector2 position, bool erase = false)
	{
		tileBase.MarkDirty(true);
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		for(int i1 = 0; i1 < Mathf.Abs(selectionSize.y)+1; i1++)
		{
			// Rows go downward in y as the index grows (position.y - realY * gridSize), while
			// columns follow the sign of selectionSize.x.
			int realY = (int)(i1 * Mathf.Sign(selectionSize.y));
			for(int i = 0; i < Mathf.Abs(selectionSize.x)+1; i++)
			{
				int realX = (int)(i * Mathf.Sign(selectionSize.x));
				
				int idx = -1;
				// Finds the cell's bottom-left corner to within 0.01. Only indices that are
				// multiples of 4 count, so the corner of a neighbouring quad is skipped and the
				// search continues.
				do
				{
					idx = System.Array.FindIndex(mesh.vertices, idx+1, element => Mathf.Abs(element.x - (position.x + realX * gridSize)) < 0.01f && Mathf.Abs(element.y - (position.y - realY * gridSize)) < 0.01f);
				}while(idx >= 0 && idx % 4 != 0);
				if (erase)
				{
					if(idx >= 0)
					{
						var verts = new List<Vector3>(mesh.vertices);
						var tris = new List<int>(mesh.triangles);
						var uvs = new List<Vector2>(mesh.uv);
						
						int t1 = -1;
						do
						{
							// Finds the quad's six-index group, which starts at a multiple of 6,
							// removes it, and shifts higher vertex references down by four to
							// match the four vertices removed next.
							t1 = tris.FindIndex(t1+1, element => element == idx);
						}while(t1 >= 0 && t1 % 6 != 0);
						
						tris.RemoveRange(t1, 6);
						for(int j = 0; j < tris.Count; j++)
						{
							if(tris[j] >= idx)
								tris[j] -= 4;
						}
						
						mesh.triangles = tris.ToArray();
						
						verts.RemoveRange(idx, 4);
						
						
						mesh.vertices = verts.ToArray();
						
						uvs.RemoveRange(idx, 4);
						
						mesh.uv = uvs.ToArray();
						
					}
				}
				else
				{
					float uvUnit = 1f / tileCount;
					// V is flipped so that atlas row 0 is at the top. With tileCount 8 and
					// tileOffset (2, 1), the corners run from (0.25, 0.75) to (0.375, 0.875).
					Vector2 lastUV = new Vector2((uvUnit * (tileOffset.x + realX)), 1f - (uvUnit * (tileOffset.y + 1 + realY)));
					Vector2[] tuvs = new Vector2[]
					{
						lastUV,
						new Vector2(uvUnit, 0)		+ lastUV,
						lastUV		+ new Vector2(uvUnit, uvUnit),
						new Vector2(0, uvUnit)		+ lastUV
					};
					
					// A new quad is appended with corners bottom-left, bottom-right, top-right,
					// top-left, split into triangles (0, 2, 1) and (2, 0, 3).
					if(idx < 0)
					{
						idx = mesh.vertices.Length;
						var verts = new List<Vector3>(mesh.vertices);
						var tris = new List<int>(mesh.triangles);
						var uvs = new List<Vector2>(mesh.uv);
						
						
						verts.Add(new Vector3(
							position.x + (realX * gridSize),
							position.y - (realY * gridSize)));
						verts.Add(new Vector3(
							position.x + gridSize + (realX * gridSize),
							position.y - (realY * gridSize)));
						verts.Add(new Vector3(
							position.x + gridSize + (realX * gridSize),
							position.y + gridSize - (realY * gridSize)));
						verts.Add(new Vector3(
							position.x + (realX * gridSize),
							position.y + gridSize - (realY * gridSize)));
						
						mesh.vertices = verts.ToArray();
						
						tris.Add(idx);
						tris.Add(idx+2);
						tris.Add(idx+1);
						tris.Add(idx+2);
						tris.Add(idx);
						tris.Add(idx+3);
						mesh.triangles = tris.ToArray();
						
						
						uvs.Add(tuvs[0]);
						uvs.Add(tuvs[1]);
						uvs.Add(tuvs[2]);
						uvs.Add(tuvs[3]);

						mesh.uv = uvs.ToArray();
					}
					else
					{
						//update the uv's
						var uvs = new List<Vector2>(mesh.uv);
						for(int j = 0; j < 4; j++){
							uvs[idx+j] = tuvs[j];
						}
						
						mesh.uv = uvs.ToArray();
					}
					
					
					
				}

			}
		}
		mesh.RecalculateNormals();
		
		GetComponent<MeshFilter>().sharedMesh = mesh;
		CreateAssetForMesh();
	}
	
	//end create
	public override void UpdateEditorValues() {
	}
}
