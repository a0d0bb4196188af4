// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): reports the graphics of its canvas under a pointer, the one drawn last
// (last in the hierarchy) first, as Unity's: an active graphic that takes raycasts, whose rect holds the point (a screen-space overlay
// canvas's points are screen points; another canvas's are seen through its camera) and that no canvas group above it keeps from raycasts.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var graphics = GetComponentsInChildren<Graphic>();
            int index = resultAppendList.Count;
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var graphic = graphics[i];
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphic.rectTransform == null || !BlocksRaycasts(graphic.transform)
                    || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, eventCamera))
                    continue;
                resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, module = this, index = index++, screenPosition = eventData.position });
            }
        }

        /// <summary>Whether the canvas groups above the object (up to one that ignores its parents' groups) let raycasts reach it.</summary>
        static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) return true;
                }
            return true;
        }
    }
}
