/*
 * Builds a flat textured quad for one atlas sprite and shows it through the object's MeshFilter.
 * SetupVals turns the sprite's pixel rectangle into four pivot-centred vertices and four UVs in
 * the shared static buffers, and CreateMesh wraps those buffers into a Mesh straight away. In edit
 * mode each SetUpMesh call builds a new mesh. In play mode meshes are cached per atlas and sprite
 * name, so equal sprites share one mesh. A second path, guarded by useSpriteManager, hands the
 * sprite to NGUIIngameSpriteManager on RareUpdate ticks instead, and that manager batches the
 * quads by material.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class NGUIInGameSprite : RareUpdateable
{
    /// <summary>
    /// Scratch buffers shared by every instance. SetupVals overwrites them, so a caller must read
    /// them before any sprite calls SetupVals again. The index order is bottom-left, bottom-right,
    /// top-left, top-right, which matches the triangle order in CreateMesh.
    /// </summary>
    [NonSerialized]
    public static Vector3[] verts = new Vector3[4];
    [NonSerialized]
    public static Vector2[] uv = new Vector2[4];

    public UIAtlas atlas
    {
        get
        {
            return mAtlas;
        }

        set
        {
            // The atlas material is copied to the renderer only when the renderer has none, so a
            // material set by hand is kept.
            mAtlas = value;
            if ( mAtlas && mAtlas.spriteMaterial && renderer.sharedMaterial == null )
            {
                renderer.sharedMaterial = mAtlas.spriteMaterial;
            }
        }
    }

    public string spriteName
    {
        get
        {
            return mSpriteName;
        }

        set
        {
            // A new name either drops the sprite from the manager or rebuilds the mesh at once.
            // After the drop, the sprite's next UpdateSprite allocates a fresh slot in the
            // manager's UV-updating group.
            mSpriteName = value;
            if ( useSpriteManager )
            {
                ZalvovexUtils.Singleton<NGUIIngameSpriteManager>.Instance.RemoveSprite( this );
                updatesUV = true;
            }
            else
            {
                SetUpMesh();
            }
        }
    }
    [SerializeField]
    [HideInInspector]
    private UIAtlas mAtlas;
    [HideInInspector]
    [SerializeField]
    private string mSpriteName;
    private Material _material;
    public Material material
    {
        // Caches the first non-null result, with the renderer's shared material taking priority
        // over the atlas material. Once a value is cached, later renderer changes are not picked
        // up, and the manager groups sprites by this value.
        get
        {
            if ( _material == null )
            {
                _material = GetComponent<MeshRenderer>().sharedMaterial;
            }

            if ( _material == null )
            {
                _material = atlas.spriteMaterial;
            }

            return _material;
        }
    }

    /// <summary>
    /// Set by the manager: meshData is the batch this sprite lives in and managerHandle is its quad
    /// slot there, with -1 meaning no slot.
    /// </summary>
    [NonSerialized]
    public NGUIIngameSpriteManager.MeshData meshData = null;
    [NonSerialized]
    public int managerHandle = -1;
    [NonSerialized]
    public bool updatesUV;

    private readonly bool useSpriteManager = false;

    void Awake()
    {
        // Reset on load, so the sprite starts in the manager's fixed-UV group until its name
        // changes.
        updatesUV = false;
        if ( useSpriteManager )
        {
            if ( Application.isPlaying )
            {
                if ( GetComponent<MeshFilter>().sharedMesh )
                {
                    // don't render a separate model for every sprite; the manager draws them
                    GetComponent<MeshFilter>().sharedMesh = null;
                }
            }
            else
            {
                SetUpMesh();
            }
        }
        else
        {
            SetUpMesh();
        }
    }

    void OnDisable()
    {
        // The removal is skipped when no manager instance is available. base.OnDisable is still
        // called so RareUpdateable's own disable handling runs.
        if ( useSpriteManager && Application.isPlaying && ZalvovexUtils.Singleton<NGUIIngameSpriteManager>.Instance )
        {
            ZalvovexUtils.Singleton<NGUIIngameSpriteManager>.Instance.RemoveSprite( this );
        }
        base.OnDisable();
    }

    protected override void RareUpdate()
    {
        if ( useSpriteManager )
        {
            // Only sprites in normal update mode and inside the player radius are pushed each
            // tick. Any other mode releases the slot, which collapses the quad so it stops
            // drawing.
            if ( currentUpdateMode == UpdateMode.Normal )
            {
                if ( PlayerMover.IsInPlayerRadius( cachedTransform ) )
                {
                    ZalvovexUtils.Singleton<NGUIIngameSpriteManager>.Instance.UpdateSprite( this );
                }
            }
            else
            {
                ZalvovexUtils.Singleton<NGUIIngameSpriteManager>.Instance.RemoveSprite( this );
            }
        }
    }

    void SetUpMesh()
    {
        // In the editor a fresh mesh is built every time, so changes to the atlas or name show up.
        // In play mode nothing happens until an atlas and a known sprite name are both set.
        if ( !Application.isPlaying )
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            mf.sharedMesh = CreateMesh();
        }
        else if ( atlas && !string.IsNullOrEmpty( spriteName ) )
        {
            UIAtlas.Sprite sprite = atlas.GetSprite( spriteName );
            if ( sprite != null )
            {
                // Two-level cache keyed by atlas, then by the name's hash code. In play mode all
                // sprites with the same atlas and name share one Mesh, so changing that mesh
                // changes all of them.
                Dictionary<int, Mesh> ourMeshes = null;
                if ( !meshes.TryGetValue( atlas, out ourMeshes ) )
                {
                    ourMeshes = new Dictionary<int, Mesh>();
                    meshes.Add( atlas, ourMeshes );
                }

                Mesh ourMesh = null;
                if ( !ourMeshes.TryGetValue( spriteName.GetHashCode(), out ourMesh ) )
                {
                    ourMesh = CreateMesh();
                    ourMeshes.Add( spriteName.GetHashCode(), ourMesh );
                }

                MeshFilter mf = GetComponent<MeshFilter>();
                mf.sharedMesh = ourMesh;
            }
        }
    }

    /// <summary>
    /// Static, so cached meshes are kept after the sprites that made them are destroyed.
    /// </summary>
    private static Dictionary<UIAtlas, Dictionary<int, Mesh>> meshes = new Dictionary<UIAtlas, Dictionary<int, Mesh>>();

    Mesh CreateMesh()
    {
        // Stays null when the atlas, name or sprite is missing, or when SetupVals fails, and the
        // MeshFilter then gets no mesh.
        Mesh ret = null;

        if ( atlas && !string.IsNullOrEmpty( spriteName ) )
        {
            UIAtlas.Sprite sprite = atlas.GetSprite( spriteName );
            if ( sprite != null )
            {
                if ( SetupVals() )
                {
                    ret = new Mesh();
                    ret.name = spriteName;

                    // The two triangles (0,1,2) and (2,1,3) split the quad along the diagonal from
                    // bottom-right to top-left, given the corner order in verts.
                    int[] triangles = new int[3 * 2];
                    Color[] colors = new Color[4];

                    // tris
                    triangles[0] = 0;
                    triangles[1] = 1;
                    triangles[2] = 2;

                    triangles[3] = 2;
                    triangles[4] = 1;
                    triangles[5] = 3;

                    // verts
                    for ( int i = 0; i < 4; i++ )
                    {
                        colors[i] = new Color( 1f, 1f, 1f, 1f );
                    }

                    // Reads the static buffers that the SetupVals call above has just filled.
                    ret.vertices = verts;
                    ret.uv = uv;
                    ret.colors = colors;
                    ret.triangles = triangles;
                }
            }
        }

        return ret;
    }

    public bool SetupVals()
    {
        // Returns false and leaves the buffers untouched when the atlas, name or sprite is
        // missing.
        bool ret = false;
        if ( atlas && !string.IsNullOrEmpty( spriteName ) )
        {
            UIAtlas.Sprite sprite = atlas.GetSprite( spriteName );
            if ( sprite != null )
            {
                ret = true;
                // sprite.inner is the unpadded pixel rectangle, and the local inner is grown by
                // each padding fraction of that rectangle's size. Example: a 100x50 rectangle with
                // paddingLeft 0.1 moves xMin 10 pixels further left.
                Rect outer = sprite.inner;
                Rect inner = outer;

                inner.xMin -= sprite.paddingLeft * outer.width;
                inner.xMax += sprite.paddingRight * outer.width;
                inner.yMin -= sprite.paddingTop * outer.height;
                inner.yMax += sprite.paddingBottom * outer.height;

                // The math below assumes pixel coordinates; any other coordinate mode only logs an
                // error and the method carries on.
                if ( atlas.coordinates != UIAtlas.Coordinates.Pixels )
                {
                    Debug.LogError( "coords not in pixels" );
                }

                // uvs

                Rect uvs = NGUIMath.ConvertToTexCoords( sprite.inner, atlas.texture.width, atlas.texture.height );
                // The UVs cover only the unpadded rectangle and use the same corner order as
                // verts.
                uv[0] = new Vector2( uvs.x, uvs.y );
                uv[1] = new Vector2( uvs.x + uvs.width, uvs.y );
                uv[2] = new Vector2( uvs.x, uvs.y + uvs.height );
                uv[3] = new Vector2( uvs.x + uvs.width, uvs.y + uvs.height );

                // verts
                float paddingLeft = sprite.paddingLeft * outer.width;
                float paddingRight = sprite.paddingRight * outer.width;
                float paddingTop = sprite.paddingTop * outer.height;
                float paddingBottom = sprite.paddingBottom * outer.height;

                // The padded rectangle is centred on the origin and the padding is then taken back
                // off. The visible quad therefore keeps the sprite's aspect ratio, while its scale
                // comes from the padded height.
                Vector2 min = new Vector2( inner.xMin, inner.yMin );
                Vector2 max = new Vector2( inner.xMax, inner.yMax );

                // normalize quad around the pivot
                Vector2 pivotOffset = ( max + min ) / 2f;
                min -= pivotOffset;
                max -= pivotOffset;

                // convert from pixel to NGUI coordinates
                float normalizeScale = 1f / inner.height; // normalize height to 1
                Vector2 toNGUIVec = new Vector2( normalizeScale, normalizeScale );

                // Example with no padding: inner 100x50 at (0,0) gives min (-50,-25), max (50,25)
                // and scale 1/50, so left is -1, right 1, bottom -0.5 and top 0.5. With every
                // padding at 0.1, the padded height is 60, so left becomes -50/60 and top 25/60.
                float left = ( min.x + paddingLeft ) * toNGUIVec.x;
                float right = ( max.x - paddingRight ) * toNGUIVec.x;
                float bottom = ( min.y + paddingBottom ) * toNGUIVec.y;
                float top = ( max.y - paddingTop ) * toNGUIVec.y;

                verts[0] = new Vector3( left, bottom, 0f );
                verts[1] = new Vector3( right, bottom, 0f );
                verts[2] = new Vector3( left, top, 0f );
                verts[3] = new Vector3( right, top, 0f );
            }
        }

        return ret;
    }
}
