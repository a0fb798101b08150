/*
 * One row of an options window: an icon, a label, and a Value object holding the widget that shows
 * the setting. Setting Name relabels the row and, unless ChangeColliderSize is false, resizes the
 * box collider to cover the icon and the label. Enabled greys or restores the icon, label and
 * value widget. SetValue picks the component on Value from the runtime type of the argument. The
 * OnClick message is passed on as the Clicked event.
 */
using System;
using Assets.Scripts.Multiplayer;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class OptionWndItem : MonoBehaviour
{
    public GameObject Value;
    public UISprite Icon;
    public UILabel Label;
    public bool ChangeColliderSize = true;
    private bool _enabled;
    private BoxCollider _collider;

    /// <summary>
    /// Half-grey used for disabled rows; _enabledColor is plain white.
    /// </summary>
    private readonly Color _disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    private readonly Color _enabledColor = new Color(1f, 1f, 1f, 1f);

    public event Action Clicked;

    public string Name
    {
        get { return Label.text; }
        set
        {
            Label.text = value;
            if(!ChangeColliderSize)
                return;
            // Width is scaled label width plus icon width plus the gap between them. Example:
            // label width 100, icon width 40, label at x 50 gives a gap of 10 and a size of 150 by
            // Icon.height, centered at (75, -height/2), so the box extends right and down from the
            // row origin.
            Vector2 scale = Label.GetVector2Scale ();
            Transform t = Label.cachedTransform;
            scale.x *= t.localScale.x;
            scale.y *= t.localScale.y;
            float labelOffset = Mathf.Abs(t.localPosition.x) - Icon.width;
            Collider.size = new Vector2(scale.x + Icon.width + labelOffset, Icon.height);
            Collider.center = new Vector3(Collider.size.x * 0.5f, Collider.size.y * -0.5f);
        }
    }

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            _enabled = value;
            var color = value ? _enabledColor : _disabledColor;
            Icon.color = color;
            Label.color = color;
            SetValueColor(color);
        }
    }

    public virtual void SetValue<T>(T value)
    {
        // This checks the MonoBehaviour's enabled flag, not the Enabled property, so greyed rows
        // still take values.
        if (!enabled)
            return;
        
        if(value is Skin)
        {
            var icon = Value.GetComponent<PlayerIcon>();
            // Unboxing through byte only works when Skin's underlying type is byte; otherwise it
            // throws InvalidCastException.
            icon.Init((Skin)(byte)(object)value);
        }else if(value is string)
        {
            Value.GetComponent<UILabel>().text = value.ToString();
        }
        else if (value is float || value is int)
        {
            // Both int and float are shown on a slider, converted to float.
            Value.GetComponent<UISlider>().value = Convert.ToSingle(value);
        }
        else if (value is bool)
        {
            var isOn = Convert.ToBoolean(value);
            Value.GetComponent<UILabel>().text = isOn ? Language.Get("OptionWndItem_ENABLED") : Language.Get("OptionWndItem_DISABLED");
        }
        else
        {
            // Any other type, including null, throws here.
            throw new ArgumentException("Invalid type of parameter");
        }
    }

    private void SetValueColor(Color color)
    {
        // A sprite on Value takes precedence; a label is coloured only when no sprite is present.
        var sprite = Value.GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.color = color;
        }
        else
        {
            var label = Value.GetComponent<UILabel>();
            if (label)
                label.color = color;
        }
    }

    private void OnClick()
    {
        OnClicked();
    }

    private void OnClicked()
    {
        if (Clicked != null)
            Clicked();
    }

    public BoxCollider Collider
    {
        get
        {
            // Fetched once and cached. RequireComponent ensures a BoxCollider exists for the cast.
            return _collider != null ? _collider : (_collider = (BoxCollider)collider);
        }
        set { _collider = value; }
    }
}
