/*
 * Declares a MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;

public class OnDeathBase : MonoBehaviour {

}
