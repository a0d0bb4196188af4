/*
 * Edge context-wheel data-container asset, made from the Create menu, adding nothing to
 * GenericContextWeelData.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "EdgeContextWheelData", menuName = "CustomContextWheel/DataContainer/EdgeContextWheelData", order = 1)]
    public class SketchEdgeContextWheelData : GenericContextWeelData
    {
    }
}
