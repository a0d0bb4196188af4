// Stand-in for UIGradientUtils (UI Gradient scripts): the math of a gradient at an angle across a UI rect.
using UnityEngine;

public static class UIGradientUtils
{
    /// <summary>The corners of a quad in the order UI text emits them (top-left, top-right, bottom-right, bottom-left), in the unit rect.</summary>
    public static readonly Vector2[] VerticePositions = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };

    /// <summary>The unit direction of the angle (degrees): 0 gives (1, 0).</summary>
    public static Vector2 RotationDir(float angle)
    {
        float radians = angle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
    }

    /// <summary>
    /// Maps a point of rect into gradient space: turned by the direction's angle about the rect's
    /// centre, with the rect scaled to the unit square; y then runs 0..1 across the gradient
    /// (at angle 0, from the rect's bottom to its top).
    /// </summary>
    public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
    {
        float cos = dir.x, sin = dir.y;
        float sx = rect.width != 0f ? 1f / rect.width : 0f;
        float sy = rect.height != 0f ? 1f / rect.height : 0f;
        float cx = rect.center.x, cy = rect.center.y;
        // Unit point q = ((p - c) * s); result = R(-angle) * q + (0.5, 0.5).
        float m00 = cos * sx, m01 = sin * sy, m10 = -sin * sx, m11 = cos * sy;
        return new Matrix2x3(m00, m01, 0.5f - (m00 * cx + m01 * cy), m10, m11, 0.5f - (m10 * cx + m11 * cy));
    }
}
