// Stand-in for NGUI's UIInput: a text field showing its value (or default text) in its label.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, Password }
    public enum KeyboardType { Default }

    public static UIInput current;

    public UILabel label;
    public InputType inputType = InputType.Standard;
    public KeyboardType keyboardType = KeyboardType.Default;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    [SerializeField] string mValue = "";
    string mDefaultText = "";
    bool mDoInit = true;

    public string value
    {
        get { return mValue; }
        set
        {
            Init();
            mValue = value ?? "";
            if (characterLimit > 0 && mValue.Length > characterLimit) mValue = mValue.Substring(0, characterLimit);
            UpdateLabel();
        }
    }

    public bool isSelected
    {
        get { return UICamera.selectedObject == gameObject; }
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (isSelected) UICamera.selectedObject = null;
        }
    }

    void Start() { Init(); }

    // The label's text when the field is first used becomes the default text, as in NGUI.
    void Init()
    {
        if (!mDoInit || label == null) return;
        mDoInit = false;
        mDefaultText = label.text;
    }

    void UpdateLabel()
    {
        if (label == null) return;
        label.text = mValue.Length == 0 ? mDefaultText : inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
    }

    public void Submit()
    {
        if (!gameObject.activeInHierarchy || current != null) return;
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
    }
}
