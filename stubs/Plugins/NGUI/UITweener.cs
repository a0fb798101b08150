// Stand-in for NGUI's UITweener: plays a 0..1 factor over duration seconds, frame by frame, then stops.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    float mFactor;
    float mDirection = 1f;

    public void ResetToBeginning()
    {
        mFactor = mDirection < 0f ? 1f : 0f;
        OnUpdate(mFactor, false);
    }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    void Update()
    {
        // Linear and once only; NGUI adds curves and loops.
        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDirection * Time.deltaTime / duration) : (mDirection > 0f ? 1f : 0f);
        bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
        OnUpdate(mFactor, finished);
        if (finished) enabled = false;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}
