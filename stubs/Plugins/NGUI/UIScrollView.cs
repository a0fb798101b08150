// Stand-in for NGUI's UIScrollView: a clipped panel whose position is shown by its scroll bar.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public UIProgressBar verticalScrollBar;
    public Vector3 currentMomentum = Vector3.zero;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // Back to the top: the scroll bar at 0 and no clip offset or momentum left.
    public virtual void ResetPosition()
    {
        currentMomentum = Vector3.zero;
        if (panel != null) panel.clipOffset = Vector2.zero;
        if (verticalScrollBar != null) verticalScrollBar.value = 0f;
    }

    // A mouse wheel step: a positive delta moves towards the top.
    public virtual void Scroll(float delta)
    {
        if (verticalScrollBar != null) verticalScrollBar.value -= delta;
    }
}
