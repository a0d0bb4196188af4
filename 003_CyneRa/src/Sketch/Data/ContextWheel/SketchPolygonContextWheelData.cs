/*
 * Polygon context-wheel data-container asset, made from the Create menu, adding nothing to
 * GenericContextWeelData.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "PolygonContextWheelData", menuName = "CustomContextWheel/DataContainer/PolygonContextWheelData", order = 1)]
    public class SketchPolygonContextWheelData : GenericContextWeelData
    {
    }
}
