/*
 * Flags enum of point-in-polygon outcomes; IsOn is zero, the others separate bits.
 */
using System;

namespace Clipper2Lib
{
    [Flags]
    public enum PointInPolygonResult
    {
        IsOn = 0,
        IsInside = 1,
        IsOutside = 2
    };
}
