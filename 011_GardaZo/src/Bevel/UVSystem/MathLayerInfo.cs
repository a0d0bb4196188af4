/*
 * Sorts the mesh's faces into groups that connect across edges where every UV layer agrees at both
 * ends of the edge, and stores each face's group number in FaceComponent. Initialize uses a stack
 * to flood out from each unvisited live face, and it grows only through edges that
 * UVContiguity.ContigLdataAcrossEdge accepts. It then relabels the groups so that the group
 * holding the face with the highest center z becomes 0 and the group with the lowest center z
 * becomes 1. The grouping is built only for meshes with UV layers and an odd segment count.
 */
using System.Collections.Generic;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Bevel.UVSystem
{
    /// <summary>
    /// Analyzes mesh faces to identify UV math boundaries.
    /// Ported from BMesh's bev_create_ccg_face_hash in bmesh_beveldata.cc.
    /// Uses UVContiguity to flood a math layer across the mesh, grouping faces into isolated components.
    /// </summary>
    public class MathLayerInfo
    {
        /// <summary>
        /// Group number per face index, with -1 for faces never reached, such as deleted ones. It
        /// is null when Initialize skipped the grouping.
        /// </summary>
        public int[] FaceComponent;
        public bool HasMathLayers;

        /// <summary>
        /// Initializes the math boundary tracking.
        /// Ported from bev_create_ccg_face_hash.
        /// </summary>
        public static MathLayerInfo Initialize(HalfEdgeMesh mesh, int segments)
        {
            MathLayerInfo info = new MathLayerInfo();
            info.HasMathLayers = mesh.UVLayerCount > 0;
            info.FaceComponent = null;

            // Even segment counts and meshes without UV layers return early with FaceComponent
            // null, so callers must check for null before indexing it.
            if (!info.HasMathLayers || (segments % 2) == 0)
                return info;

            int totalFaces = mesh.FaceCount;
            info.FaceComponent = new int[totalFaces];
            bool[] visited = new bool[totalFaces];

            for (int i = 0; i < totalFaces; i++)
            {
                info.FaceComponent[i] = -1;
                visited[i] = false;
            }

            Stack<FaceHandle> stack = new Stack<FaceHandle>();
            int currentComponent = -1;

            for (int faceIdx = 0; faceIdx < totalFaces; faceIdx++)
            {
                FaceData startFace = mesh.GetFace(new FaceHandle(faceIdx));
                // Skips deleted faces and faces already placed in a group, so each pass of the
                // outer loop that gets past this check starts one new group.
                if (startFace.IsDeleted || info.FaceComponent[faceIdx] != -1 || visited[faceIdx])
                    continue;

                currentComponent++;
                stack.Push(new FaceHandle(faceIdx));
                visited[faceIdx] = true;

                while (stack.Count > 0)
                {
                    FaceHandle curr = stack.Pop();
                    int currIdx = curr.Index;
                    visited[currIdx] = false;

                    if (info.FaceComponent[currIdx] != -1)
                        continue;

                    info.FaceComponent[currIdx] = currentComponent;

                    foreach (HalfEdgeHandle heStart in mesh.GetFaceHalfEdges(curr))
                    {
                        HalfEdgeData he = mesh.GetHalfEdge(heStart);
                        // Boundary edges with no twin, or a twin with no face, have no neighbor to
                        // spread into.
                        if (!he.Twin.IsValid) continue;
                        
                        HalfEdgeData twin = mesh.GetHalfEdge(he.Twin);
                        if (!twin.Face.IsValid) continue;

                        FaceHandle neighbor = twin.Face;
                        int neighborIdx = neighbor.Index;

                        if (info.FaceComponent[neighborIdx] != -1 || visited[neighborIdx])
                            continue;

                        // Spreading only across UV-contiguous edges means a UV seam splits faces
                        // that are otherwise connected into separate groups.
                        if (UVContiguity.ContigLdataAcrossEdge(mesh, heStart, curr, neighbor))
                        {
                            stack.Push(neighbor);
                            visited[neighborIdx] = true;
                        }
                    }
                }
            }

            // currentComponent holds the highest group number, so zero or less means one group or
            // none, and no relabeling is needed.
            if (currentComponent <= 0)
                return info;

            float maxZ = float.MinValue;
            int maxZComponent = -1;

            float minZ = float.MaxValue;
            int minZComponent = -1;

            // Each face's center is the average of its vertices. The comparisons are strict, so on
            // a tie the first face reaching a new maximum or minimum z wins.
            for (int faceIdx = 0; faceIdx < totalFaces; faceIdx++)
            {
                FaceData f = mesh.GetFace(new FaceHandle(faceIdx));
                if (f.IsDeleted) continue;

                Vector3 center = ComputeFaceCenter(mesh, new FaceHandle(faceIdx));
                
                if (center.z > maxZ)
                {
                    maxZ = center.z;
                    maxZComponent = info.FaceComponent[faceIdx];
                }

                if (center.z < minZ)
                {
                    minZ = center.z;
                    minZComponent = info.FaceComponent[faceIdx];
                }
            }

            // The first swap gives the highest-z group the label of face 0, which is 0 when face 0
            // is live. If the lowest-z group had label 0, that swap moved it to label
            // maxZComponent, hence the redirect before the second swap puts it at 1. Example: with
            // groups 0, 1, 2, max z in 2 and min z in 0, the first swap trades 2 and 0,
            // minZComponent becomes 2, and swapping 1 and 2 leaves the min-z group at 1.
            SwapFaceComponents(info.FaceComponent, totalFaces, info.FaceComponent[0], maxZComponent);
            if (minZComponent != maxZComponent)
            {
                if (minZComponent == 0) minZComponent = maxZComponent;
                SwapFaceComponents(info.FaceComponent, totalFaces, 1, minZComponent);
            }

            return info;
        }

        /// <summary>
        /// Exchanges two labels across the whole array in one pass and leaves every other label
        /// untouched.
        /// </summary>
        private static void SwapFaceComponents(int[] faceComponent, int totalFaces, int a, int b)
        {
            if (a == b) return;
            for (int i = 0; i < totalFaces; i++)
            {
                if (faceComponent[i] == a) faceComponent[i] = b;
                else if (faceComponent[i] == b) faceComponent[i] = a;
            }
        }

        private static Vector3 ComputeFaceCenter(HalfEdgeMesh mesh, FaceHandle face)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (var he in mesh.GetFaceHalfEdges(face))
            {
                sum += mesh.GetVertex(mesh.GetHalfEdge(he).Origin).Position;
                count++;
            }
            // A face with no half-edges returns the origin instead of dividing by zero.
            if (count <= 0) return Vector3.zero;
            return sum / count;
        }
    }
}
