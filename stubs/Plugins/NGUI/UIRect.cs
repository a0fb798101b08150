// Stand-in for NGUI's UIRect: base of widgets and panels, with cached references and anchors.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    Camera mCam;

    public GameObject cachedGameObject { get { return gameObject; } }
    public Transform cachedTransform { get { return transform; } }

    // The camera drawing this rect: the one above it in the hierarchy, else the main camera.
    public Camera anchorCamera
    {
        get
        {
            if (mCam == null) mCam = NGUITools.FindInParents<Camera>(gameObject);
            if (mCam == null) mCam = Camera.main;
            return mCam;
        }
    }

    public void ResetAnchors()
    {
        mCam = null;
    }
}
