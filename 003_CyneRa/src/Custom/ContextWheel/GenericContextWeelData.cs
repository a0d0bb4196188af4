using System.Collections.Generic;
using UnityEngine;

namespace Custom.ContextWheel
{
    /// <summary>
    /// Describes one level of a context wheel. ParentData is not serialized and is set at runtime
    /// to allow going back a level.
    /// </summary>
    [CreateAssetMenu(fileName = "ContextWheelDataContainer", menuName = "CustomContextWheel/DataContainer/ContextWheelDataContainer", order = 1)]
    public class GenericContextWeelData : ScriptableObject
    {
        public string type;
        public string contextWheelName;
        //Only used for in-scene display
        public Vector3 sceneLocalPosOffset;
        //Only used for in-scene display
        public Vector3 overrideSceneScale;
        //Only used for screenspace display, local position of the UI element
        public Vector3 localUISpacePosOffset;
        //Only used for screenspace display, override the scale of the UI element
        public Vector3 overrideUISpaceScale;
        public List<GenericContextWheelAction> contextWheelActions;
        public GenericContextWeelData ParentData { get; set; }
    }
}
