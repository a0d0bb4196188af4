/*
 * UI mesh effect that multiplies each vertex colour by a two-colour gradient set by an angle. It
 * maps each vertex to a unit-square corner, transforms it by a matrix built from the angle's
 * direction, and uses the resulting Y to blend the colours.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Text Gradient")]
public class UITextGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;

    [Range(-180, 180)]
    public float m_angle = 0.0f;

    public override void ModifyMesh(VertexHelper vh)
    {
        // A disabled effect leaves the mesh untouched.
        if (!enabled)
            return;

        var rectTransform = graphic.rectTransform;
        Rect r = rectTransform.rect;
        var dir = UIGradientUtils.RotationDir(this.m_angle);
        var local = UIGradientUtils.LocalPositionMatrix(new Rect(0, 0, 1, 1), dir);

        UIVertex v = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref v, i);
            // Treats vertices as quads, taking corner i % 4 as this vertex's position.
            var localPos = UIGradientUtils.VerticePositions[i % 4];
            var position = local * localPos;
            // Multiplying keeps the text's own colour, and a white gradient leaves it unchanged.
            v.color *= Color.Lerp(m_color2, m_color1, position.y);
            vh.SetUIVertex(v, i);
        }
    }
}
