// Stand-in for UIGradient (UI Gradient): the two colours of a UI graphic's gradient; not rendered.
using UnityEngine;

public class UIGradient : MonoBehaviour
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;
    public float m_angle;
}
