/*
 * Turns this object once, at Start, toward a camera, which defaults to the main camera.
 */
using UnityEngine;

public class SimpleBillboard : MonoBehaviour
{
    public Camera cameraToLookAt;
    public bool ignoreXZ = true;

	void Start ()
	{
        if (!cameraToLookAt)
            cameraToLookAt = Camera.main;
        if (ignoreXZ)
        {
            Vector3 towardsCamera = cameraToLookAt.transform.position - transform.position;

            // Only the vertical offset remains, so the target becomes the camera position at this
            // object's height and the object turns only around its vertical axis.
            towardsCamera.x = 0;
            towardsCamera.z = 0;

            transform.LookAt(cameraToLookAt.transform.position - towardsCamera);
        }
        else
        {
            // An orthographic camera makes the object face along the camera's forward with the
            // camera's up, keeping it parallel to the view plane.
            if (cameraToLookAt.isOrthoGraphic)
            {
                transform.LookAt(transform.position + cameraToLookAt.transform.rotation * Vector3.forward,
                    cameraToLookAt.transform.rotation * Vector3.up);
            }
            else
            {
                transform.LookAt(cameraToLookAt.transform.position);
            }
        }
	}
}
