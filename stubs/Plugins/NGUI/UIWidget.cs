// Stand-in for NGUI's UIWidget: a rectangle of a given size, colour and pivot; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public int width = 100;
    public int height = 100;
    public Color color = Color.white;
    public int depth;
    public Pivot pivot = Pivot.Center;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    public UIPanel panel
    {
        get { return UIPanel.Find(cachedTransform, true, gameObject.layer); }
    }

    // Fraction of the size left and below the pivot (x: 0 left .. 1 right; y: 0 bottom .. 1 top).
    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)pivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    public void MakePixelPerfect()
    {
        var p = cachedTransform.localPosition;
        cachedTransform.localPosition = new Vector3((float)System.Math.Round(p.x), (float)System.Math.Round(p.y), p.z);
    }
}
