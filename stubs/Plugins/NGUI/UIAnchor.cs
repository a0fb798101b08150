// Stand-in for NGUI's UIAnchor: holds the camera and the offset relative to the screen.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;
    public Vector2 relativeOffset = Vector2.zero;
}
