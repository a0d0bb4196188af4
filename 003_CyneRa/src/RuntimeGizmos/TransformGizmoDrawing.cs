/*
 * Generates world-space vertex lists for gizmo shapes and draws them as meshes. Pyramid, cone and
 * filled-disc builders append three vertices per triangle. Box, cube and ring builders append four
 * per quad, mostly from corners given by GetBaseSquare. BuildMesh turns one buffer into a cached
 * dynamic Mesh, told by a flag which layout the buffer holds, and SubmitMesh draws that mesh in a
 * color. A buffer should therefore hold one layout only.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RuntimeGizmos
{
    public static class TransformGizmoDrawing
    {
        /// <summary>
        /// Emits 18 vertices: the pyramid base as two triangles, then one triangle per base edge up
        /// to a tip 2 * size along axisDirection. Passing size / 2 to GetBaseSquare gives a base
        /// with side size for unit directions.
        /// </summary>
        public static void AddTriangles(Vector3 axisEnd, Vector3 axisDirection, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float size, List<Vector3> resultsBuffer)
        {
            var farPoint = axisEnd + (axisDirection * size * 2);
            var pyramidBase = GetBaseSquare(axisEnd, axisOtherDirection1, axisOtherDirection2, size / 2);
            
            resultsBuffer.Add(pyramidBase.bottomLeft);
            resultsBuffer.Add(pyramidBase.topLeft);
            resultsBuffer.Add(pyramidBase.topRight);
            
            resultsBuffer.Add(pyramidBase.bottomLeft);
            resultsBuffer.Add(pyramidBase.topRight);
            resultsBuffer.Add(pyramidBase.bottomRight);

            for (int i = 0; i < 4; i++)
            {
                resultsBuffer.Add(pyramidBase[i]);
                resultsBuffer.Add(pyramidBase[i + 1]);
                resultsBuffer.Add(farPoint);
            }
        }

        /// <summary>
        /// Emits 6 vertices per segment, so the default 16 segments give 96. Each segment adds a
        /// side triangle to the tip and a cap triangle to axisBase. The ring radius is size / 2,
        /// since the other directions are normalized first. A segments value of 0 or less adds
        /// nothing.
        /// </summary>
        public static void AddCone(Vector3 axisBase, Vector3 axisDirection, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float size, List<Vector3> resultsBuffer, int segments = 16)
        {
            float halfSize = size * 0.5f;
            Vector3 tipPoint = axisBase + (axisDirection * size * 2f);
            Vector3 perp1 = axisOtherDirection1.normalized * halfSize;
            Vector3 perp2 = axisOtherDirection2.normalized * halfSize;

            float step = 360f / segments;

            Vector3 RingPoint(int i)
            {
                float angle = i * step * Mathf.Deg2Rad;
                return axisBase + perp1 * Mathf.Cos(angle) + perp2 * Mathf.Sin(angle);
            }
            
            Vector3 prev = RingPoint(0);
            // RingPoint(segments) lies at 360 degrees, the same point as RingPoint(0), so the ring
            // closes.
            for (int i = 1; i <= segments; i++)
            {
                Vector3 cur = RingPoint(i);

                resultsBuffer.Add(prev);
                resultsBuffer.Add(cur);
                resultsBuffer.Add(tipPoint);

                // The cap triangle lists cur before prev, the reverse of the side triangle, so its
                // winding runs the other way.
                resultsBuffer.Add(axisBase);
                resultsBuffer.Add(cur);
                resultsBuffer.Add(prev);

                prev = cur;
            }
        }

        /// <summary>
        /// Builds a box of length size along axisDirection with half-width size / 2, as 24
        /// vertices.
        /// </summary>
        public static void AddSquares(Vector3 axisStart, Vector3 axisDirection, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float size, List<Vector3> resultsBuffer)
        {
            AddQuads(axisStart, axisDirection, axisOtherDirection1, axisOtherDirection2, size, size * 0.5f, resultsBuffer);
        }

        /// <summary>
        /// Each face sits h from the center and spans ±h on its two in-plane directions, so unit
        /// directions give a cube with edge size (24 vertices).
        /// </summary>
        public static void AddCubes(Vector3 center, Vector3 axisDirection, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float size, List<Vector3> resultsBuffer)
        {
            float h = size * 0.5f;
            Vector3 top = center + axisDirection * h;
            Vector3 bottom = center - axisDirection * h;
            Vector3 right = center + axisOtherDirection1 * h;
            Vector3 left = center - axisOtherDirection1 * h;
            Vector3 front = center + axisOtherDirection2 * h;
            Vector3 back = center - axisOtherDirection2 * h;

            AddQuad(top, axisOtherDirection1, axisOtherDirection2, h, resultsBuffer);
            AddQuad(bottom, axisOtherDirection1, axisOtherDirection2, h, resultsBuffer);
            AddQuad(right, axisDirection, axisOtherDirection2, h, resultsBuffer);
            AddQuad(left, axisDirection, axisOtherDirection2, h, resultsBuffer);
            AddQuad(front, axisDirection, axisOtherDirection1, h, resultsBuffer);
            AddQuad(back, axisDirection, axisOtherDirection1, h, resultsBuffer);
        }

        public static void AddCubesRect(Vector3 center, Vector3 axisDirection, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float sizeForward, float sizeSide, List<Vector3> resultsBuffer)
        {
            float hf = sizeForward * 0.5f;
            float hs = sizeSide* 0.5f;

            AddQuadRect(center + axisDirection * hf, axisOtherDirection1, axisOtherDirection2, hs, hs, resultsBuffer);
            AddQuadRect(center - axisDirection * hf, axisOtherDirection1, axisOtherDirection2, hs, hs, resultsBuffer);
            AddQuadRect(center + axisOtherDirection1 * hs, axisDirection, axisOtherDirection2, hf, hs, resultsBuffer);
            AddQuadRect(center - axisOtherDirection1 * hs, axisDirection, axisOtherDirection2, hf, hs, resultsBuffer);
            AddQuadRect(center + axisOtherDirection2 * hs, axisDirection, axisOtherDirection1, hf, hs, resultsBuffer);
            AddQuadRect(center - axisOtherDirection2 * hs, axisDirection, axisOtherDirection1, hf, hs, resultsBuffer);
        }

        /// <summary>
        /// The corners go +dir1−dir2, +dir1+dir2, −dir1+dir2, −dir1−dir2, around the edge, which is
        /// the order BuildMesh's quad split expects.
        /// </summary>
        private static void AddQuadRect(Vector3 center, Vector3 dir1, Vector3 dir2, float half1, float half2, List<Vector3> resultsBuffer)
        {
            resultsBuffer.Add(center + dir1 * half1 - dir2 * half2);
            resultsBuffer.Add(center + dir1 * half1 + dir2 * half2);
            resultsBuffer.Add(center - dir1 * half1 + dir2 * half2);
            resultsBuffer.Add(center - dir1 * half1 - dir2 * half2);
        }

        public static void AddQuads(Vector3 axisStart, Vector3 axisDirection, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float length, float width, List<Vector3> resultsBuffer)
        {
            var axisEnd = axisStart + (axisDirection * length);
            AddQuads(axisStart, axisEnd, axisOtherDirection1, axisOtherDirection2, width, resultsBuffer);
        }

        public static void AddQuad(Vector3 axisStart, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float width, List<Vector3> resultsBuffer)
        {
            var square = GetBaseSquare(axisStart, axisOtherDirection1, axisOtherDirection2, width);
            resultsBuffer.Add(square.bottomLeft);
            resultsBuffer.Add(square.topLeft);
            resultsBuffer.Add(square.topRight);
            resultsBuffer.Add(square.bottomRight);
        }

        /// <summary>
        /// Each corner is axisEnd ± axisOtherDirection1 * size ± axisOtherDirection2 * size, so
        /// size is a half-extent scaled by the directions' lengths. For center 0, directions
        /// (1,0,0) and (0,1,0) and size 1, the corners are bottomLeft (1,−1,0), topLeft (1,1,0),
        /// topRight (−1,1,0) and bottomRight (−1,−1,0). Listed in that order, they go around the
        /// square.
        /// </summary>
        public static Square GetBaseSquare(Vector3 axisEnd, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float size)
        {
            Square square = new Square();
            var dir1Size = (axisOtherDirection1 * size);
            var dir2Size = (axisOtherDirection2 * size);
            var spaceBot = dir1Size - dir2Size;
            var spaceTop = dir1Size + dir2Size;
            square.bottomLeft = axisEnd + spaceBot;
            square.topLeft = axisEnd + spaceTop;
            square.bottomRight = axisEnd - spaceTop;
            square.topRight = axisEnd - spaceBot;
            return square;
        }

        /// <summary>
        /// Draws a ring of radius size around pivotPoint, perpendicular to axisDirection, as a
        /// chain of thin boxes, one per 360 / circleDetail degrees. The box half-width is
        /// handleWidth times distanceMultiplier. With depthTest, a segment is added only if its
        /// start lies on the side of the plane through pivotPoint that faces position.
        /// </summary>
        public static void AddCircle(Vector3 position, Vector3 axisDirection, Vector3 pivotPoint, float size, List<Vector3> resultsBuffer, float distanceMultiplier, float handleWidth, int circleDetail, bool depthTest = true)
        {
            var scaledAxisDirection = axisDirection.normalized * size;
            // Slerp halfway between a vector and its opposite gives a perpendicular vector of the
            // same length. OtherDirection1, OtherDirection2 and the axis are therefore mutually
            // perpendicular, each of length size.
            var OtherDirection1 = Vector3.Slerp(scaledAxisDirection, -scaledAxisDirection, 0.5f);
            var OtherDirection2 = Vector3.Cross(scaledAxisDirection, OtherDirection1).normalized;
            OtherDirection2 *= size;
            // The single-index setter is column-major, so the columns become OtherDirection2, the
            // axis and OtherDirection1. MultiplyPoint3x4 of (cos θ, 0, sin θ) then gives cos
            // θ·OtherDirection2 + sin θ·OtherDirection1, a point on the circle.
            Matrix4x4 rotationMatrix = new Matrix4x4();
            rotationMatrix[0] = OtherDirection2.x;
            rotationMatrix[1] = OtherDirection2.y;
            rotationMatrix[2] = OtherDirection2.z;
            rotationMatrix[4] = scaledAxisDirection.x;
            rotationMatrix[5] = scaledAxisDirection.y;
            rotationMatrix[6] = scaledAxisDirection.z;
            rotationMatrix[8] = OtherDirection1.x;
            rotationMatrix[9] = OtherDirection1.y;
            rotationMatrix[10] = OtherDirection1.z;

            var start = pivotPoint + rotationMatrix.MultiplyPoint3x4(new Vector3(Mathf.Cos(0), 0, Mathf.Sin(0)));
            var end = Vector3.zero;
            float deltaTheta = (360f / circleDetail);
            Plane plane = new Plane((position - pivotPoint).normalized, pivotPoint);
            handleWidth *= distanceMultiplier;
            for (int i = 0; i < circleDetail + 1; i++)
            {
                end.x = Mathf.Cos(i * deltaTheta * Mathf.Deg2Rad);
                end.z = Mathf.Sin(i * deltaTheta * Mathf.Deg2Rad);
                end.y = 0f;
                end = pivotPoint + rotationMatrix.MultiplyPoint3x4(end);

                if (!depthTest || plane.GetSide(start))
                {
                    // normalDir points outward through the segment midpoint, so each box gets its
                    // thickness radially and along the raw axisDirection argument, whose length
                    // scales it.
                    var normalDir = (((start + end) * 0.5f) - pivotPoint).normalized;
                    AddQuads(start, end, normalDir, axisDirection, handleWidth, resultsBuffer);
                }

                start = end;
            }
        }

        /// <summary>
        /// Uses AddCircle's circle basis but emits a fan of circleDetail triangles (pivot, previous
        /// rim point, next rim point). Normalize changes only this method's copy of the Vector3.
        /// </summary>
        public static void AddFilledCircle(Vector3 axisDirection, Vector3 pivotPoint, float size, List<Vector3> resultsBuffer, int circleDetail)
        {
            axisDirection.Normalize();
            axisDirection *= size;
            var OtherDirection1 = Vector3.Slerp(axisDirection, -axisDirection, 0.5f);
            var OtherDirection2 = Vector3.Cross(axisDirection, OtherDirection1).normalized;
            OtherDirection2 *= size;
            Matrix4x4 rotationMatrix = new Matrix4x4();
            rotationMatrix[0] = OtherDirection2.x;
            rotationMatrix[1] = OtherDirection2.y;
            rotationMatrix[2] = OtherDirection2.z;
            rotationMatrix[4] = axisDirection.x;
            rotationMatrix[5] = axisDirection.y;
            rotationMatrix[6] = axisDirection.z;
            rotationMatrix[8] = OtherDirection1.x;
            rotationMatrix[9] = OtherDirection1.y;
            rotationMatrix[10] = OtherDirection1.z;

            float deltaTheta = (360f / circleDetail);

            var start = pivotPoint + rotationMatrix.MultiplyPoint3x4(new Vector3(1, 0, 0));
            for (int i = 1; i <= circleDetail; i++)
            {
                Vector3 end = new Vector3(Mathf.Cos(i * deltaTheta * Mathf.Deg2Rad), 0f, Mathf.Sin(i * deltaTheta * Mathf.Deg2Rad));
                end = pivotPoint + rotationMatrix.MultiplyPoint3x4(end);

                resultsBuffer.Add(pivotPoint);
                resultsBuffer.Add(start);
                resultsBuffer.Add(end);

                start = end;
            }
        }
        

        /// <summary>
        /// Writes 24 vertices: the start square, the end square, then four side quads that join
        /// corners i and i + 1 of both squares, as the Square indexer gives them.
        /// </summary>
        public static void AddQuads(Vector3 axisStart, Vector3 axisEnd, Vector3 axisOtherDirection1, Vector3 axisOtherDirection2, float width, List<Vector3> resultsBuffer)
        {
            var squareStart = GetBaseSquare(axisStart, axisOtherDirection1, axisOtherDirection2, width);
            var squareEnd = GetBaseSquare(axisEnd, axisOtherDirection1, axisOtherDirection2, width);

            resultsBuffer.Add(squareStart.bottomLeft);
            resultsBuffer.Add(squareStart.topLeft);
            resultsBuffer.Add(squareStart.topRight);
            resultsBuffer.Add(squareStart.bottomRight);
            resultsBuffer.Add(squareEnd.bottomLeft);
            resultsBuffer.Add(squareEnd.topLeft);
            resultsBuffer.Add(squareEnd.topRight);
            resultsBuffer.Add(squareEnd.bottomRight);

            for (int i = 0; i < 4; i++)
            {
                //SIDES----
                resultsBuffer.Add(squareStart[i]);
                resultsBuffer.Add(squareEnd[i]);
                resultsBuffer.Add(squareEnd[i + 1]);
                resultsBuffer.Add(squareStart[i + 1]);
            }
        }

        /// <summary>
        /// Shared by every BuildMesh call and cleared at its start, so no new index list is
        /// allocated per build.
        /// </summary>
        private static readonly List<int> triangleIndexBuffer = new List<int>();
        /// <summary>
        /// Looked up once, so SubmitMesh can set _Color through the property block without a string
        /// lookup on every draw.
        /// </summary>
        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");

        /// <summary>
        /// Creates the mesh once, marks it dynamic and stores it in cached, then clears and refills
        /// it on later calls. Null or empty input clears any existing mesh and returns null,
        /// leaving cached in place.
        /// </summary>
        public static Mesh BuildMesh(List<Vector3> verts, bool quads, ref Mesh cached)
        {
            if (verts == null || verts.Count == 0)
            {
                if (cached != null) cached.Clear();
                return null;
            }

            if (cached == null)
            {
                cached = new Mesh { name = "GizmoDynamic" };
                cached.MarkDynamic();
            }

            cached.Clear();
            cached.SetVertices(verts);
            triangleIndexBuffer.Clear();

            // Each group of four vertices becomes triangles (i, i+1, i+2) and (i, i+2, i+3).
            // Trailing vertices that don't fill a group are skipped, so 10 vertices give two quads
            // and 12 indices.
            if (quads)
            {
                for (int i = 0; i + 3 < verts.Count; i += 4)
                {
                    triangleIndexBuffer.Add(i); 
                    triangleIndexBuffer.Add(i + 1);
                    triangleIndexBuffer.Add(i + 2);
                    triangleIndexBuffer.Add(i); 
                    triangleIndexBuffer.Add(i + 2);
                    triangleIndexBuffer.Add(i + 3);
                }
            }
            else
            {
                for (int i = 0; i + 2 < verts.Count; i += 3)
                {
                    triangleIndexBuffer.Add(i); 
                    triangleIndexBuffer.Add(i + 1);
                    triangleIndexBuffer.Add(i + 2);
                }
            }

            cached.SetTriangles(triangleIndexBuffer, 0, true);
            cached.RecalculateBounds();
            return cached;
        }

        /// <summary>
        /// Queues the mesh for this frame with an identity matrix, so vertices are used as world
        /// positions, on the given layer and camera. The color goes through mpb, which is used
        /// without a null check. The optional second material draws the same mesh with the same
        /// block. Nothing is drawn if the mesh is null or the material is missing or destroyed.
        /// </summary>
        public static void SubmitMesh(List<Vector3> verts, bool quads, Color color, ref Mesh cached, Material material, MaterialPropertyBlock mpb, Camera camera, int layer, Material secondaryMaterial = null)
        {
            var mesh = BuildMesh(verts, quads, ref cached);

            if (!mesh || !material)
                return;

            mpb.SetColor(ColorPropertyId, color);
            Graphics.DrawMesh(mesh, Matrix4x4.identity, material, layer, camera, 0, mpb);

            if (secondaryMaterial != null)
            {
                Graphics.DrawMesh(mesh, Matrix4x4.identity, secondaryMaterial, layer, camera, 0, mpb);
            }
        }

    }
}
