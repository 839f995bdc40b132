/*
 * Builds and maintains an edit-mode brush preview. CreateBrush makes a GameObject with a mesh in
 * the given material, plus a child outline in a shared translucent material. UpdateBrush rebuilds
 * both meshes from the plane's selection size and tile offset. Update removes the brush once play
 * mode starts, or once its plane is unset or out of edit mode. UpdateBrushes is the one mesh
 * builder used for the brush and for each of its children.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Brush : MonoBehaviour {
    /*
    ** PROPERTIES
    */
    public static string brushName = "Brush";


    /*
    ** DATA
    */
    public GameObject outline;
    static Material outlineMaterial;
    public PaintablePlane plane;

    /*
    ** METHODS
    */
    static public Brush CreateBrush(PaintablePlane plane, Material mat)
    {
        // The outline material is static and built only once from a 1x1 texture, so every brush
        // created afterwards shares it.
        if (outlineMaterial == null)
        {
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, new Color(.8f, .2f, .2f, .4f));
            tex.Apply();
            outlineMaterial = new Material(Shader.Find("Tiles/DoubleSidedUnlitTransparent"));
            outlineMaterial.mainTexture = tex;
        }

        GameObject brush = new GameObject(brushName);
        // With no parent, localPosition is the world position. The brush sits at z -0.02 and its
        // outline child a further -0.01 in local space, so the two quads and the plane never share
        // a depth.
        brush.transform.localPosition = new Vector3(0, 0, -0.02f);
        Brush brushComponent = brush.AddComponent<Brush>();
        brush.AddComponent<MeshRenderer>();
        brush.GetComponent<MeshRenderer>().sharedMaterial = mat;
        brush.AddComponent<MeshFilter>();

        GameObject outline = new GameObject("Outline");
        outline.transform.parent = brush.transform;
        outline.AddComponent<MeshRenderer>();
        outline.GetComponent<MeshRenderer>().sharedMaterial = outlineMaterial;
        outline.AddComponent<MeshFilter>();
        brush.GetComponent<Brush>().outline = outline;
        outline.transform.localPosition = new Vector3(0, 0, -0.01f);

        return brushComponent;
    }

    public static Mesh UpdateBrushes(PaintablePlane plane)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();

        // Each quad samples one atlas cell of size 1/tileCount. For example, tileCount 8 gives
        // 0.125, and tileOffset (2,3) puts the first quad's UV origin at (0.25, 0.375) before the
        // V flip.
        float textureSize = 1f / plane.tileCount;
        int iVert = 0;
        // Builds one quad per cell, (|x|+1) by (|y|+1) cells. Mathf.Sign returns 1 for 0. So
        // selectionSize (2,-1) makes 3x2 = 6 quads stepping right and, because cy turns negative
        // and vertices use -cy, upward.
        for (int iy = 0; iy < Mathf.Abs(plane.selectionSize.y) + 1; iy++)
        {
            float cy = iy * Mathf.Sign(plane.selectionSize.y);
            for (int ix = 0; ix < Mathf.Abs(plane.selectionSize.x) + 1; ix++)
            {
                float cx = ix * Mathf.Sign(plane.selectionSize.x);

                vertices.Add(new Vector3(cx, -cy));
                vertices.Add(new Vector3(cx + 1, -cy));
                vertices.Add(new Vector3(cx + 1, -cy + 1));
                vertices.Add(new Vector3(cx, -cy + 1));

                Vector2 tileOffset = new Vector2(textureSize * (cx + plane.tileOffset.x),
                    textureSize * (plane.tileOffset.y + cy));

                uv.Add(new Vector2(0, textureSize) + tileOffset);
                uv.Add(tileOffset + new Vector2(textureSize, textureSize));
                uv.Add(new Vector2(textureSize, 0) + tileOffset);
                uv.Add(tileOffset);

                // Two triangles per quad over its four vertices; iVert advances by 4 so the
                // indices stay local to each quad.
                triangles.Add(iVert + 0);
                triangles.Add(iVert + 2);
                triangles.Add(iVert + 1);

                triangles.Add(iVert + 2);
                triangles.Add(iVert + 0);
                triangles.Add(iVert + 3);

                iVert += 4;
            }
        }

        // Every V is negated after building, e.g. (0.25, 0.5) becomes (0.25, -0.5).
        for (int iv = 0; iv < uv.Count; iv++)
        {
            uv[iv] = new Vector2(uv[iv].x, -uv[iv].y);
        }

        // Create mesh
        Mesh m = new Mesh();
        m.name = "brush";
        m.vertices = vertices.ToArray();
        m.uv = uv.ToArray();
        m.triangles = triangles.ToArray();
        m.RecalculateNormals();

        return m;
    }

    public void UpdateBrush(PaintablePlane plane)
    {
        // Meshes made with new Mesh stay alive until destroyed, so the previous mesh is destroyed
        // before each rebuild. Each child gets its own fresh mesh rather than sharing the
        // parent's.
        DestroyImmediate(GetComponent<MeshFilter>().sharedMesh);
        GetComponent<MeshFilter>().sharedMesh = UpdateBrushes(plane);
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject go = transform.GetChild(i).gameObject;
            DestroyImmediate(go.GetComponent<MeshFilter>().sharedMesh);
            go.GetComponent<MeshFilter>().sharedMesh = UpdateBrushes(plane);
        }
    }

    public void Destroy()
    {
        DestroyImmediate(this.gameObject);
    }

    /// <summary>
    /// ExecuteInEditMode makes Update run in the editor, so the brush removes itself as soon as
    /// play mode begins or its plane is unset or leaves edit mode.
    /// </summary>
    void Update()
    {
        if (Application.isPlaying)
            Destroy();
        else if (plane == null || !plane.inEditMode)
            Destroy();
    }
}
