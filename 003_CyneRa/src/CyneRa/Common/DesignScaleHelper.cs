/*
 * Computes a uniform scale that keeps a design mesh's size between a minimum and maximum multiple
 * of a reference skinned mesh's world size. The limit method builds the two per-axis sizes and
 * uses GetMinmumScalePoint to find the factor. When the design is already inside the range, or the
 * input is invalid, it returns Vector3.one.
 */
using System;
using UnityEngine;

namespace CyneRa.Common
{
    public static class DesignScaleHelper
    {
        public const float MinScale = 0.25f;
        public const float MaxScale = 10f;

        /// <summary>
        /// When true, rejected parameters are logged.
        /// </summary>
        public static bool IsDebugMode = true;


        /// <summary>
        /// A min or max of 0 selects the MinScale (0.25) or MaxScale (10) default. A null mesh
        /// holder, a negative limit, or a min above a positive max returns Vector3.one instead of a
        /// computed scale.
        /// </summary>
        public static Vector3 LimitObjectScaleWithReferenceObjectWithStandardScale(MeshFilter scaleObject, SkinnedMeshRenderer referenceObject, float minScale = 0, float maxScale = 0)
        {
            if (scaleObject == null || referenceObject == null || (maxScale > 0 && minScale > maxScale) || minScale < 0 || maxScale < 0)
            {
                if (IsDebugMode)
                {
                    Debug.Log($"[<color=blue>DesignScaleHelper</color>]: <color=red>invalid parameter at ScaleHelper.</color>");
                }

                return Vector3.one;
            }

            if(minScale == 0)
            {
                minScale = MinScale;
            }

            if (maxScale == 0)
            {
                maxScale = MaxScale;
            }

            // The design's mesh bounds are taken at 0.1 of their size on every axis, ignoring its
            // transform, while the reference size includes the renderer's lossyScale.
            var scaleObjectSize = Vector3.Scale(scaleObject.sharedMesh.bounds.size, new Vector3(0.1f, 0.1f, 0.1f));
            var standardObjectSize = Vector3.Scale(referenceObject.sharedMesh.bounds.size, referenceObject.transform.lossyScale);

            // A design larger than the maximum on any axis is shrunk to fit, and one smaller than the
            // minimum on every axis is enlarged until it reaches it; otherwise its scale is kept.
            // For example, reference (1,1,1) with max 10 gives (10,10,10); against a design size
            // of (2,4,5) the smallest ratio is 10/5 = 2.
            if (GetMinmumScalePoint(standardObjectSize * maxScale, scaleObjectSize) < 1f)
            {
                var scalePoint = GetMinmumScalePoint(standardObjectSize * maxScale, scaleObjectSize);
                return new Vector3(scalePoint, scalePoint, scalePoint);
            }
            else if(GetMinmumScalePoint(standardObjectSize * minScale, scaleObjectSize) > 1f)
            {
                var scalePoint = GetMinmumScalePoint(standardObjectSize * minScale, scaleObjectSize);
                return new Vector3(scalePoint, scalePoint, scalePoint);
            }

            return Vector3.one;
        }

        /// <summary>
        /// Each axis must differ by strictly less than the tolerance, so a difference of exactly
        /// 0.01 counts as unequal.
        /// </summary>
        public static bool AreVectorsEqual(Vector3 v1, Vector3 v2, float tolerance = 0.01f)
        {
            return Mathf.Abs(v1.x - v2.x) < tolerance &&
                   Mathf.Abs(v1.y - v2.y) < tolerance &&
                   Mathf.Abs(v1.z - v2.z) < tolerance;
        }

        /// <summary>
        /// Returns the largest per-axis ratio v1/v2. A zero component in v2 makes that ratio
        /// infinite, or NaN for 0/0.
        /// </summary>
        public static float GetMaximumScalePoint(Vector3 v1, Vector3 v2)
        {
            var scaleX = v1.x / v2.x;
            var scaleY = v1.y / v2.y;
            var scaleZ = v1.z / v2.z;

            return Math.Max(Math.Max(scaleX, scaleY), scaleZ);
        }

        /// <summary>
        /// Returns the smallest per-axis ratio v1/v2, the factor at which v2 first reaches v1 on
        /// some axis. For example, (1,2,3) against (2,2,2) gives 0.5.
        /// </summary>
        public static float GetMinmumScalePoint(Vector3 v1, Vector3 v2)
        {
            var scaleX = v1.x / v2.x;
            var scaleY = v1.y / v2.y;
            var scaleZ = v1.z / v2.z;

            return Math.Min(Math.Min(scaleX, scaleY), scaleZ);
        }
    }

}
