// Stand-in for NGUI's TypewriterEffect (NGUI): reveals its label's text a few characters per frame, then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public static TypewriterEffect current;

    public int charsPerSecond = 20;
    public float fadeInTime = 0f;
    public float delayOnPeriod = 0f;
    public float delayOnNewLine = 0f;
    public bool keepFullDimensions = false;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    // The project's addition: the text before Arabic shaping.
    public string unfixedText;

    UILabel mLabel;
    public string mFullText = "";
    int mCurrentOffset = 0;
    float mNextChar = 0f;
    bool mReset = true;
    bool mActive = false;

    public bool isActive { get { return mActive; } }

    public void ResetToBeginning()
    {
        Finish();
        mReset = true;
        mActive = true;
        mNextChar = 0f;
        mCurrentOffset = 0;
        Update();
    }

    public void Finish(bool skipToEnd) { Finish(); }

    public void Finish()
    {
        if (mActive)
        {
            mActive = false;
            if (!mReset) { mCurrentOffset = mFullText.Length; if (mLabel != null) mLabel.text = mFullText; }
            current = this;
            EventDelegate.Execute(onFinished);
            current = null;
        }
    }

    void OnEnable() { mReset = true; mActive = true; }
    void OnDisable() { Finish(); }

    void Update()
    {
        if (!mActive) return;
        if (mReset)
        {
            mCurrentOffset = 0;
            mReset = false;
            mLabel = GetComponent<UILabel>();
            mFullText = mLabel != null ? mLabel.text : "";
        }
        // One character is added per frame at most, unless charsPerSecond is zero or less, which
        // shows the whole text at once. fadeInTime, delayOnPeriod, delayOnNewLine and
        // keepFullDimensions are never read, whereas NGUI fades characters in and pauses after
        // sentence ends and line breaks.
        while (mCurrentOffset < mFullText.Length && mNextChar <= Time.unscaledTime)
        {
            ++mCurrentOffset;
            mNextChar = Time.unscaledTime + (charsPerSecond > 0 ? 1f / charsPerSecond : 0f);
        }
        if (mLabel != null) mLabel.text = mFullText.Substring(0, Mathf.Min(mCurrentOffset, mFullText.Length));
        if (mCurrentOffset >= mFullText.Length)
        {
            if (mLabel != null) mLabel.text = mFullText;
            current = this;
            EventDelegate.Execute(onFinished);
            current = null;
            mActive = false;
        }
    }
}
