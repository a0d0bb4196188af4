/*
 * Decides whether a Unity triangle mesh is wound CW or CCW. GetMeshWindingOrder first sums signed
 * tetrahedron volumes. If that gives None, it writes the input and a simplified copy as OBJ debug
 * files, converts the simplified mesh to DMesh data, retries the volume test, and then falls back
 * to a ray test. The ray test picks random faces, casts a ray along each one's normal through the
 * other faces using RayTriangleIntersectionHelper, and takes a majority vote. DrawTriangle is a
 * separate debug aid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Geometry3Sharp;
using UnityEngine;

namespace MCut_Dotnet
{
    public static class WindingOrderHelper
    {
        /// <summary>
        /// Triangle corners copied from the vertex array. hit stays at positive infinity except on
        /// copies made by GetNumOfHitFromRayToTriangles, where it holds the ray's intersection
        /// point.
        /// </summary>
        class TriangleFaceData
        {
            public Vector3 p1, p2, p3;

            public Vector3 hit = Vector3.positiveInfinity;
        }

        /// <summary>
        /// Runs five trials, each testing a random face against all other faces. resultQuality is
        /// the percentage of trials that gave a verdict, and the return value is the majority of CW
        /// versus CCW votes.
        /// </summary>
        public static WindOrderType GetMeshWindingOrder_IntersectionBased(Vector3[] vertices, int[] unityTriangles, out float resultQuality)
        {
            resultQuality = 0;
            if (vertices == null)
            {
                return WindOrderType.None;
            }
            if (unityTriangles == null)
            {
                return WindOrderType.None;
            }
            if (vertices.Length < 3)
            {
                return WindOrderType.None;
            }
            if (unityTriangles.Length < 3)
            {
                return WindOrderType.None;
            }

            List<TriangleFaceData> faces = new List<TriangleFaceData>();
            for (int i = 0; i < unityTriangles.Length; i += 3)
            {
                Vector3 p1 = vertices[unityTriangles[i + 0]];
                Vector3 p2 = vertices[unityTriangles[i + 1]];
                Vector3 p3 = vertices[unityTriangles[i + 2]];
                TriangleFaceData face = new TriangleFaceData() { p1 = p1, p2 = p2, p3 = p3 };
                faces.Add(face);
            }

            int testAmt = 5;
            List<WindOrderType> result = new List<WindOrderType>();
            for (int i = 0; i < testAmt; i++)
            {
                UnityEngine.Random.InitState(DateTime.Now.Millisecond);

                int randIndex = UnityEngine.Random.Range(0, faces.Count);
                // The sampled face is removed from a copy so the ray is not tested against the
                // face it starts on, while faces stays whole for later trials.
                List<TriangleFaceData> cloneFaces = new List<TriangleFaceData>(faces);
                TriangleFaceData targetFace = cloneFaces[randIndex];
                cloneFaces.RemoveAt(randIndex);

                WindOrderType typeInternal = GetMeshWindingOrder_IntersectionBased_Internal(targetFace, cloneFaces);
                result.Add(typeInternal);
            }

            int noneResultCount = result.Where(x => x == WindOrderType.None).Count();
            // Example: one None among five trials gives (5 - 1) / 5 * 100 = 80.
            resultQuality = (float)(testAmt - noneResultCount) / testAmt * 100;

            int cwCount = result.Where(x => x == WindOrderType.CW).Count();
            int ccwCount = result.Where(x => x == WindOrderType.CCW).Count();

            WindOrderType returnType = WindOrderType.None;
            // Equal counts, including the case where every trial returned None, leave the result
            // as None.
            if (cwCount > ccwCount)
            {
                returnType = WindOrderType.CW;
            }
            else if (cwCount < ccwCount)
            {
                returnType = WindOrderType.CCW;
            }
            return returnType;
        }

        /// <summary>
        /// Needs at least three other faces. The ray starts at a point on the sample face and
        /// follows its normal: zero forward hits mean CW and exactly one means CCW. With two or
        /// more hits, the hit farthest from the hits' average is chosen, and the sign of its offset
        /// from that average, dotted with that face's normal, decides the result.
        /// </summary>
        static WindOrderType GetMeshWindingOrder_IntersectionBased_Internal(TriangleFaceData targetSampleFace, List<TriangleFaceData> triangleFaces)
        {
            if (targetSampleFace == null)
            {
                return WindOrderType.None;
            }
            if (triangleFaces == null)
            {
                return WindOrderType.None;
            }
            if (triangleFaces.Count < 3)
            {
                return WindOrderType.None;
            }

            // Average of the midpoints of edges p1-p2 and p2-p3, which equals (p1 + 2*p2 + p3) / 4
            // and so lies inside the triangle.
            Vector3 centroid = ((targetSampleFace.p1 + targetSampleFace.p2) / 2 + (targetSampleFace.p2 + targetSampleFace.p3) / 2) / 2;
            Vector3 AB = targetSampleFace.p2 - targetSampleFace.p1;
            Vector3 AC = targetSampleFace.p3 - targetSampleFace.p1;
            // The cross product of AB and AC, so its direction flips when the corner order flips.
            Vector3 normalVec = Vector3.Cross(AB, AC).normalized;
            int numOfHits = GetNumOfHitFromRayToTriangles(centroid, normalVec, triangleFaces, out List<TriangleFaceData> hitFaces);

            if (numOfHits == 0)
            {
                return WindOrderType.CW;
            }
            if (numOfHits == 1)
            {
                return WindOrderType.CCW;
            }

            // Find the average hit position
            Vector3 avgHit = Vector3.zero;
            foreach (TriangleFaceData hitFace in hitFaces)
            {
                avgHit = avgHit + hitFace.hit;
            }
            avgHit = avgHit / hitFaces.Count;

            // Find the face farthest from the avg hit position
            float minDist = 0;
            TriangleFaceData closestFace = null;
            // Keeps the last hit whose distance is at least the running maximum, which starts at
            // 0. With two or more hits the first one always qualifies, so closestFace is never
            // null afterwards and ends up as the farthest hit.
            foreach (TriangleFaceData hitFace in hitFaces)
            {
                float dist = Vector3.Distance(hitFace.hit, avgHit);
                if (dist < minDist)
                {
                    continue;
                }
                minDist = dist;
                closestFace = hitFace;
            }

            // Get the normal of the chosen triangle
            Vector3 c_AB = closestFace.p2 - closestFace.p1;
            Vector3 c_AC = closestFace.p3 - closestFace.p1;
            // Not normalized, because only the sign of the following dot product is used.
            Vector3 c_normalVec = Vector3.Cross(c_AB, c_AC);

            float dot = Vector3.Dot(closestFace.hit - avgHit, c_normalVec);

            // Perpendicular vector
            if (dot == 0)
            {
                return WindOrderType.None;
            }
            // Same direction
            if (dot > 0)
            {
                return WindOrderType.CW;
            }
            // Opposite direction
            return WindOrderType.CCW;
        }

        /// <summary>
        /// Adds up, per triangle, the signed volume of the tetrahedron it forms with the origin. A
        /// positive total is reported as CW, a negative one as CCW, and exactly zero as None.
        /// </summary>
        public static WindOrderType GetMeshWindingOrder_VolumeBased(Vector3[] vertices, int[] unityTriangles, out float totalSignedVolume)
        {
            totalSignedVolume = 0;
            if (vertices == null)
            {
                return WindOrderType.None;
            }
            if (unityTriangles == null)
            {
                return WindOrderType.None;
            }
            if (vertices.Length < 3)
            {
                return WindOrderType.None;
            }
            if (unityTriangles.Length < 3)
            {
                return WindOrderType.None;
            }

            for (int i = 0; i < unityTriangles.Length; i += 3)
            {
                var p1 = vertices[unityTriangles[i + 0]];
                var p2 = vertices[unityTriangles[i + 1]];
                var p3 = vertices[unityTriangles[i + 2]];

                // Example: corners (1,0,0), (0,1,0), (0,0,1) give p2 x p3 = (1,0,0), which dotted
                // with p1 is 1, and divided by 6 is about 0.1667.
                float signedVolumeOfTriangle = Vector3.Dot(p1, Vector3.Cross(p2, p3)) / 6.0f;
                totalSignedVolume += signedVolumeOfTriangle;
            }

            WindOrderType returnType = WindOrderType.None;
            if (totalSignedVolume > 0)
            {
                returnType = WindOrderType.CW;
            }
            else if (totalSignedVolume < 0)
            {
                returnType = WindOrderType.CCW;
            }
            return returnType;
        }

        /// <summary>
        /// Counts only hits with t &gt; 0, that is, ahead of the origin. Each hit produces a new
        /// TriangleFaceData carrying the intersection point, so the returned count equals
        /// hitFaces.Count and the input faces are not modified.
        /// </summary>
        static int GetNumOfHitFromRayToTriangles(Vector3 rayOrigin, Vector3 rayVector, List<TriangleFaceData> triangleFaces, out List<TriangleFaceData> hitFaces)
        {
            int total = 0;
            hitFaces = new List<TriangleFaceData>();

            foreach (TriangleFaceData triangleFace in triangleFaces)
            {
                bool bRayIntersectsTriangle = RayTriangleIntersectionHelper.IntersectTriangle(rayOrigin, rayVector, triangleFace.p1, triangleFace.p2, triangleFace.p3, out double t, out double u, out double v);
                if (bRayIntersectsTriangle)
                {
                    if (t > 0)
                    {
                        ++total;
                        var hitFace = new TriangleFaceData()
                        {
                            p1 = triangleFace.p1,
                            p2 = triangleFace.p2,
                            p3 = triangleFace.p3,
                            hit = RayTriangleIntersectionHelper.CalculateIntersectionPoint(rayOrigin, rayVector, t)
                        };
                        hitFaces.Add(hitFace);
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Draws the three edges in one color with Debug.DrawLine, each visible for duration
        /// seconds.
        /// </summary>
        public static void DrawTriangle(Vector3 p1, Vector3 p2, Vector3 p3, Color toColor, float duration = 10f)
        {
            Debug.DrawLine(p1, p2, toColor, duration);
            Debug.DrawLine(p2, p3, toColor, duration);
            Debug.DrawLine(p3, p1, toColor, duration);
        }

        /// <summary>
        /// Fallback order: volume test on the input; then, after the debug OBJ exports and
        /// simplification, the volume test on the converted DMesh data, then the intersection test
        /// on that data. Only if conversion fails does the intersection test run on the original
        /// arrays.
        /// </summary>
        public static WindOrderType GetMeshWindingOrder(Vector3[] vertices, int[] unityTriangles)
        {
            WindOrderType returnType = GetMeshWindingOrder_VolumeBased(vertices, unityTriangles, out var someMeshVolume);
            if (returnType != WindOrderType.None)
            {
                return returnType;
            }

            var objContent = Custom.Tool.MeshToObjHelper.ExportToObjStr(vertices.ToList(), unityTriangles.ToList(), "ProcessingMesh");
            MCutHelper.ExportWinDebugFileThreadSafe(System.IO.Path.Combine(MCutHelper.MCutDebugObjectPath, "ProcessingMesh.obj"), objContent);

            // The simplified output feeds only the DMesh conversion below; 90 is passed through as
            // given.
            MeshReduceHelper.GetSimplifiedMesh(vertices, unityTriangles, out List<Vector3> simVertices, out List<int> simTriangles, 90);

            var objContentSim = Custom.Tool.MeshToObjHelper.ExportToObjStr(simVertices, simTriangles, "SimplifiedMesh");
            MCutHelper.ExportWinDebugFileThreadSafe(System.IO.Path.Combine(MCutHelper.MCutDebugObjectPath, "SimplifiedMesh.obj"), objContentSim);

            bool bDMeshConverted = Geometry3SharpLibHelper.ConvertMeshDataToDMesh(simVertices, simTriangles, out var dMeshData);
            if (bDMeshConverted)
            {
                var dVertices = dMeshData.Item1;
                var dTriangleIds = dMeshData.Item2;

                var objContentD = Custom.Tool.MeshToObjHelper.ExportToObjStr(dVertices, dTriangleIds, "ConvertedDMesh");
                MCutHelper.ExportWinDebugFileThreadSafe(System.IO.Path.Combine(MCutHelper.MCutDebugObjectPath, "ConvertedDMesh.obj"), objContentD);

                var returnTypeD = GetMeshWindingOrder_VolumeBased(dVertices.ToArray(), dTriangleIds.ToArray(), out var someMeshVolumeD);
                if (returnTypeD != WindOrderType.None)
                {
                    return returnTypeD;
                }
                return GetMeshWindingOrder_IntersectionBased(dVertices.ToArray(), dTriangleIds.ToArray(), out var resultQualityD);
            }


            return GetMeshWindingOrder_IntersectionBased(vertices, unityTriangles, out var resultQuality);
        }
    }
}
