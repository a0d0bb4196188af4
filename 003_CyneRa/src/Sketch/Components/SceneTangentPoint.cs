/*
 * Turns a scene object into a draggable tangent handle. Each frame it polls the left mouse button,
 * and a drag starts only when a click's raycast on the "3DScene" layer hits this object. While
 * dragging, the handle follows the ray hit. On release it reports its position, as local X and Z
 * on the parent surface, through OnTangentValueChanged together with whether it is the incoming
 * tangent. Its own collider is off during a drag, so the follow raycast lands on what lies beneath
 * rather than on the handle.
 */
using System;
using CyneRa.Common;
using Sketch.Core;
using Unity.Mathematics;
using UnityEngine;

namespace Sketch.Components
{
    public class SceneTangentPoint : MonoBehaviour
    {
        /// <summary>
        /// Per-instance callback. The bool is IsTangentIn, and the vector is the surface-local
        /// position with Y fixed at 0.
        /// </summary>
        public Action<bool, Vector3> OnTangentValueChanged;

        [SerializeField] private bool _isTangentIn;
        [SerializeField] private Collider _attachedCollider;
        [SerializeField] private SketchOnSurface _parentSurface;

        public bool IsTangentIn => _isTangentIn;
        public bool IsDragging { get; private set; }
        
        private void Update()
        {
            DebugDragHandle();
        }

        void DebugDragHandle()
        {
            // Clicks over UI never start a drag; releasing over UI still ends an active one.
            if (UICanvasHelper.IsPointerOnUI("UI") && !(IsDragging && Input.GetMouseButtonUp(0))) return;
            
            //--detect down event
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);

                //--detect collider raycast
                if (Physics.Raycast(ray, out var hit, Mathf.Infinity, LayerMask.GetMask("3DScene")))
                {
                    //--tap object matched
                    //--ignore if tapped over than self collider
                    if (hit.collider.gameObject == gameObject)
                    {
                        // Disabling the collider keeps the follow raycasts from hitting the handle
                        // itself.
                        IsDragging = true;
                        _attachedCollider.enabled = false;
                    }
                }
                else
                {
                    // A click that hits nothing on the layer clears any drag state. A click on
                    // some other object on the layer leaves the state as it is.
                    IsDragging = false;
                    _attachedCollider.enabled = true;
                }
            }
            //--detect any mouse up event
            else if (Input.GetMouseButtonUp(0))
            {
                // Listeners get one value per drag, sent on release, not one per frame.
                if (IsDragging)
                {
                    IsDragging = false;
                    _attachedCollider.enabled = true;
                    // The value reported is where the handle was last placed by a successful
                    // raycast.
                    OnTangentValueChanged?.Invoke(IsTangentIn, ConvertToLocalSurfaceXZ(transform.position));
                }
            }


            // This also runs in the frame the drag starts, so the handle jumps to the hit point at
            // once.
            if (IsDragging)
            {
                Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);

                //--detect collider raycast
                if (Physics.Raycast(ray, out var hit, Mathf.Infinity, LayerMask.GetMask("3DScene")))
                {
                    // If the ray misses, the handle stays where it was.
                    gameObject.transform.position = hit.point;
                }
            }
        }

        //convert to local XZ
        Vector3 ConvertToLocalSurfaceXZ(Vector3 targetWorldPos)
        {
            // The 2D result's x and y become the X and Z of the returned vector.
            var vec2Pos = SketchPlanePoint.GetNodeLocalPosFromSurface(_parentSurface.transform, targetWorldPos);
            return new Vector3(vec2Pos.x, 0, vec2Pos.y);
        }

        /// <summary>
        /// Also runs from the inspector's context menu, to push the current value without dragging.
        /// </summary>
        [ContextMenu("RefreshTangentValue")]
        public void RefreshTangentValue()
        {
            OnTangentValueChanged?.Invoke(IsTangentIn, ConvertToLocalSurfaceXZ(transform.position));
        }

    }
}
