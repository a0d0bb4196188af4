/*
 * Carries one in-scene UI spawn request: the object to follow, an optional payload, a local
 * position offset and a scale.
 */
namespace CyneRa.PlanetCollabScene.UI
{
    using UnityEngine;

    [System.Serializable]
    public class InSceneUIRequest
    {
        public GameObject targetObject;
        public object customData;
        public Vector3 posOffset = Vector3.zero;
        public Vector3 overrideScale = Vector3.one;
    }
}
