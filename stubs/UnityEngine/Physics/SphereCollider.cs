// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere (center, radius) scaled by the largest axis of the object's scale.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f));

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) { return SweepSphereShape(ray, 0f, maxDistance, ref hit); }

        internal override bool SweepSphereShape(Ray ray, float radius, float maxDistance, ref RaycastHit hit)
        {
            bool found = Physics.RaySphere(ray.origin, ray.direction, WorldCenter, WorldRadius + radius, out float t, out Vector3 normal);
            return Physics.SetHit(ref hit, ray, radius, maxDistance, found, t, normal);
        }

        internal override bool OverlapSphereShape(Vector3 center, float radius)
        {
            float reach = WorldRadius + radius;
            return (center - WorldCenter).sqrMagnitude <= reach * reach;
        }
    }
}
