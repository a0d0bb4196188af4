// Stand-in for NGUI's UIInput (NGUI): keeps the typed value (with the integer validation, its digits alone, as NGUI's Validate keeps them), shows it on its label when it changes (a value set as it is leaves the label's text), and runs onChange/onSubmit (and the project's onSelect/onDeselect) delegates with UIInput.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }
    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }
    public enum KeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }
    public enum OnReturnKey { Default, Submit, NewLine }

    public static UIInput current;
    public static UIInput selection;

    public UILabel label;
    public InputType inputType = InputType.Standard;
    public OnReturnKey onReturnKey = OnReturnKey.Default;
    public KeyboardType keyboardType = KeyboardType.Default;
    public Validation validation = Validation.None;
    public int characterLimit = 0;
    public string savedAs;
    public Color activeTextColor = Color.white;
    public Color caretColor = new Color(1f, 1f, 1f, 0.8f);
    public Color selectionColor = new Color(1f, 223f / 255f, 141f / 255f, 0.5f);
    public bool selectAllTextOnFocus = true;
    public bool hideInput = false;

    // The project's additions: suggestion state and delegates run on select and deselect.
    public bool hasSuggestions = false;
    public bool justSuggested = false;
    public List<EventDelegate> onSelect = new List<EventDelegate>();
    public List<EventDelegate> onDeselect = new List<EventDelegate>();

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected string mValue = "";
    protected string mDefaultText = "";
    protected Color mDefaultColor = Color.white;
    protected int mSelectionStart = 0;
    protected int mSelectionEnd = 0;
    bool mStarted, mDoInit = true;

    public string defaultText { get { return mDefaultText; } set { Init(); mDefaultText = value ?? ""; UpdateLabel(); } }
    public Color defaultColor { get { return mDefaultColor; } set { mDefaultColor = value; } }

    public string text { get { return value; } set { this.value = value; } }

    public string value
    {
        get { return mValue; }
        set { Set(value, true); }
    }

    public void Set(string value, bool notify = true)
    {
        Init();
        value = value ?? "";
        value = Validate(value.Replace("\\b", "\b"));
        if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
        if (mValue == value) return;
        mValue = value;
        mSelectionStart = mSelectionEnd = value.Length;
        if (!string.IsNullOrEmpty(savedAs)) PlayerPrefs.SetString(savedAs, value);
        UpdateLabel();
        if (notify) ExecuteOnChange();
    }

    /// <summary>The text the field keeps of the one given: with the integer validation, its digits and a leading minus.</summary>
    public string Validate(string val)
    {
        if (validation != Validation.Integer) return val;
        var kept = new System.Text.StringBuilder(val.Length);
        foreach (var ch in val)
            if ((ch >= '0' && ch <= '9') || (ch == '-' && kept.Length == 0)) kept.Append(ch);
        return kept.ToString();
    }

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (!value) { if (isSelected) OnSelect(false); }
            else if (!isSelected) OnSelect(true);
        }
    }

    public int cursorPosition { get { return isSelected ? mSelectionEnd : mValue.Length; } set { mSelectionEnd = Mathf.Clamp(value, 0, mValue.Length); } }
    public int selectionStart { get { return isSelected ? mSelectionStart : mValue.Length; } set { mSelectionStart = Mathf.Clamp(value, 0, mValue.Length); } }
    public int selectionEnd { get { return isSelected ? mSelectionEnd : mValue.Length; } set { mSelectionEnd = Mathf.Clamp(value, 0, mValue.Length); } }

    protected virtual void Start()
    {
        if (mStarted) return;
        mStarted = true;
        Init();
        if (!string.IsNullOrEmpty(savedAs) && PlayerPrefs.HasKey(savedAs)) Set(PlayerPrefs.GetString(savedAs), false);
        UpdateLabel();
    }

    /// <summary>Takes the label's text and colour as the default text, once, before a value is first shown on it: an emptied field shows that text again (UserSettings.cs:652 empties the description so).</summary>
    void Init()
    {
        if (!mDoInit || label == null) return;
        mDoInit = false;
        mDefaultText = label.text;
        mDefaultColor = label.color;
    }

    protected virtual void OnSelect(bool isSelected)
    {
        if (isSelected)
        {
            if (selection != null && selection != this) selection.OnSelect(false);
            selection = this;
            mSelectionStart = selectAllTextOnFocus ? 0 : mValue.Length;
            mSelectionEnd = mValue.Length;
            UpdateLabel();
            Run(onSelect);
        }
        else
        {
            if (selection == this) selection = null;
            UpdateLabel();
            Run(onDeselect);
        }
    }

    void Run(List<EventDelegate> list)
    {
        if (list == null || list.Count == 0) return;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = prev; }
    }

    protected void ExecuteOnChange() { Run(onChange); }

    /// <summary>Ends the edit as the Return key does: runs onSubmit with UIInput.current set.</summary>
    public void Submit()
    {
        if (current == null) Run(onSubmit);
    }

    public void RemoveFocus() { isSelected = false; }
    public void SaveValue() { if (!string.IsNullOrEmpty(savedAs)) PlayerPrefs.SetString(savedAs, mValue); }
    public void LoadValue() { if (!string.IsNullOrEmpty(savedAs)) Set(PlayerPrefs.GetString(savedAs, mValue), true); }

    // The project's addition: there is no touch keyboard here.
    public void HideTouchScreenKeyboard() { }

    public void UpdateLabel()
    {
        if (label == null) return;
        string shown;
        if (string.IsNullOrEmpty(mValue) && !isSelected) { shown = mDefaultText; label.color = mDefaultColor; }
        else
        {
            shown = inputType == InputType.Password && !hideInput ? new string('*', mValue.Length) : mValue;
            label.color = activeTextColor;
        }
        label.text = shown;
    }
}
