// Stand-in for NGUI's UIButton: runs its onClick delegates when clicked while enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    // Enabled when the component is enabled and its collider (if any) is enabled, as in NGUI.
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            var c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
        set
        {
            var c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            else enabled = value;
        }
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}
