// Stand-in for NGUI's UIForwardEvents (NGUI): forwards UI event messages to a target object.
using UnityEngine;

public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;
    public bool onHover = false;
    public bool onPress = false;
    public bool onClick = false;
    public bool onDoubleClick = false;
    public bool onSelect = false;
    public bool onDrag = false;
    public bool onDrop = false;
    public bool onSubmit = false;
    public bool onScroll = false;

    /// <summary>
    /// Only click, press and hover are passed on here. NGUI forwards the rest too.
    /// </summary>
    void OnClick() { if (onClick && target != null) UICamera.Notify(target, "OnClick", null); }
    void OnPress(bool pressed) { if (onPress && target != null) UICamera.Notify(target, "OnPress", pressed); }
    void OnHover(bool isOver) { if (onHover && target != null) UICamera.Notify(target, "OnHover", isOver); }
}
