/*
 * Sets the global shader colour _DungeonAmbient from its field once, when Start runs, in edit mode
 * too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DungeonAmbient : MonoBehaviour {
    public Color dungeonAmbient = new Color(.5f, .5f, .5f, 0);

    private void SetupColor()
    {
        Shader.SetGlobalColor("_DungeonAmbient", dungeonAmbient);
    }

    void Start () {
        SetupColor();
    }
}
