/*
 * Empty subclass of the generic wheel data whose only addition is a Create Asset menu entry for
 * point wheels.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "CPointContextWheelData",
        menuName = "CustomContextWheel/DataContainer/CPointContextWheelData", order = 1)]
    public class SketchCPointContextWheelData : GenericContextWeelData
    {
    }
}
