// Stand-in for Battlehub.RTHandles.RuntimeSceneInput (Battlehub Runtime Handles): the scene window's input handling (selection
// clicks and camera keys, which the stand-in leaves to the app's own input).
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class RuntimeSceneInput : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnDestroy() { }
    }
}
