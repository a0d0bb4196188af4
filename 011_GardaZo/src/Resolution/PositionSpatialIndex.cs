/*
 * Buckets mesh vertices into a uniform grid so that vertices near a point can be found without
 * scanning the whole mesh. The constructor hashes each vertex position into a cell key. Query
 * scans the 27 cells around the query's cell and keeps the vertices within the tolerance.
 */
using System.Collections.Generic;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Resolution
{
    internal sealed class PositionSpatialIndex
    {
        private readonly Dictionary<long, List<VertexHandle>> _buckets;
        private readonly HalfEdgeMesh _mesh;
        private readonly float _cellSize;
        private readonly float _invCellSize;

        public PositionSpatialIndex(HalfEdgeMesh mesh, float cellSize)
        {
            _mesh = mesh;
            // The floor keeps the inverse cell size finite for a zero or negative requested size.
            _cellSize = Mathf.Max(cellSize, 1e-7f);
            _invCellSize = 1f / _cellSize;
            _buckets = new Dictionary<long, List<VertexHandle>>();

            foreach (var v in mesh.AllVertices())
            {
                var key = HashPosition(mesh.GetVertex(v).Position);
                if (!_buckets.TryGetValue(key, out var bucket))
                {
                    bucket = new List<VertexHandle>();
                    _buckets[key] = bucket;
                }
                bucket.Add(v);
            }
        }

        public List<VertexHandle> Query(Vector3 query, float tolerance)
        {
            var result = new List<VertexHandle>();
            var tolSqr = tolerance * tolerance;

            // FloorToInt, rather than truncation, puts negative coordinates in the right cell:
            // with cell size 0.01, x = -0.005 falls in cell -1 and x = 0.025 in cell 2.
            var cx = Mathf.FloorToInt(query.x * _invCellSize);
            var cy = Mathf.FloorToInt(query.y * _invCellSize);
            var cz = Mathf.FloorToInt(query.z * _invCellSize);

            // The 3×3×3 block reaches at least one full cell in every direction, so it finds every
            // vertex within a tolerance no larger than the cell size.
            for (int dx = -1; dx <= 1; dx++)
            for (int dy = -1; dy <= 1; dy++)
            for (int dz = -1; dz <= 1; dz++)
            {
                var key = MakeKey(cx + dx, cy + dy, cz + dz);
                if (!_buckets.TryGetValue(key, out var bucket)) continue;
                foreach (var v in bucket)
                {
                    if ((_mesh.GetVertex(v).Position - query).sqrMagnitude <= tolSqr)
                        result.Add(v);
                }
            }
            return result;
        }

        private long HashPosition(Vector3 pos)
        {
            int x = Mathf.FloorToInt(pos.x * _invCellSize);
            int y = Mathf.FloorToInt(pos.y * _invCellSize);
            int z = Mathf.FloorToInt(pos.z * _invCellSize);
            return MakeKey(x, y, z);
        }

        private static long MakeKey(int x, int y, int z)
        {
            // Multiplies each coordinate by a large constant and XORs the results. Distinct cells
            // can share a key, which only adds vertices that the distance test in Query then
            // rejects.
            return (long)x * 73856093L ^ (long)y * 19349663L ^ (long)z * 83492791L;
        }
    }
}
