/*
 * Marker component: ColorModifier starts collecting renderers only on objects that carry it.
 */
using UnityEngine;

public class ColorCanChange : MonoBehaviour { }
