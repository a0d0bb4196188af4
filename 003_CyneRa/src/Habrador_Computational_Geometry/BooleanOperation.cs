/*
 * Four boolean operations between shapes, with Intersection first as the zero default.
 */
using UnityEngine;

namespace Habrador_Computational_Geometry
{
    public enum BooleanOperation
    {
        Intersection,
        Difference,
        ExclusiveOr,
        Union
    }
}
