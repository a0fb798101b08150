/*
 * Shows or hides a cursor object and, in break mode, animates it by stepping the texture offset
 * across a strip of ten sprite frames. Show swaps the material and restarts the frame timer, while
 * Hide deactivates the object and resets the frame.
 */
using System.Collections;
using UnityEngine;

public class CubeCursor : MonoBehaviour
{
    private const int SpriteCount = 10;
    private const float SpriteStep = 0.0625f;
    private const string AnimateName = "Animate";
    public Material BreakCursorMaterial;

    public Material CubeCursorMaterial;
    private MeshRenderer _meshRenderer;

    private int _frame;

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    private void Awake()
    {
        _meshRenderer = transform.GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Each tick uses the current frame and then advances it, so offsets run 0, 0.0625, … 0.5625
    /// and frame 9 wraps back to 0.
    /// </summary>
    private IEnumerator Animate(float time)
    {
        while (true)
        {
            _meshRenderer.material.mainTextureOffset = new Vector2(SpriteStep * _frame++, 0);
            if (_frame > SpriteCount - 1)
                _frame = 0;
            yield return new WaitForSeconds(time);
        }
    }

    public void Hide()
    {
        Enabled = false;
        StopAllCoroutines();
        _frame = 0;
    }

    public void Show(bool @break, float breakTime)
    {
        Enabled = true;
        if (@break)
        {
            StopAllCoroutines();
            _frame = 0;
            _meshRenderer.material = BreakCursorMaterial;
            // The break time is split over the ten frames: a breakTime of 1 gives 0.1 s per frame,
            // one full pass per break.
            StartCoroutine(AnimateName, breakTime/SpriteCount);
        }
        else
        {
            _meshRenderer.material = CubeCursorMaterial;
        }
    }
}
