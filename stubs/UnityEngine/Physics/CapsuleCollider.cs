// Stand-in for UnityEngine.CapsuleCollider (Unity engine): a capsule (center, radius, height along direction 0=x 1=y 2=z) in the object's space;
// the radius scales with the larger of the two other axes' scale.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                float a = Mathf.Abs(s[(direction + 1) % 3]), b = Mathf.Abs(s[(direction + 2) % 3]);
                return radius * Mathf.Max(a, b);
            }
        }

        /// <summary>The ends of the capsule's inner segment, in world space.</summary>
        void Segment(out Vector3 a, out Vector3 b)
        {
            float axisScale = Mathf.Abs(transform.lossyScale[direction]);
            float half = axisScale > 0f ? Mathf.Max(height * 0.5f * axisScale - WorldRadius, 0f) / axisScale : 0f;
            var axis = Vector3.zero;
            axis[direction] = half;
            a = transform.TransformPoint(center - axis);
            b = transform.TransformPoint(center + axis);
        }

        /// <summary>
        /// The capsule's box is computed even when the collider is disabled or its object is
        /// inactive, unlike Unity, whose Collider.bounds is then an empty box.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Segment(out var a, out var b);
                var box = new Bounds(a, Vector3.one * (WorldRadius * 2f));
                box.Encapsulate(new Bounds(b, Vector3.one * (WorldRadius * 2f)));
                return box;
            }
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) { return SweepSphereShape(ray, 0f, maxDistance, ref hit); }

        internal override bool SweepSphereShape(Ray ray, float radius, float maxDistance, ref RaycastHit hit)
        {
            Segment(out var a, out var b);
            bool found = Physics.RayCapsule(ray.origin, ray.direction, a, b, WorldRadius + radius, out float t, out Vector3 normal);
            return Physics.SetHit(ref hit, ray, radius, maxDistance, found, t, normal);
        }

        internal override bool OverlapSphereShape(Vector3 center, float radius)
        {
            Segment(out var a, out var b);
            float reach = WorldRadius + radius;
            return (Physics.ClosestPointOnSegment(center, a, b) - center).sqrMagnitude <= reach * reach;
        }
    }
}
