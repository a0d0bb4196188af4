/*
 * Makes this object follow target in LateUpdate, copying its position and rotation after target
 * has moved in Update. When both objects have cameras, it also copies enabled state, field of view
 * or orthographic size, viewport rect and clip planes, as the match flags choose. The target's
 * camera is cached in Start and fetched again if target is swapped for another object.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class FollowObject : MonoBehaviour
    {
        public GameObject target;
        public bool matchEnabledState;
        public bool matchViewport = true, matchFOV = true, matchClipping;

        Camera targetCamera;
        Camera _camera;

        void Start()
        {
            if (target)
            {
                targetCamera = target.GetComponent<Camera>();
            }
            _camera = GetComponent<Camera>();
        }

        void LateUpdate()
        {
            //update position & rotation to match target
            if (target)
            {
                transform.position = target.transform.position;
                transform.rotation = target.transform.rotation;
                // Matching needs both cameras; if target had none in Start, targetCamera stays
                // null and matching never starts, even after target changes.
                if (_camera && targetCamera)
                {
                    if (targetCamera.gameObject != target)
                    {
                        targetCamera = target.GetComponent<Camera>();
                        if (!targetCamera)
                        {
                            // A new target without a Camera still gets its position and rotation
                            // copied; only the camera settings are skipped.
                            return;
                        }
                    }
                    if (matchEnabledState)
                    {
                        _camera.enabled = targetCamera.enabled;
                    }
                    if (matchFOV)
                    {
                        // Only the property for this camera's own projection is copied; an
                        // orthographic follower takes orthographicSize even from a perspective
                        // target.
                        if (_camera.orthographic)
                        {
                            _camera.orthographicSize = targetCamera.orthographicSize;
                        }
                        else
                        {
                            _camera.fieldOfView = targetCamera.fieldOfView;
                        }
                    }
                    if (matchViewport)
                    {
                        _camera.rect = targetCamera.rect;
                    }
                    if (matchClipping)
                    {
                        _camera.nearClipPlane = targetCamera.nearClipPlane;
                        _camera.farClipPlane = targetCamera.farClipPlane;
                    }
                }
            }
        }
    }
}
