// Stand-in for NGUI's UIButton (NGUI): a clickable widget; OnClick (sent by UICamera) runs its onClick delegates with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    public GameObject tweenTarget;
    public bool dragHighlight = false;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    public Color defaultColor = Color.white;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    // The project's additions: delegates run when the pointer enters and leaves the button.
    public List<EventDelegate> onHoverIn = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();

    [SerializeField] string mNormalSprite;
    bool mIsEnabled = true;

    public string normalSprite
    {
        get { return mNormalSprite; }
        set { mNormalSprite = value; var sp = GetComponent<UISprite>(); if (sp != null) sp.spriteName = value; }
    }

    /// <summary>
    /// NGUI reads and sets the enabled state of the object's collider here, but this stub keeps its
    /// own flag.
    /// </summary>
    public virtual bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set { mIsEnabled = value; }
    }

    /// <summary>
    /// Both are empty, so state changes bring no colour tweens or sprite swaps, unlike NGUI.
    /// </summary>
    public void SetState(int state, bool immediate) { }
    public void UpdateColor(bool instant) { }

    protected virtual void OnHover(bool isOver)
    {
        if (!isEnabled) return;
        EventDelegate.Execute(isOver ? onHoverIn : onHoverOut);
    }

    public virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}
