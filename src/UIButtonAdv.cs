using System;
using UnityEngine;

/// <summary>
/// NGUI button with a C# Clicked event and its caption label.
/// </summary>
public class UIButtonAdv : UIButton
{
    public UILabel Label;

    public event Action Clicked;

    protected override void OnClick()
    {
        if (!isEnabled)
            return;
        base.OnClick();
        if (Clicked != null)
            Clicked();
    }
}
