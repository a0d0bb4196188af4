using System;
using System.Linq;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    public static class CameraFSMHelper
    {
        // The names the camera FSM and its states use for CameraFSMConstants' values; the change-state
        // event is the state queue's own.
        public const string FSM_EVENT_ONCHANGESTATE = Custom.Tool.CustomStateQueueGeneric.OnTryChangeState;
        public const string FSM_EXTERNAL_EVENT_INIT = CameraFSMConstants.CameraFSMEvent_InitExternal;
        public const string FSM_EXTERNAL_EVENT_CHANGECAMERA = CameraFSMConstants.CameraFSMEvent_ChangeCameraExternal;
        public const string FSM_EXTERNAL_EVENT_DISPOSE = CameraFSMConstants.CameraFSMEvent_DisposeExternal;
        public const string FSM_EXTERNAL_EVENT_SENSITIVITY = CameraFSMConstants.CameraFSMEvent_OnSensitivitySettingsChange;
        public const string CAMERA_EVENT_SETLAYERMASK = CameraFSMConstants.CameraFSMEvent_SetLayerMask;
        public const string FSM_EVENT_ON_CAMERA_TRANSITION_FINISH = CameraFSMConstants.CameraFSMEvent_OnCameraTransitionFinish;
        public const string FSM_EVENT_ON_ENABLE_CAMERA_INPUT = CameraFSMConstants.CameraFSMEvent_OnEnableCameraInput;
        public const string FSM_EVENT_ON_DISABLE_CAMERA_INPUT = CameraFSMConstants.CameraFSMEvent_OnDisableCameraInput;
        public const string CAMERAFSM_TARGET = CameraFSMConstants.CameraFSM_TargetTransform;
        public const string CAMERAFSM_SENSITIVITY = CameraFSMConstants.CameraFSM_Sensitivity;
        public const string CAMERAFSM_FINALPOSITION = CameraFSMConstants.CameraFSM_CameraFinalPosition;
        public const string CAMERAFSM_FINALROTATION = CameraFSMConstants.CameraFSM_CameraFinalRotation;
        public const string CAMERAFSM_ZOOMDISTANCE = CameraFSMConstants.CameraFSM_CameraZoomDistance;
        public const string CAMERAFSM_TOPDOWN_POSITIONOFFSET = CameraFSMConstants.CameraFSM_TopDownPositionOffset;
        public const string CAMERAFSM_TOPDOWN_ROTATE = CameraFSMConstants.CameraFSM_TopDownRotate;
        public const string CAMERA_RENDERTEXTURE = CameraFSMConstants.CameraFSM_CameraRenderTexture;

        /// <summary>
        /// Clamps an angle between two values. If a cannot be clamped between the two values due to the infinite nature of angles,
        /// it determines which angle is closer to a and uses that instead of clamping.
        /// </summary>
        /// <param name="a">The angle to be clamped. Can be any value.</param>
        /// <param name="min">The minimum value you wish to clamp a within.</param>
        /// <param name="max">The maximum value you wish to clamp a within.</param>
        /// <returns>Returns an angle clamped between min and max. If it cannot force a in between the two angles, then it gets as close as possible.</returns>
        public static float ClampAngle(float a, float min, float max)
        {
            // Unwrapping max first guarantees max >= min, so a [350, 10] range becomes [350, 370]
            // and the wrap loops below terminate.
            while (max < min) { max += 360; }
            // Shift a down by full turns until it is not above max, then up until it is not below
            // min; e.g. a=400, min=-30, max=30 ends at 40.
            while (a > max)
            {
                a -= 360;
            }

            while (a < min)
            {
                a += 360;
            }

            // Still above max means a sits in the gap outside the range; compare against the gap's
            // midpoint (range midpoint plus 180) to pick the nearer bound. With min=-30, max=30:
            // a=40 returns 30, a=300 returns -30.
            if (a > max)
            {
                if (a - (max + min) * 0.5f < 180.0f)
                {
                    return max;
                }
                else
                {
                    return min;
                }
            }

            return a;
        }

        public static Vector3 GetCameraForward(Transform cameraTransform)
        {
            // Zeroing y before normalising keeps movement on the horizontal plane; a camera
            // looking straight down yields a zero vector here.
            Vector3 forward = cameraTransform.forward;
            forward.y = 0f;
            return forward.normalized;
        }

        public static Vector3 GetCameraRight(Transform cameraTransform)
        {
            Vector3 right = cameraTransform.right;
            right.y = 0f;
            return right.normalized;
        }

        /// <summary>
        /// Returns how far along direction the camera may sit before the nearest unfiltered
        /// obstacle, backed off by minimumDistanceFromObstacles. E.g. hit at 5, margin 0.5, max 8
        /// gives 4.5; a hit at 0.3 still gives 0.5 because the margin is also the lower bound.
        /// </summary>
        public static float GetObstacleAdjustedPosition(
            Vector3 rayOrigin,
            Vector3 direction,
            float maxDistance,
            float minimumDistanceFromObstacles,
            float sphereRadius,
            LayerMask layerMask,
            Transform ignoreTransform = null,
            string[] tagsToIgnore = null)
        {
            // A near-zero direction cannot be normalised into a cast direction, so the full
            // distance is reported unchanged.
            if (direction.sqrMagnitude <= Mathf.Epsilon)
            {
                return maxDistance;
            }

            Vector3 directionNormalized = direction.normalized;
            RaycastHit[] hits = Physics.SphereCastAll(rayOrigin, sphereRadius, directionNormalized, maxDistance, layerMask, QueryTriggerInteraction.Ignore);
            
            if (hits.Length == 0)
            {
                return maxDistance;
            }

            // SphereCastAll returns hits in no guaranteed order, so they are sorted nearest first
            // before filtering.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                // IsChildOf also matches the transform itself, so every collider under
                // ignoreTransform is skipped.
                if (ignoreTransform != null && (hit.transform == ignoreTransform || hit.transform.IsChildOf(ignoreTransform)))
                {
                    continue;
                }
        
                // Skip if the hit transform has one of the specified tags
                if (tagsToIgnore != null && tagsToIgnore.Length > 0 && tagsToIgnore.Contains(hit.transform.tag))
                {
                    continue;
                }

                // Valid hit, return the adjusted distance
                return Mathf.Clamp(hit.distance - minimumDistanceFromObstacles, minimumDistanceFromObstacles, maxDistance);
            }

            // No valid hit found, return the maximum distance
            return maxDistance;
        }
        
        /// <summary>
        /// Same search as GetObstacleAdjustedPosition but returns the world position; a near-zero
        /// direction returns origin rather than a distance.
        /// </summary>
        public static Vector3 GetObstacleAdjustedPositionVector3(
            Vector3 origin,
            Vector3 direction,
            float maxDistance,
            float minimumDistanceFromObstacles,
            float sphereRadius,
            LayerMask layerMask,
            Transform ignoreTransform = null,
            string[] tagsToIgnore = null)
        {
            // Return immediately if the direction vector is too small to be meaningful
            if (direction.sqrMagnitude <= Mathf.Epsilon)
            {
                return origin; // No movement possible, return original position
            }

            // Normalize the direction
            Vector3 directionNormalized = direction.normalized;

            // Perform the sphere cast
            RaycastHit[] hits = Physics.SphereCastAll(origin, sphereRadius, directionNormalized, maxDistance, layerMask, QueryTriggerInteraction.Ignore);

            // Return the maximum distance position if no hit is detected
            if (hits.Length == 0)
            {
                return origin + directionNormalized * maxDistance;
            }

            // Sort hits by distance to make sure we handle the closest object first
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            // Loop through all hits to find the first valid (non-filtered) collider
            foreach (RaycastHit hit in hits)
            {
                // Skip if this hit is the surface we want to ignore
                if (ignoreTransform != null && (hit.transform == ignoreTransform || hit.transform.IsChildOf(ignoreTransform)))
                {
                    continue; // Skip this hit and check the next one
                }

                // Skip if the hit transform has one of the specified tags
                if (tagsToIgnore != null && tagsToIgnore.Length > 0 && tagsToIgnore.Contains(hit.transform.tag))
                {
                    continue; // Skip this hit and check the next one
                }

                // Valid hit found, calculate the adjusted distance
                float adjustedDistance = Mathf.Clamp(hit.distance - minimumDistanceFromObstacles, minimumDistanceFromObstacles, maxDistance);
                return origin + directionNormalized * adjustedDistance;
            }

            // No valid hit found, return the position at the maximum distance
            return origin + directionNormalized * maxDistance;
        }

        /// <summary>
        /// Scales a raw sensitivity down by three with a floor of 0.01, so 0 or negative input
        /// still gives 0.01; e.g. 1.5 becomes 0.5.
        /// </summary>
        public static float AdjustCameraSensitivityRange(float value)
        {
            value /= 3;
            value = value < 0.01f ? 0.01f : value;
            return value;
        }
        
        
        /// <summary>
        /// Maps a screen pixel to render texture pixels by scaling each axis; e.g. x=960 on a
        /// 1920-wide screen with a 1024-wide texture gives 512.
        /// </summary>
        public static Vector2 ConvertScreenToRTSpace(Vector2 screenPos, RenderTexture rt)
        {
            float scaleX = (float)rt.width / Screen.width;
            float scaleY = (float)rt.height / Screen.height;
            return new Vector2(screenPos.x * scaleX, screenPos.y * scaleY);
        }
    }
}
