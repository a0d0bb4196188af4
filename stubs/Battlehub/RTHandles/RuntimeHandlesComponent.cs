// Stand-in for Battlehub.RTHandles.RuntimeHandlesComponent (Battlehub Runtime Handles): the handles' shared appearance (scale, selection margin).
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class RuntimeHandlesComponent : MonoBehaviour
    {
        public float HandleScale = 1f;
        public float SelectionMargin = 1f;

        /// <summary>Finds the scene's appearance component, or creates one, when the reference is not set.</summary>
        public static void InitializeIfRequired(ref RuntimeHandlesComponent appearance)
        {
            if (appearance != null) return;
            appearance = FindObjectOfType<RuntimeHandlesComponent>();
            if (appearance == null) appearance = new GameObject("RuntimeHandlesComponent").AddComponent<RuntimeHandlesComponent>();
        }
    }
}
