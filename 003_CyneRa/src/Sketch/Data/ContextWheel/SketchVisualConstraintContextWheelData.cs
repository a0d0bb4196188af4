/*
 * Constraint context-wheel data-container asset, made from the Create menu, adding nothing to
 * GenericContextWeelData.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "ConstraintContextWheelData", menuName = "CustomContextWheel/DataContainer/ConstraintContextWheelData", order = 1)]
    public class SketchVisualConstraintContextWheelData : GenericContextWeelData
    {
    }
}
