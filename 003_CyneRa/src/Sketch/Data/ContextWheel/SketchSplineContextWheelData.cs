/*
 * Spline context-wheel data-container asset, made from the Create menu, adding nothing to
 * GenericContextWeelData.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "SplineContextWheelData", menuName = "CustomContextWheel/DataContainer/SplineContextWheelData", order = 1)]
    public class SketchSplineContextWheelData : GenericContextWeelData
    {
    }
}
