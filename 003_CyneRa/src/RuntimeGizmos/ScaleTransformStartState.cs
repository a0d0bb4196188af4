using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// A target's transform when a scale drag began, and the face point (local and world) that
    /// stays put while the opposite face is dragged, when HasPinnedFacePoint.
    /// </summary>
    public struct ScaleTransformStartState
    {
        public Vector3 Position;
        public Quaternion LocalRotation;
        public Vector3 LocalScale;
        public bool HasPinnedFacePoint;
        public Vector3 LocalPinnedFacePoint;
        public Vector3 WorldPinnedFacePoint;
    }
}
