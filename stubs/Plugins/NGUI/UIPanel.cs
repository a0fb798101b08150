// Stand-in for NGUI's UIPanel: holds depth, alpha and the clip region; answers what is inside it.
using UnityEngine;

public class UIPanel : UIRect
{
    public int depth;
    public float alpha = 1f;
    public Vector4 baseClipRegion = Vector4.zero;
    public Vector2 clipOffset = Vector2.zero;

    // True when the world point lies inside the clip region; a region of zero size clips nothing.
    public bool IsVisible(Vector3 worldPos)
    {
        if (baseClipRegion.z <= 0f || baseClipRegion.w <= 0f) return true;
        var p = cachedTransform.InverseTransformPoint(worldPos);
        float dx = p.x - baseClipRegion.x - clipOffset.x, dy = p.y - baseClipRegion.y - clipOffset.y;
        return Mathf.Abs(dx) <= baseClipRegion.z * 0.5f && Mathf.Abs(dy) <= baseClipRegion.w * 0.5f;
    }

    // The panel above trans; when there is none and createIfMissing, one is added to the top object.
    public static UIPanel Find(Transform trans, bool createIfMissing, int layer)
    {
        var panel = NGUITools.FindInParents<UIPanel>(trans.gameObject);
        if (panel != null || !createIfMissing) return panel;
        while (trans.parent != null) trans = trans.parent;
        return trans.gameObject.AddComponent<UIPanel>();
    }
}
