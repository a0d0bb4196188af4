using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// The gizmo's three handle directions (world space) for the current target and space.
    /// </summary>
    public class AxisInfo
    {
        public Vector3 xDirection;
        public Vector3 yDirection;
        public Vector3 zDirection;

        public void Set(Transform target, TransformSpace space)
        {
            if (space == TransformSpace.Global)
            {
                xDirection = Vector3.right;
                yDirection = Vector3.up;
                zDirection = Vector3.forward;
            }
            else
            {
                xDirection = target.right;
                yDirection = target.up;
                zDirection = target.forward;
            }
        }
    }
}
