/*
 * An asset holding the two world points of a dimension, read by ShowLinearDimensions for length
 * and label position.
 */
using UnityEngine;

namespace Sketch.UI
{
    [CreateAssetMenu(fileName = "scriptable_object_dimension.asset", menuName = "Soap/ScriptableVariables/Dimension")]
    public class ScriptableObjectDimension : ScriptableObject
    {
        public Vector3 toPoint;
        public Vector3 fromPoint;
    }
}
