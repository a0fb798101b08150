using UnityEngine;

/// <summary>
/// One line (or a few) of the on-screen message lists. Its object is named after its id, so a
/// table shows the messages in id order.
/// </summary>
public class OnScreenMessage : MonoBehaviour
{
    public UILabel Label;
    public int LineHeight = 20;
    public float CharWidth = 10f;

    public int Id { get; private set; }

    public Transform CachedTransform
    {
        get { return transform; }
    }

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    public UIWidget.Pivot Pivot
    {
        set { Label.pivot = value; }
    }

    /// <summary>
    /// Width and height of the text as laid out.
    /// </summary>
    public Vector2 Size
    {
        get { return new Vector2(Label.width, Label.height); }
    }

    /// <summary>
    /// Sets the text and colour; the text wraps at width into at most maxLines lines. A message
    /// reused in place (resetPosition) starts again at the table's origin.
    /// </summary>
    public void Init(string text, int id, bool enabled, Color color, UIWidget.Pivot pivot, int width, int maxLines, Transform parent, bool resetPosition = false)
    {
        Id = id;
        name = ((long)id - int.MinValue).ToString("D10");
        CachedTransform.parent = parent;
        if (resetPosition)
            CachedTransform.localPosition = Vector3.zero;
        Label.text = text;
        Label.color = color;
        Label.pivot = pivot;
        Label.width = width;
        int lines = Mathf.Clamp(Mathf.CeilToInt(text.Length * CharWidth / Mathf.Max(1, width)), 1, Mathf.Max(1, maxLines));
        Label.height = lines * LineHeight;
        Enabled = enabled;
    }

    /// <summary>
    /// Puts this message right below the other one.
    /// </summary>
    public void SetAfter(OnScreenMessage other)
    {
        CachedTransform.localPosition = other.CachedTransform.localPosition - new Vector3(0f, other.Size.y, 0f);
    }
}
