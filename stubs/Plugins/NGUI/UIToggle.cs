// Stand-in for NGUI's UIToggle: a check box (or radio button when group != 0) raising onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> list = new List<UIToggle>();

    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool mIsActive;

    // A radio button is switched off only by another of its group being switched on.
    public bool value
    {
        get { return mIsActive; }
        set { if (group == 0 || value) Set(value); }
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void OnClick()
    {
        if (enabled) value = !value;
    }

    void Set(bool state)
    {
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (var t in list.ToArray())
                if (t != this && t.group == group) t.Set(false);
        mIsActive = state;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = prev; }
    }
}
