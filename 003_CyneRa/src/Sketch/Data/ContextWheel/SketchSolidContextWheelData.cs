/*
 * Solid context-wheel data-container asset, made from the Create menu, adding nothing to
 * GenericContextWeelData.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "SolidContextWheelData", menuName = "CustomContextWheel/DataContainer/SolidContextWheelData", order = 1)]
    public class SketchSolidContextWheelData : GenericContextWeelData
    {
    }
}
