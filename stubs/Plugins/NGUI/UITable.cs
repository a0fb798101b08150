// Stand-in for NGUI's UITable: stacks its active children, sorted by name, top to bottom by their widget bounds.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public virtual void Reposition()
    {
        var t = transform;
        var children = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).gameObject.activeSelf) children.Add(t.GetChild(i));
        children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        float y = 0f;
        foreach (var child in children)
        {
            var b = NGUIMath.CalculateRelativeWidgetBounds(child);
            var s = child.localScale;
            child.localPosition = new Vector3(-b.min.x * s.x, -y - b.max.y * s.y, child.localPosition.z);
            y += b.size.y * s.y;
        }
    }
}
