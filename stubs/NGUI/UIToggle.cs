// Stand-in for NGUI's UIToggle (NGUI): an on/off state; changing it runs onChange with UIToggle.current set, and turns off the others of its group.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public delegate bool Validate(bool choice);

    public int group = 0;
    public UIWidget activeSprite;
    public bool startsActive = false;
    public bool instantTween = false;
    public bool optionCanBeNone = false;
    public Validate validator;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted = false;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value, true);
        }
    }

    public bool isChecked { get { return value; } set { this.value = value; } }

    public static UIToggle GetActiveToggle(int group)
    {
        foreach (var t in list) if (t != null && t.group == group && t.mIsActive) return t;
        return null;
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }

    protected virtual void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive, false);
    }

    protected virtual void OnClick()
    {
        if (enabled && !(group != 0 && value && !optionCanBeNone)) value = !value;
    }

    public void Set(bool state, bool notify = true)
    {
        if (validator != null && !validator(state)) return;
        if (!mStarted) { mIsActive = state; startsActive = state; if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f; return; }
        if (mIsActive == state) return;

        if (group != 0 && state)
        {
            foreach (var t in list.ToArray())
                if (t != this && t != null && t.group == group) t.Set(false, notify);
        }

        mIsActive = state;
        // The alpha switches at once here; NGUI fades the sprite with a short tween unless
        // instantTween is set, which this stub ignores.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

        if (notify && current == null)
        {
            var tog = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = tog; }
        }
    }
}
