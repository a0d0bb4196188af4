using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyneRa.Common.InputSystem
{
    /// <summary>
    /// Standalone input module that also answers whether a touch or the mouse is over UI (an object
    /// on the "UI" layer) or over an object with a given tag, and which kind of device runs.
    /// </summary>
    public class StandaloneInputModuleExtent : StandaloneInputModule
    {
        private const string UILayerName = "UI";
        private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();

        /// <summary>
        /// The object the mouse pointer was over when the module last processed input.
        /// </summary>
        public GameObject GameObjectUnderPointerMouse()
        {
            PointerEventData lastPointer = GetLastPointerEventData(kMouseLeftId);
            return lastPointer != null ? lastPointer.pointerCurrentRaycast.gameObject : null;
        }

        public bool IsTouchOverUI(Touch touch) => IsOverUI(touch.position);

        public bool IsMouseOverUI() => IsOverUI(Input.mousePosition);

        /// <summary>
        /// With checkParents, an object whose parent carries the tag also counts.
        /// </summary>
        public bool IsTouchOverTag(Touch touch, string tag, bool checkParents) => IsOverTag(touch.position, tag, checkParents);

        public bool IsMouseOverTag(string tag, bool checkParents) => IsOverTag(Input.mousePosition, tag, checkParents);

        public bool IsDesktopPlatform() => !Application.isMobilePlatform;

        /// <summary>
        /// A Chromebook with a mouse runs the Android player but is driven like a desktop.
        /// </summary>
        public bool IsMobilePlatform() => Application.isMobilePlatform && !IsChromebookPlatformHasMouse();

        public bool IsChromebookPlatformHasMouse()
        {
            return Application.platform == RuntimePlatform.Android
                && SystemInfo.deviceModel.ToLower().Contains("chromebook")
                && Input.mousePresent;
        }

        private bool IsOverUI(Vector2 screenPosition)
        {
            int uiLayer = LayerMask.NameToLayer(UILayerName);
            foreach (RaycastResult result in RaycastAt(screenPosition))
            {
                if (result.gameObject != null && result.gameObject.layer == uiLayer)
                    return true;
            }
            return false;
        }

        private bool IsOverTag(Vector2 screenPosition, string tag, bool checkParents)
        {
            foreach (RaycastResult result in RaycastAt(screenPosition))
            {
                for (Transform current = result.gameObject != null ? result.gameObject.transform : null; current != null; current = checkParents ? current.parent : null)
                {
                    if (current.CompareTag(tag))
                        return true;
                }
            }
            return false;
        }

        private List<RaycastResult> RaycastAt(Vector2 screenPosition)
        {
            _raycastResults.Clear();
            EventSystem system = eventSystem != null ? eventSystem : EventSystem.current;
            if (system == null)
                return _raycastResults;
            system.RaycastAll(new PointerEventData(system) { position = screenPosition }, _raycastResults);
            return _raycastResults;
        }
    }
}
