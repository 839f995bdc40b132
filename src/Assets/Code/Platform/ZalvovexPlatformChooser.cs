/*
 * Registers this game object with the ZalvovexInput singleton under the selector set in the
 * inspector when it starts, and removes it on destroy. With no selector nothing is registered, so
 * OnDestroy finds inputObject null and removes nothing.
 */
using UnityEngine;

public class ZalvovexPlatformChooser : MonoBehaviour
{
    public ZalvovexInput.InputObject.Selector selector;

    ZalvovexInput.InputObject inputObject;

    void Start()
    {
        if (selector == null)
            return;

        inputObject = new ZalvovexInput.InputObject();
        inputObject.selector = selector;
        inputObject.obj = gameObject;
        ShmUtils.Singleton<ZalvovexInput>.Instance.AddPlatformObject(inputObject);
    }

    void OnDestroy()
    {
        if (inputObject != null && ShmUtils.Singleton<ZalvovexInput>.Instance)
            ShmUtils.Singleton<ZalvovexInput>.Instance.RemovePlatformObject(inputObject);
    }
}
