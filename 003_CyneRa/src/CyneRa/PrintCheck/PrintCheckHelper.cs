using System;
using System.Collections.Generic;
using System.Linq;
using MCut_Dotnet;
using CyneRa.PrintCheck.FSM;
using UnityEngine;

namespace CyneRa.PrintCheck
{
    /// <summary>
    /// Shared measures and tuning of the print check: mesh area and volume, design bounds, input
    /// decimation, grouping of shapes whose world bounds touch, and a linear value mapper.
    /// </summary>
    public static class PrintCheckHelper
    {
        /// <summary>How far apart (world units) two shapes may be and still count as touching.</summary>
        public static float ConnectivityOffset = 0.001f;
        public static bool EnableDecimation = true;
        /// <summary>A design with more triangles than this has its inputs decimated.</summary>
        public static int DecimationTotalTriangleThreshold = 200000;
        /// <summary>The triangles one shape may keep once decimation is on.</summary>
        public static int PerShapeTriangleBudget = 20000;
        public static int ActiveInputShapeCount = 0;

        /// <summary>Set by ConfigureDecimationForDesign: whether inputs are decimated in this run.</summary>
        public static bool IsDecimationActive { get; private set; }

        /// <summary>
        /// Maps value from [fromMin, fromMax] onto [toMin, toMax]; e.g. (0.5, 1, 0, 1, 0.7) gives 0.85.
        /// </summary>
        public static float ValueMapper(float value, float fromMax, float fromMin, float toMax, float toMin)
        {
            if (Mathf.Approximately(fromMax, fromMin))
            {
                return toMin;
            }

            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }

        /// <summary>Surface area of the mesh's triangles in local space; -1 for no mesh.</summary>
        public static float AreaOfMesh(Mesh mesh)
        {
            if (mesh == null)
            {
                return -1f;
            }

            var vertices = mesh.vertices;
            var triangles = mesh.triangles;
            float area = 0f;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                var a = vertices[triangles[i]];
                var b = vertices[triangles[i + 1]];
                var c = vertices[triangles[i + 2]];
                area += Vector3.Cross(b - a, c - a).magnitude * 0.5f;
            }

            return area;
        }

        /// <summary>Enclosed volume of a closed mesh in its local space (sum of signed tetrahedra).</summary>
        public static float GetLocalVolumeOfMesh(Mesh mesh)
        {
            if (mesh == null)
            {
                return 0f;
            }

            var vertices = mesh.vertices;
            var triangles = mesh.triangles;
            float volume = 0f;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                volume += MCutHelper.SignedVolumeOfTriangle(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
            }

            return Mathf.Abs(volume);
        }

        /// <summary>Sum of the meshes' volumes in world units (each scaled by its object's lossy scale).</summary>
        public static float CalculateTotalVolumeOfDesign(List<MeshFilter> meshFilters)
        {
            float total = 0f;
            if (meshFilters == null)
            {
                return total;
            }

            foreach (var filter in meshFilters)
            {
                if (filter == null || filter.sharedMesh == null)
                {
                    continue;
                }

                var scale = filter.transform.lossyScale;
                total += GetLocalVolumeOfMesh(filter.sharedMesh) * Mathf.Abs(scale.x * scale.y * scale.z);
            }

            return total;
        }

        /// <summary>The world bounds enclosing every renderer given; empty bounds when none.</summary>
        public static Bounds GetTotalBounds(List<MeshRenderer> meshRenderers)
        {
            Bounds total = new Bounds();
            bool hasAny = false;
            if (meshRenderers == null)
            {
                return total;
            }

            foreach (var renderer in meshRenderers)
            {
                if (renderer == null)
                {
                    continue;
                }

                if (!hasAny)
                {
                    total = renderer.bounds;
                    hasAny = true;
                }
                else
                {
                    total.Encapsulate(renderer.bounds);
                }
            }

            return total;
        }

        /// <summary>
        /// Decimation runs only when enabled and the whole design is over the triangle threshold.
        /// </summary>
        public static void ConfigureDecimationForDesign(long totalTriangles, int shapeCount)
        {
            IsDecimationActive = EnableDecimation && shapeCount > 0 && totalTriangles > DecimationTotalTriangleThreshold;
        }

        /// <summary>
        /// Reduces an input's triangles to about PerShapeTriangleBudget when decimation is active;
        /// inputs already within the budget, or not made of triangles, are left as they are.
        /// </summary>
        public static void DecimateInputInPlace(MCutInput input)
        {
            if (!IsDecimationActive || input == null || input.Verts == null || input.PolygonIndices == null)
            {
                return;
            }

            int triangleCount = input.PolygonIndices.Count;
            if (triangleCount <= PerShapeTriangleBudget || input.PolygonIndices.Any(x => x == null || x.Count != 3))
            {
                return;
            }

            float quality = Mathf.Clamp(100f * PerShapeTriangleBudget / triangleCount, 1f, 100f);
            var indices = input.PolygonIndices.SelectMany(x => x).ToArray();
            if (!MeshReduceHelper.GetSimplifiedMesh(input.Verts.ToArray(), indices, out var newVerts, out var newIndices, quality))
            {
                return;
            }

            input.Verts = newVerts;
            input.DoubleVerts = newVerts.SelectMany(v => new double[] { v.x, v.y, v.z }).ToList();
            var rows = new List<List<int>>();
            for (int i = 0; i + 2 < newIndices.Count; i += 3)
            {
                rows.Add(new List<int> { newIndices[i], newIndices[i + 1], newIndices[i + 2] });
            }
            input.PolygonIndices = rows;
        }

        /// <summary>
        /// Puts shapes whose world bounds touch (within ConnectivityOffset), directly or through
        /// other shapes, into one group. Group ids start at 1 and follow the input order; each
        /// info's GroupId is set.
        /// </summary>
        public static Dictionary<int, List<IntersectShapeGroupInfo>> GroupIntersectingShapes(List<IntersectShapeGroupInfo> infos)
        {
            var result = new Dictionary<int, List<IntersectShapeGroupInfo>>();
            var routine = GroupIntersectingShapesCo(infos, result, null);
            while (routine.MoveNext()) { }
            return result;
        }

        /// <summary>
        /// The same grouping, one shape per step, reporting progress 0..1.
        /// </summary>
        public static IEnumerator<float> GroupIntersectingShapesCo(List<IntersectShapeGroupInfo> infos, Dictionary<int, List<IntersectShapeGroupInfo>> result, Action<float> onProgress)
        {
            result.Clear();
            if (infos == null || infos.Count == 0)
            {
                onProgress?.Invoke(1f);
                yield break;
            }

            int count = infos.Count;
            var bounds = new Bounds?[count];
            for (int i = 0; i < count; i++)
            {
                bounds[i] = GetWorldBounds(infos[i]);
            }

            var parent = Enumerable.Range(0, count).ToArray();
            Func<int, int> find = null;
            find = x => parent[x] == x ? x : (parent[x] = find(parent[x]));

            float offset = Mathf.Max(ConnectivityOffset, 0f);
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    if (bounds[i] == null || bounds[j] == null)
                    {
                        continue;
                    }

                    var a = bounds[i].Value;
                    a.Expand(offset * 2f);
                    if (a.Intersects(bounds[j].Value))
                    {
                        parent[find(j)] = find(i);
                    }
                }

                onProgress?.Invoke((i + 1f) / count);
                yield return (i + 1f) / count;
            }

            var rootToGroup = new Dictionary<int, int>();
            for (int i = 0; i < count; i++)
            {
                int root = find(i);
                if (!rootToGroup.TryGetValue(root, out int groupId))
                {
                    groupId = rootToGroup.Count + 1;
                    rootToGroup.Add(root, groupId);
                    result.Add(groupId, new List<IntersectShapeGroupInfo>());
                }

                infos[i].GroupId = groupId;
                result[groupId].Add(infos[i]);
            }
        }

        private static Bounds? GetWorldBounds(IntersectShapeGroupInfo info)
        {
            var input = info?.TargetMCutInput;
            if (input == null || input.Verts == null || input.Verts.Count == 0)
            {
                return null;
            }

            bool toWorld = !input.IsWorldSpace && input.ShapeTransform != null;
            Vector3 first = toWorld ? input.ShapeTransform.TransformPoint(input.Verts[0]) : input.Verts[0];
            var b = new Bounds(first, Vector3.zero);
            foreach (var v in input.Verts)
            {
                b.Encapsulate(toWorld ? input.ShapeTransform.TransformPoint(v) : v);
            }

            return b;
        }
    }
}
