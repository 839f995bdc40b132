/*
 * Draws the aim as a two-point LineRenderer whose material colour is colorMask scaled by charge;
 * for example, a charge of 0.5 halves every channel, alpha included.
 */
using UnityEngine;

public class SimpleAimLine : AimLine
{

    public Color colorMask = Color.white;

    LineRenderer lrend;
    void Awake()
    {
        lrend = GetComponent<LineRenderer>();
        lrend.SetVertexCount(2);
    }

    public override void SetCharge(float charge, Vector3 from, Vector3 to)
    {
        lrend.material.color = colorMask * charge;
        lrend.SetPosition(0, from);
        lrend.SetPosition(1, to);
    }
}
