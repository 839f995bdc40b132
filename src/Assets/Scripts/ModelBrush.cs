/*
 * Edit-mode helper that destroys its own GameObject once the ModelPlane reference is missing or
 * reports inEditMode false.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ModelBrush : MonoBehaviour {
    public ModelPlane mp;

    void Update()
    {
        if (!mp || !mp.inEditMode)
        {
            DestroyImmediate(this.gameObject);
        }
    }
}
