/*
 * Registers the component with HighlightManager whenever it is enabled, retrying once after 0.1
 * seconds if the manager has not yet run Awake, and unregisters it on destroy.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class Highlightable : MonoBehaviour
    {
        /// <summary>
        /// This field, not the GameObject name, is what Highlight matches.
        /// </summary>
        public string name;
        public Transform highlightTrans;
        public Vector3 scale = Vector3.one;
        public float size;
        public float rotation;
        public GameObject highlightOverride; //will use this instead of the arrows if it's set
        public bool flipped;
        public bool in3d;

        private void OnEnable()
        {
            if (HighlightManager.Instance != null)
            {
                HighlightManager.Instance.Register(this);
            }
            else
            {
                Invoke(nameof(RegisterHighlight), 0.1f);
            }
        }

        private void RegisterHighlight()
        {
            HighlightManager.Instance.Register(this);
        }

        private void OnDestroy()
        {
            HighlightManager.Instance.Unregister(this);
        }
    }
}
