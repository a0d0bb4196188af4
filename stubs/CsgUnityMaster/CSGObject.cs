// Stand-in for CsgUnityMaster.CSGObject (CSG Unity Master): the mesh boolean between this object and others, done by the
// shared mesh boolean (stubs/MeshBoolean) in world space. The result goes into this object's own mesh, in its local
// space, facing as that mesh did: the others joined together and this one added (additive), taken away (subtraction)
// or kept where they overlap (intersection). The progress callback hears the end, or a failure.
using System;
using System.Collections;
using UnityEngine;

namespace CsgUnityMaster
{
    public class CSGObject : MonoBehaviour
    {
        public IEnumerator PerformCSG(CsgOperation.ECsgOperation operation, GameObject[] others, Func<float, bool, bool> progress, bool deleteSlaves = true)
        {
            var filter = GetComponent<MeshFilter>();
            MeshBoolean.Mesh result = null;
            try
            {
                var own = MeshBoolean.Mesh.Of(filter.sharedMesh, transform.localToWorldMatrix);
                MeshBoolean.Mesh joined = null;
                foreach (var other in others ?? new GameObject[0])
                {
                    var otherFilter = other != null && other != gameObject ? other.GetComponent<MeshFilter>() : null;
                    if (otherFilter == null || otherFilter.sharedMesh == null) continue;
                    var mesh = MeshBoolean.Mesh.Of(otherFilter.sharedMesh, other.transform.localToWorldMatrix);
                    joined = joined == null ? mesh : MeshBoolean.Perform(joined, mesh, MeshBoolean.Operation.Union);
                }
                if (joined == null) result = operation == CsgOperation.ECsgOperation.CsgOper_Subtraction ? new MeshBoolean.Mesh { Positions = new double[0], Triangles = new int[0] } : own;
                else if (operation == CsgOperation.ECsgOperation.CsgOper_Additive) result = MeshBoolean.Perform(own, joined, MeshBoolean.Operation.Union);
                else if (operation == CsgOperation.ECsgOperation.CsgOper_Subtraction) result = MeshBoolean.Perform(joined, own, MeshBoolean.Operation.Difference);
                else result = MeshBoolean.Perform(joined, own, MeshBoolean.Operation.Intersection);
            }
            catch (Exception e)
            {
                Debug.LogWarning("CSGObject.PerformCSG: " + operation + " of " + name + " failed: " + e.Message);
                progress?.Invoke(1f, true);
                yield break;
            }
            if (progress != null && !progress(1f, false)) yield break;

            var target = filter.sharedMesh;
            bool inward = MeshBoolean.Volume(MeshBoolean.Mesh.Of(target, Matrix4x4.identity)) < 0;
            var toLocal = transform.worldToLocalMatrix;
            int count = result.VertexCount;
            var vertices = new Vector3[count];
            var uvs = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                vertices[i] = toLocal.MultiplyPoint3x4(new Vector3((float)result.Positions[3 * i], (float)result.Positions[3 * i + 1], (float)result.Positions[3 * i + 2]));
                if (result.Uvs != null) uvs[i] = new Vector2((float)result.Uvs[2 * i], (float)result.Uvs[2 * i + 1]);
            }
            var triangles = (int[])result.Triangles.Clone();
            var local = new MeshBoolean.Mesh { Positions = Flat(vertices), Triangles = triangles };
            if ((MeshBoolean.Volume(local) < 0) != inward)
                for (int t = 0; t < triangles.Length; t += 3) (triangles[t + 1], triangles[t + 2]) = (triangles[t + 2], triangles[t + 1]);
            target.Clear();
            target.indexFormat = count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            target.vertices = vertices;
            target.uv = uvs;
            target.triangles = triangles;
            target.RecalculateNormals();
            target.RecalculateBounds();

            if (deleteSlaves)
                foreach (var other in others ?? new GameObject[0])
                    if (other != null && other != gameObject) Destroy(other);
        }

        static double[] Flat(Vector3[] vertices)
        {
            var flat = new double[vertices.Length * 3];
            for (int i = 0; i < vertices.Length; i++) { flat[3 * i] = vertices[i].x; flat[3 * i + 1] = vertices[i].y; flat[3 * i + 2] = vertices[i].z; }
            return flat;
        }
    }
}
