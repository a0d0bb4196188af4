/*
 * A Soap event asset, made from the Create menu, whose raised payload is a
 * ScriptableObjectDimension.
 */
using Obvious.Soap;
using UnityEngine;

namespace Sketch.UI
{
    [CreateAssetMenu(fileName = "scriptable_event_dimension.asset", menuName = "Soap/ScriptableEvents/Dimension")]
    public class ScriptableEventDimension : ScriptableEvent<ScriptableObjectDimension>
    {

    }
}
