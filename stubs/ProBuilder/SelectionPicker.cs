// Stand-in for UnityEngine.ProBuilder.SelectionPicker (ProBuilder package): the face whose triangle the screen ray hits first.
namespace UnityEngine.ProBuilder
{
    public static class SelectionPicker
    {
        /// <summary>
        /// Picks by casting the screen ray against each face's triangles in world space;
        /// ProBuilder's SelectionPicker instead renders a picking texture and reads the pixel under
        /// the point.
        /// </summary>
        public static Face PickFace(Camera camera, Vector3 mousePosition, ProBuilderMesh pickable)
        {
            if (camera == null || pickable == null)
                return null;
            Ray ray = camera.ScreenPointToRay(mousePosition);
            var t = pickable.transform;
            var positions = pickable.positions;
            Face best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (var face in pickable.faces)
            {
                var idx = face.indexes;
                for (int i = 0; i + 2 < idx.Count; i += 3)
                {
                    Vector3 a = t.TransformPoint(positions[idx[i]]);
                    Vector3 b = t.TransformPoint(positions[idx[i + 1]]);
                    Vector3 c = t.TransformPoint(positions[idx[i + 2]]);
                    if (RayTriangle(ray, a, b, c, out float distance) && distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = face;
                    }
                }
            }
            return best;
        }

        static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-9f)
                return false;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
                return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f)
                return false;
            distance = Vector3.Dot(e2, q) * inv;
            return distance > 0f;
        }
    }
}
