/*
 * Full-screen post effect that blits each frame through material. It first writes _RevLuminShift
 * as 1 / (1 − _LuminShift), so a shift of 0.2 gives 1.25.
 */
using UnityEngine;

public class PlayerLightPP : MonoBehaviour
{

    public Material material;
    // Use this for initialization
    void Start()
    {
        material.SetFloat("_RevLuminShift", 1 / (1 - material.GetFloat("_LuminShift")));
    }

    void Update()
    {
        material.SetFloat("_RevLuminShift", 1 / (1 - material.GetFloat("_LuminShift")));
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {

        // Keeps the source's color but discards its depth contents before the blit.
        source.DiscardContents(false, true);
        Graphics.Blit(source, destination, material);
    }
}
