using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// A square handle in world space: centre, its in-plane Right/Up, the Forward it faces and half
    /// its side. IsValid is false until the handle has been laid out.
    /// </summary>
    public struct HandleSquareInfo
    {
        public Axis Axis;
        public Vector3 Center;
        public Vector3 Right;
        public Vector3 Up;
        public Vector3 Forward;
        public float HalfSize;
        public bool IsValid;
    }
}
