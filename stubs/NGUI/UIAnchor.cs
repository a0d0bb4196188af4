// Stand-in for NGUI's UIAnchor (NGUI): anchoring settings, kept.
using UnityEngine;

/// <summary>
/// Nothing here moves the object, unlike NGUI's UIAnchor.
/// </summary>
public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
    public Camera uiCamera = null;
    public GameObject container = null;
    public Side side = Side.Center;
    public bool runOnlyOnce = true;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;
}
