// Stand-in for NGUI's UIDragScrollView: holds the scroll view a drag on this object moves.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}
