// Stand-in for RageSplinePoint (RageSpline): a spline point with its in and out control handles (relative to the point).
using System;
using UnityEngine;

[Serializable]
public class RageSplinePoint
{
    public Vector3 point;
    public Vector3 inCtrl;
    public Vector3 outCtrl;
    public float widthMultiplier = 1f;
    public bool natural = true;

    public RageSplinePoint() { }

    public RageSplinePoint(Vector3 point, Vector3 inCtrl, Vector3 outCtrl, float widthMultiplier, bool natural)
    {
        this.point = point; this.inCtrl = inCtrl; this.outCtrl = outCtrl; this.widthMultiplier = widthMultiplier; this.natural = natural;
    }

    public RageSplinePoint Clone() { return new RageSplinePoint(point, inCtrl, outCtrl, widthMultiplier, natural); }
}
