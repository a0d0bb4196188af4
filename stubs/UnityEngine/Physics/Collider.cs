// Stand-in for UnityEngine.Collider (Unity engine): base of the colliders; Raycast tests a ray against this collider only.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World-space box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The point of the collider's box nearest position (the position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            var b = bounds;
            return new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
        }

        /// <summary>Casts a ray against this collider only, ignoring every other; false when disabled, inactive or missed within maxDistance.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            hitInfo.m_FaceID = -1;
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
            if (!RaycastShape(ray, maxDistance, ref hitInfo)) return false;
            hitInfo.m_Collider = this;
            return true;
        }

        /// <summary>The shape's own test, in world space; each collider shape overrides it.</summary>
        internal virtual bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) { return false; }

        /// <summary>Sweeps a sphere of the given radius along the ray (the hit point lies on this collider); the origin is outside the shape. Each shape overrides it.</summary>
        internal virtual bool SweepSphereShape(Ray ray, float radius, float maxDistance, ref RaycastHit hit) { return false; }

        /// <summary>True when a sphere touches this collider's shape. Each shape overrides it.</summary>
        internal virtual bool OverlapSphereShape(Vector3 center, float radius) { return false; }
    }
}
