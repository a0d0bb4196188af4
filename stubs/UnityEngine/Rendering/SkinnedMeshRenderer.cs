// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): keeps its mesh and bones; BakeMesh skins the vertices by the bones' current poses.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public override Bounds bounds => sharedMesh == null ? base.bounds : WorldBoundsOf(sharedMesh.bounds);

        /// <summary>Writes the skinned mesh (vertices and triangles, in this object's space) into mesh.</summary>
        public void BakeMesh(Mesh mesh) { BakeMesh(mesh, false); }

        /// <summary>
        /// Only positions and triangles are written, unlike Unity, whose baked mesh also carries
        /// normals, UVs and the other vertex data and applies blend shapes.
        /// </summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null || sharedMesh == null) return;
            var src = sharedMesh.vertices;
            var weights = sharedMesh.boneWeights;
            var poses = sharedMesh.bindposes;
            var worldToLocal = transform.worldToLocalMatrix;
            var result = new Vector3[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                if (weights.Length != src.Length || bones == null || bones.Length == 0 || poses.Length == 0)
                {
                    result[i] = src[i];
                    continue;
                }
                var w = weights[i];
                Vector3 p = Vector3.zero;
                p += Skin(src[i], w.boneIndex0, poses) * w.weight0;
                p += Skin(src[i], w.boneIndex1, poses) * w.weight1;
                p += Skin(src[i], w.boneIndex2, poses) * w.weight2;
                p += Skin(src[i], w.boneIndex3, poses) * w.weight3;
                result[i] = worldToLocal.MultiplyPoint3x4(p);
            }
            if (!useScale)
            {
                var s = transform.lossyScale;
                for (int i = 0; i < result.Length; i++)
                    result[i] = new Vector3(result[i].x * s.x, result[i].y * s.y, result[i].z * s.z);
            }
            mesh.Clear();
            mesh.indexFormat = sharedMesh.indexFormat;
            mesh.vertices = result;
            mesh.subMeshCount = sharedMesh.subMeshCount;
            for (int s = 0; s < sharedMesh.subMeshCount; s++) mesh.SetTriangles(sharedMesh.GetTriangles(s), s);
            mesh.RecalculateBounds();
        }

        Vector3 Skin(Vector3 v, int bone, Matrix4x4[] poses)
        {
            if (bone < 0 || bone >= bones.Length || bone >= poses.Length || bones[bone] == null) return v;
            return (bones[bone].localToWorldMatrix * poses[bone]).MultiplyPoint3x4(v);
        }
    }
}
