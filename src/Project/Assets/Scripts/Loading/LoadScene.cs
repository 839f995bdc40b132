/*
 * Runs a loading screen in one coroutine. It fades a texture in over fadeTime, optionally waits
 * for game vars to download, and waits until nextScene can be loaded. It then loads that scene
 * additively, waits two frames, fades the texture out and destroys both root and itself. Fades use
 * ZalvovexTime.realTime and a smoothstep curve.
 */
using UnityEngine;
using System.Collections;

public class LoadScene : MonoBehaviour
{
    public UITexture texture;
    [GameVar(true, "")]
    public float fadeTime = 2.0f;
    [GameVar(true, "")]
    public float displayTime = 2.0f;
    [GameVar(true, "")]
    public bool loadGameVars = true;

    public string nextScene = "EmptyScene";

    public GameObject root;

    void Start()
    {
        StartCoroutine(DoLoad());
    }

    IEnumerator DoLoad()
    {
        // Starts invisible, and the extra frame lets the first fade sample begin from a rendered
        // frame.
        texture.alpha = 0;
        yield return null;

        float start = ZalvovexTime.realTime;
        while (ZalvovexTime.realTime < start + fadeTime)
        {
            // Example: with fadeTime 2, 0.5 s after start the ratio is 0.25.
            float ratio = Mathf.InverseLerp(start, start + fadeTime, ZalvovexTime.realTime);

            texture.alpha = ZalvovexMath.SmoothStep(ratio, 0, 1);
            yield return null;
        }
        // The loop can exit before ratio reaches 1, so full opacity is set explicitly.
        texture.alpha = 1;

        if (loadGameVars)
        {
            yield return StartCoroutine(ZalvovexUtils.Singleton<GameVarManager>.Instance.DownloadGameVars());
        }
        yield return null;

        // Polls once per frame until the scene is available.
        while (!Application.CanStreamedLevelBeLoaded(nextScene))
        {
            yield return null;
        }

        Application.LoadLevelAdditive(nextScene);
        yield return null;

        yield return null;
        start = ZalvovexTime.realTime;
        while (ZalvovexTime.realTime < start + fadeTime)
        {
            float ratio = Mathf.InverseLerp(start, start + fadeTime, ZalvovexTime.realTime);
            // Runs the same curve backwards, from 1 down to 0.
            texture.alpha = ZalvovexMath.SmoothStep(1 - ratio, 0, 1);
            yield return null;
        }
        
        // Both the loading root and this object are destroyed once the fade-out ends.
        Destroy(root);
        Destroy(gameObject);
    }
}
