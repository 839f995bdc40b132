/*
 * Unity component that only holds one public flag, false by default, settable per object in the
 * Inspector.
 */
using UnityEngine;

public class Removable : MonoBehaviour {

    public bool destroyAfterBatching = false;
}
