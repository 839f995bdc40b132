/*
 * Batches in-world sprite quads into one dynamic mesh per material, so many sprites draw as a few
 * objects. On its first UpdateSprite call, a sprite is bound to a MeshData chosen by its material
 * and its updatesUV flag, and it gets a four-vertex slot called its handle. Each later call
 * rewrites that slot's world-space corners. LateUpdate then creates each batch's render object if
 * needed and uploads the arrays to its mesh. RemoveSprite frees a slot by collapsing its quad, and
 * the static batch maps keep their entries when the manager is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIIngameSpriteManager : ZalvovexUtils.Singleton<NGUIIngameSpriteManager>
{
    /// <summary>
    /// Sprites whose name has changed (updatesUV) go into the second map, so they never share a
    /// batch with fixed sprites of the same material.
    /// </summary>
    private static Dictionary<Material, MeshData> meshDatas = new Dictionary<Material,MeshData>();
    private static Dictionary<Material, MeshData> uvMeshDatas = new Dictionary<Material,MeshData>();

    GameObject meshesRoot;

    void LateUpdate()
    {
        // Runs after the frame's Update callbacks. TryInit also rebuilds a batch's render object
        // after OnDisable has destroyed it.
        foreach ( var pair in meshDatas )
        {
            pair.Value.TryInit( pair.Key, meshesRoot );
            pair.Value.Update();
        }

        foreach ( var pair in uvMeshDatas )
        {
            pair.Value.TryInit( pair.Key, meshesRoot );
            pair.Value.Update();
        }
    }

    void OnEnable()
    {
        // Parent for all batch objects; OnDisable destroys it together with every batch object
        // under it.
        meshesRoot = new GameObject( "NGUIngameSprite Meshes root" );
    }

    void OnDisable()
    {
        foreach ( MeshData md in meshDatas.Values )
        {
            // Clear destroys each batch's object, zeroes its corners and refills its free slots.
            md.Clear();
        }

        foreach ( MeshData md in uvMeshDatas.Values )
        {
            md.Clear();
        }

        Destroy( meshesRoot );
        meshesRoot = null;
    }

    public void RemoveSprite( NGUIInGameSprite sprite )
    {
        // A sprite without a handle has nothing to free. A sprite with a handle but no batch only
        // has its handle reset.
        if ( sprite.managerHandle >= 0 )
        {
            var meshData = sprite.meshData;
            if ( meshData != null )
            {
                meshData.RemoveSprite( sprite );
                sprite.meshData = null;
            }
            else
            {
                Debug.Log( "sprite meshdata not found: " + sprite );
                sprite.managerHandle = -1;
            }
        }
    }

    public void UpdateSprite( NGUIInGameSprite sprite )
    {
        MeshData meshData = sprite.meshData;

        // sprite not added to this manager yet
        if ( meshData == null )
        {
            if ( !sprite.updatesUV )
            {
                if ( !meshDatas.TryGetValue( sprite.material, out meshData ) )
                {
                    meshData = new MeshData();
                    meshDatas.Add( sprite.material, meshData );
                }
            }
            else
            {
                if ( !uvMeshDatas.TryGetValue( sprite.material, out meshData ) )
                {
                    meshData = new MeshData();
                    uvMeshDatas.Add( sprite.material, meshData );
                }
            }
            sprite.meshData = meshData;
        }

        meshData.UpdateSprite( sprite );
    }

    public class MeshData
    {
        /// <summary>
        /// Capacity at construction is 16 quads, which is 64 vertices.
        /// </summary>
        const int preallocSize = 16; // 16 sprites before we start reallocing
        const int growIncrement = 4;

        private GameObject rootObject;
        private Mesh mesh = new Mesh();

        /// <summary>
        /// Vertex count that the mesh topology was last built for. Starting at zero forces a full
        /// build on the first Update.
        /// </summary>
        private int meshSize = 0;

        /// <summary>
        /// Free quad slots; slot h owns vertices 4h to 4h+3 in all three lists.
        /// </summary>
        private Stack<int> freeHandles = new Stack<int>();
        /// <summary>
        /// baseVertices holds the local-space corners from SetupVals, finalVertices their world
        /// positions and uvs the matching texture coordinates.
        /// </summary>
        private ZalvovexList<Vector3> baseVertices = new ZalvovexList<Vector3>();
        private ZalvovexList<Vector3> finalVertices = new ZalvovexList<Vector3>();
        private ZalvovexList<Vector2> uvs = new ZalvovexList<Vector2>();

        private bool uvDirty = true;

        public MeshData()
        {
            mesh.MarkDynamic();

            baseVertices.Resize( preallocSize * 4 );
            finalVertices.Resize( baseVertices.Count );
            uvs.Resize( baseVertices.Count );

            // Clear pushes slots 0 to 15 onto the stack, so the first sprite gets slot 15.
            Clear();
        }

        public void TryInit( Material material, GameObject globalRoot )
        {
            // Creates the render object when it is missing, both on first use and after Clear has
            // destroyed it. The object shares this batch's mesh.
            if ( !rootObject )
            {
                rootObject = new GameObject( material.name );

                rootObject.transform.parent = globalRoot.transform;
                rootObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                rootObject.AddComponent<MeshRenderer>().sharedMaterial = material;

                mesh.name = material.name;
            }
        }

        public void Clear()
        {
            if ( rootObject )
            {
                GameObject.Destroy( rootObject );
                rootObject = null;
            }

            // Zeroed corners collapse every quad to a point, so unused slots draw nothing.
            for ( int i = 0; i < finalVertices.Count; i++ )
            {
                finalVertices[i] = Vector2.zero;
            }

            freeHandles.Clear();
            for ( int i = 0; i < finalVertices.Count / 4; i++ )
            {
                freeHandles.Push( i );
            }

            uvDirty = true;
        }

        public void Update()
        {
            // The mesh is fully rebuilt only when capacity has grown since the last build.
            // Otherwise only the vertices are uploaded, plus the UVs when they are dirty.
            if ( meshSize < finalVertices.Count )
            {
                // The triangle list is sized from capacity at six indices per slot, in the same
                // (0,1,2),(2,1,3) order as a single sprite. Free slots therefore draw as
                // degenerate triangles.
                int[] triangles = new int[finalVertices.Count / 4 * 6];
                int ind = 0;
                for ( int i = 0; i < finalVertices.Count / 4; i++ )
                {
                    triangles[ind + 0] = i * 4 + 0;
                    triangles[ind + 1] = i * 4 + 1;
                    triangles[ind + 2] = i * 4 + 2;

                    triangles[ind + 3] = i * 4 + 2;
                    triangles[ind + 4] = i * 4 + 1;
                    triangles[ind + 5] = i * 4 + 3;

                    ind += 6;
                }

                this.mesh.Clear();

                Color[] colors = new Color[finalVertices.Count];
                for ( int i = 0; i < colors.Length; i++ )
                {
                    colors[i] = Color.white;
                }

                this.mesh.vertices = finalVertices.GetInternalArray();
                this.mesh.colors = colors;
                this.mesh.uv = uvs.GetInternalArray();
                this.mesh.triangles = triangles;

                meshSize = finalVertices.Count;

                uvDirty = false;

                // The vertices are world positions spread over the scene, so a large fixed box
                // around the origin keeps the mesh from being culled.
                mesh.bounds = new Bounds( Vector3.zero, Vector3.one * 10000f );
            }
            else
            {
                this.mesh.vertices = finalVertices.GetInternalArray();

                if ( uvDirty )
                {
                    this.mesh.uv = uvs.GetInternalArray();
                    uvDirty = false;
                }
            }
        }

        public void UpdateSprite( NGUIInGameSprite sprite )
        {
            // A negative handle means the sprite has no slot yet. One is allocated, and the
            // sprite's UVs and local corners are copied in once. Example: handle 3 uses indices 12
            // to 15.
            int handle = sprite.managerHandle;
            if ( handle < 0 )
            {
                handle = Allocate();
                sprite.managerHandle = handle;

                if ( sprite.SetupVals() )
                {
                    for ( int i = 0; i < 4; i++ )
                    {
                        uvDirty = true;
                        uvs[i + handle * 4] = NGUIInGameSprite.uv[i];
                        baseVertices[i + handle * 4] = NGUIInGameSprite.verts[i];
                    }
                }
                else
                {
                    Debug.LogError( "setupVals failed: " + sprite );
                }
            }

            // Every call re-projects the four corners with the sprite's current transform, so
            // moving sprites follow their objects without touching the UVs.
            for ( int i = 0; i < 4; i++ )
            {
                Vector3 baseVertex = baseVertices[i + handle * 4];

                finalVertices[i + handle * 4] =
                    sprite.cachedTransform.localToWorldMatrix.MultiplyPoint( baseVertex );
            }
        }

        public void RemoveSprite( NGUIInGameSprite sprite )
        {
            if ( sprite.managerHandle >= 0 )
            {
                int handle = sprite.managerHandle;
                // The handle is reset first so the sprite reads as unassigned; clearing meshData
                // is left to the caller.
                sprite.managerHandle = -1;
                Free( handle );
            }
        }

        private int Allocate()
        {
            if ( freeHandles.Count == 0 )
            {
                // Growth multiplies the vertex count by four. For example, 64 vertices (16 slots)
                // become 256 (64 slots), and slots 16 to 63 are pushed as free.
                if ( baseVertices.Count % 4 != 0 )
                {
                    Debug.LogError( "vertcount !% 4, count = " + baseVertices.Count );
                    return 0;
                }
                int old = baseVertices.Count / 4;

                baseVertices.Resize( baseVertices.Count * 4 );
                uvs.Resize( baseVertices.Count );
                finalVertices.Resize( baseVertices.Count );

                for ( int i = old; i < baseVertices.Count / 4; i++ )
                {
                    freeHandles.Push( i );
                }
            }

            return freeHandles.Pop();
        }

        /// <summary>
        /// The slot's old base vertices and UVs stay in place and are overwritten when Allocate
        /// hands the slot out again.
        /// </summary>
        private void Free( int handle )
        {
            finalVertices[handle * 4 + 0] = Vector2.zero; // <- hide sprite
            finalVertices[handle * 4 + 1] = Vector2.zero; // <- hide sprite
            finalVertices[handle * 4 + 2] = Vector2.zero; // <- hide sprite
            finalVertices[handle * 4 + 3] = Vector2.zero; // <- hide sprite

            freeHandles.Push( handle );
        }
    }
}
