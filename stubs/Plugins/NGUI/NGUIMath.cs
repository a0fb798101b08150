// Stand-in for NGUI's NGUIMath: widget bounds relative to a transform.
using UnityEngine;

public static class NGUIMath
{
    // The union of the rectangles of the active widgets under root (root included), in root's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform root)
    {
        bool any = false;
        var min = Vector3.zero;
        var max = Vector3.zero;
        foreach (var w in root.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled || !w.gameObject.activeInHierarchy) continue;
            var po = w.pivotOffset;
            float x0 = -po.x * w.width, y0 = -po.y * w.height;
            var wt = w.cachedTransform;
            foreach (var c in new[] { new Vector3(x0, y0, 0f), new Vector3(x0 + w.width, y0 + w.height, 0f), new Vector3(x0, y0 + w.height, 0f), new Vector3(x0 + w.width, y0, 0f) })
            {
                var p = root.InverseTransformPoint(wt.TransformPoint(c));
                min = any ? Vector3.Min(min, p) : p;
                max = any ? Vector3.Max(max, p) : p;
                any = true;
            }
        }
        var b = new Bounds();
        b.SetMinMax(min, max);
        return b;
    }
}
