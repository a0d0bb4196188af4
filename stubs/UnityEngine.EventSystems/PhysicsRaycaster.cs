// Stand-in for UnityEngine.EventSystems.PhysicsRaycaster (Unity UI): reports the 3D colliders under a pointer in its camera's viewport, nearest first,
// on the layers both its event mask and its camera's culling mask hold (Unity's finalEventMask).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class PhysicsRaycaster : BaseRaycaster
    {
        public LayerMask eventMask { get; set; } = Physics.DefaultRaycastLayers;

        public override Camera eventCamera => GetComponent<Camera>();

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera;
            if (cam == null || !cam.pixelRect.Contains(eventData.position)) return;
            var ray = cam.ScreenPointToRay(eventData.position);
            int index = resultAppendList.Count;
            foreach (var hit in Physics.RaycastAll(ray, Mathf.Infinity, cam.cullingMask & eventMask).OrderBy(h => h.distance))
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject,
                    module = this,
                    distance = hit.distance,
                    index = index++,
                    worldPosition = hit.point,
                    worldNormal = hit.normal,
                    screenPosition = eventData.position
                });
            }
        }
    }
}
