// Stand-in for NGUI's UIGrid: lays its active children out in cells, maxPerLine to a row.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;

    public void Reposition()
    {
        int x = 0, y = 0;
        var t = transform;
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, child.localPosition.z);
            if (maxPerLine > 0 && ++x >= maxPerLine) { x = 0; y++; }
            else if (maxPerLine <= 0) x++;
        }
    }
}
