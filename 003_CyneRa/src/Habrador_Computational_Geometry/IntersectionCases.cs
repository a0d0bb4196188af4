/*
 * Intersection outcome: inside, on an edge, or no intersection.
 */
using UnityEngine;

namespace Habrador_Computational_Geometry
{
    public enum IntersectionCases
    {
        IsInside,
        IsOnEdge,
        NoIntersection
    }
}
