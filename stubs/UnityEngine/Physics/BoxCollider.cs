// Stand-in for UnityEngine.BoxCollider (Unity engine): a box (center, size) in the object's space, turned and scaled with it.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        Vector3 WorldCenter => transform.TransformPoint(center);
        Vector3 Half { get { var s = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
        Vector3 ToBox(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - WorldCenter);

        /// <summary>
        /// The box is computed even when the collider is disabled or its object is inactive, unlike
        /// Unity, whose Collider.bounds is then an empty box.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                var half = Half;
                var box = new Bounds(WorldCenter, Vector3.zero);
                for (int i = 0; i < 8; i++)
                    box.Encapsulate(WorldCenter + transform.rotation * new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z));
                return box;
            }
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) { return SweepSphereShape(ray, 0f, maxDistance, ref hit); }

        /// <summary>The box grown by the radius (rounded edges and corners): the box grown along each axis alone, and its twelve edges as capsules.</summary>
        internal override bool SweepSphereShape(Ray ray, float radius, float maxDistance, ref RaycastHit hit)
        {
            Vector3 o = ToBox(ray.origin), d = Quaternion.Inverse(transform.rotation) * ray.direction, half = Half;
            bool found = false;
            float t = 0f;
            Vector3 normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                var grown = half;
                grown[axis] += radius;
                if (Physics.RayBox(o, d, grown, out float tb, out Vector3 nb) && (!found || tb < t)) { t = tb; normal = nb; found = true; }
                if (radius <= 0f) break;
                for (int corner = 0; corner < 4; corner++)
                {
                    var a = new Vector3();
                    a[(axis + 1) % 3] = (corner & 1) == 0 ? -half[(axis + 1) % 3] : half[(axis + 1) % 3];
                    a[(axis + 2) % 3] = (corner & 2) == 0 ? -half[(axis + 2) % 3] : half[(axis + 2) % 3];
                    var b = a;
                    a[axis] = -half[axis];
                    b[axis] = half[axis];
                    if (Physics.RayCapsule(o, d, a, b, radius, out float tc, out Vector3 nc) && (!found || tc < t)) { t = tc; normal = nc; found = true; }
                }
            }
            return Physics.SetHit(ref hit, ray, radius, maxDistance, found, t, transform.rotation * normal);
        }

        internal override bool OverlapSphereShape(Vector3 center, float radius)
        {
            Vector3 p = ToBox(center), half = Half, closest = new Vector3(Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));
            return (p - closest).sqrMagnitude <= radius * radius;
        }
    }
}
