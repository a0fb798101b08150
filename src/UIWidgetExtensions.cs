using UnityEngine;

/// <summary>
/// A widget's size as one vector (NGUI 2 sized widgets by their scale, NGUI 3 by width and height).
/// </summary>
public static class UIWidgetExtensions
{
    public static Vector2 GetVector2Scale(this UIWidget widget)
    {
        return new Vector2(widget.width, widget.height);
    }

    public static void SetVector2Scale(this UIWidget widget, float width, float height)
    {
        widget.width = Mathf.RoundToInt(width);
        widget.height = Mathf.RoundToInt(height);
    }

    public static void SetVector2Scale(this UIWidget widget, float factor)
    {
        widget.SetVector2Scale(widget.width * factor, widget.height * factor);
    }
}
