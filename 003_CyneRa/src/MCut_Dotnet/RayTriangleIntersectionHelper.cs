using UnityEngine;

namespace MCut_Dotnet
{
/// <summary>
/// Möller–Trumbore ray/triangle test; u and v are barycentric coordinates of the hit and t is the
/// distance along dir in units of dir's length.
/// </summary>
public class RayTriangleIntersectionHelper
{
    const double EPSILON = 0.000001;
    // Test whether or not a Ray intersects a Triangle
    public static bool IntersectTriangle(Vector3 orig, Vector3 dir, Vector3 vert0, Vector3 vert1, Vector3 vert2, out double t, out double u, out double v)
    {
        t = 0;
        u = 0;
        v = 0;

        // find vectors for two edges sharing vert0
        Vector3 edge1 = new Vector3();
        Vector3 edge2 = new Vector3();
        Vector3 tvec = new Vector3();
        Vector3 pvec = new Vector3();
        Vector3 qvec = new Vector3();

        VectorMathHelper.Sub(ref edge1, vert1, vert0);
        VectorMathHelper.Sub(ref edge2, vert2, vert0);

        // begin calculating determinant - also used to calculate U parameter
        VectorMathHelper.Cross(ref pvec, dir, edge2);

        // if determinant is near zero, ray lies in plane of triangle
        double det = VectorMathHelper.Dot(edge1, pvec);

        VectorMathHelper.Sub(ref tvec, orig, vert0); // calculate distance from vert0 to ray origin
        // Computed before the near-zero check, so it may be infinite, but it is only used after
        // that check has passed.
        double inv_det = 1d / det;

        {
            // Positive det means the ray meets the triangle's front side; u and v are tested
            // against det unscaled, so the test needs no division.
            if (det > EPSILON)
            {
                u = VectorMathHelper.Dot(tvec, pvec); // U param
                // With det = 2, a u of 3 would become 1.5 after scaling, which lies outside the
                // triangle.
                if (u < 0f || u > det)
                {
                    return false;
                }

                VectorMathHelper.Cross(ref qvec, tvec, edge1); // calculate V param and test bound
                v = VectorMathHelper.Dot(dir, qvec);
                if (v < 0 || u + v > det)
                {
                    return false;
                }
            }
            else if (det < -EPSILON)
            {
                u = VectorMathHelper.Dot(tvec, pvec); // U param
                if (u > 0f || u < det)
                {
                    return false;
                }
                VectorMathHelper.Cross(ref qvec, tvec, edge1); // calculate V param and test bound
                v = VectorMathHelper.Dot(dir, qvec);
                if (v > 0 || u + v < det)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // The distance is returned even when t is negative, meaning the triangle lies behind the
        // origin; callers filter that case.
        t = VectorMathHelper.Dot(edge2, qvec) * inv_det;
        u = u * inv_det;
        v = v * inv_det;
        return true;
    }

    public static Vector3 CalculateIntersectionPoint(Vector3 orig, Vector3 dir, double t)
    {
        // The cast narrows t to float to match Unity's single-precision vectors.
        return orig + (float)t * dir;
    }
}
}
