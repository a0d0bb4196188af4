/*
 * Transform extensions for the runtime gizmos: two ways to rescale an object while a world pivot
 * point stays fixed, and a center lookup that uses the renderer bounds of one object or of its
 * whole hierarchy.
 */
using UnityEngine;

namespace RuntimeGizmos
{
    public static class ExtTransform
    {
        /// <summary>
        /// Set the transform scale based on a pivot position
        /// </summary>
        public static void SetScaleFrom(this Transform target, Vector3 worldPivot, Vector3 newScale)
        {
            // Pivot p is in local space; with ratio r = new/old scale per axis, moving the origin
            // to p - p*r keeps the pivot in place. Example: p = 2, scale 1 to 2, r = 2, origin
            // goes to local -2, and local 2 at scale 2 lands back on the old world pivot.
            Vector3 pivotToTarget = target.InverseTransformPoint(worldPivot);
            Vector3 originalScale = target.localScale;
            // An axis whose current scale is zero gives ratio 0, so that axis gets no offset.
            Vector3 safeDivideScale = new Vector3(ExtMathf.SafeDivide(newScale.x, originalScale.x),
                ExtMathf.SafeDivide(newScale.y, originalScale.y), ExtMathf.SafeDivide(newScale.z, originalScale.z));
            Vector3 offset = Vector3.Scale(pivotToTarget, safeDivideScale);
            // Computed before localScale is set, since TransformPoint must still use the old
            // scale.
            Vector3 newPosition = target.TransformPoint(pivotToTarget - offset);

            target.localScale = newScale;
            target.position = newPosition;
        }
        /// <summary>
        /// Set the transform scale based on a pivot position but using local scale as a ratio
        /// </summary>
        public static void SetScaleFromOffset(this Transform target, Vector3 worldPivot, Vector3 newScale)
        {
            Vector3 pivotToTarget = target.InverseTransformPoint(worldPivot);
            Vector3 originalScale = target.localScale;
            Vector3 safeDivideScale = new Vector3(ExtMathf.SafeDivide(newScale.x, originalScale.x),
                ExtMathf.SafeDivide(newScale.y, originalScale.y), ExtMathf.SafeDivide(newScale.z, originalScale.z));
            Vector3 offset = Vector3.Scale(pivotToTarget, safeDivideScale);
            // Does the local-to-world step by hand: scale by lossyScale, rotate, then add
            // position.
            Vector3 newPosition = Vector3.Scale((pivotToTarget - offset), target.lossyScale);

            //Keep local rotation
            newPosition = (target.rotation * newPosition) + target.position;

            target.localScale = newScale;
            target.position = newPosition;
        }

        /// <summary>
        /// Returns the center based on the CenterType
        /// </summary>
        public static Vector3 GetCenter(this Transform transform, CenterType centerType)
        {
            if (centerType == CenterType.Solo)
            {
                Renderer renderer = transform.GetComponent<Renderer>();
                return renderer != null ? renderer.bounds.center : transform.position;
            }
            else if (centerType == CenterType.All)
            {
                // Starting at the root position with zero size, the bounds always include that
                // point.
                Bounds bounds = new Bounds(transform.position, Vector3.zero);
                GetCenterAll(transform, ref bounds);
                return bounds.center;
            }
            return transform.position;
        }

        private static void GetCenterAll(this Transform transform, ref Bounds currentTotalBounds)
        {
            Renderer childRenderer = transform.GetComponent<Renderer>();
            if (childRenderer != null)
            {
                currentTotalBounds.Encapsulate(childRenderer.bounds);
            }
            else
            {
                // Objects without a renderer add only their pivot point.
                currentTotalBounds.Encapsulate(transform.position);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                GetCenterAll(transform.GetChild(i), ref currentTotalBounds);
            }
        }
    }
}
