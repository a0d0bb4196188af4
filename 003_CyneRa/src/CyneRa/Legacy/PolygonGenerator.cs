/*
 * Builds a flat mesh of unit quads from a 2D byte grid, one per non-zero cell, and hands it to the
 * MeshFilter and any MeshCollider. Awake allocates the grid if none was assigned, creates the mesh
 * and requests a first build; after that, setting update makes LateUpdate rebuild once and clear
 * the flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A 2D block terrain: blocks[x, y] non-zero is solid. When update is set the mesh (one unit
    /// quad a solid block, cell [x, y] spanning x..x+1 and y-1..y) and its collider are rebuilt in
    /// the next LateUpdate.
    /// </summary>
    public class PolygonGenerator : MonoBehaviour
    {
        public int width = 96;
        public int height = 128;
        public byte[,] blocks;
        public bool update;

        private Mesh _mesh;

        private void Awake()
        {
            if (blocks == null)
            {
                // Only allocated when nothing was assigned; the build loops read the array's own
                // dimensions, not width and height.
                blocks = new byte[width, height];
            }
            _mesh = new Mesh { name = "PolygonGenerator" };
            var filter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
            filter.sharedMesh = _mesh;
            update = true;
        }

        private void LateUpdate()
        {
            if (!update)
            {
                return;
            }
            update = false;

            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int x = 0; x < blocks.GetLength(0); x++)
            {
                for (int y = 0; y < blocks.GetLength(1); y++)
                {
                    if (blocks[x, y] == 0) continue;
                    // Index of this quad's first vertex. Example: the third solid cell gets 8.
                    int i = vertices.Count;
                    vertices.Add(new Vector3(x, y, 0));
                    vertices.Add(new Vector3(x + 1, y, 0));
                    vertices.Add(new Vector3(x + 1, y - 1, 0));
                    vertices.Add(new Vector3(x, y - 1, 0));
                    // Two triangles sharing the diagonal from top-right to bottom-left, wound
                    // clockwise as seen from negative z.
                    triangles.AddRange(new[] { i, i + 1, i + 3, i + 1, i + 2, i + 3 });
                }
            }

            // Clearing first keeps old triangles from pointing past the new, shorter vertex list.
            _mesh.Clear();
            _mesh.SetVertices(vertices);
            _mesh.SetTriangles(triangles, 0);
            _mesh.RecalculateNormals();

            var meshCollider = GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                // Assigning null first makes the collider rebuild from the same mesh instance.
                meshCollider.sharedMesh = null;
                meshCollider.sharedMesh = _mesh;
            }
        }
    }
}
