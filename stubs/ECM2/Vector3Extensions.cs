// Stand-in for ECM2.Vector3Extensions (Easy Character Movement 2): directions made relative to a transform (its forward flattened to the ground when isPlanar).
using UnityEngine;

namespace ECM2
{
    public static class Vector3Extensions
    {
        public static Vector3 relativeTo(this Vector3 vector3, Transform relativeToThis, bool isPlanar = true)
        {
            // A null transform returns the vector unchanged in this stub, unlike ECM2, which reads
            // the transform's forward and so throws.
            if (relativeToThis == null) return vector3;
            return relativeTo(vector3, relativeToThis, Vector3.up, isPlanar);
        }

        public static Vector3 relativeTo(this Vector3 vector3, Transform relativeToThis, Vector3 upAxis, bool isPlanar = true)
        {
            if (relativeToThis == null) return vector3;
            Vector3 forward = relativeToThis.forward;
            if (isPlanar)
            {
                forward = Vector3.ProjectOnPlane(forward, upAxis);
                if (forward.sqrMagnitude < 0.0001f) forward = Vector3.ProjectOnPlane(relativeToThis.up, upAxis);
            }
            Quaternion q = Quaternion.LookRotation(forward.normalized, upAxis);
            return q * vector3;
        }
    }
}
