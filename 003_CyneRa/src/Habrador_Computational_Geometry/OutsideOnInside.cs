/*
 * Three-way position result: outside, on or inside. Outside is zero.
 */
using UnityEngine;

namespace Habrador_Computational_Geometry
{
    public enum OutsideOnInside
    {
        Outside,
        On,
        Inside
    }
}
