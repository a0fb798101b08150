using UnityEngine;

/// <summary>
/// A label that shows a text for a moment and then hides it.
/// </summary>
public class FadingLabel : MonoBehaviour
{
    public UILabel Label;
    public float ShowTime = 2f;

    private float _hideTime;

    public string Text
    {
        get { return Label.text; }
        set
        {
            Label.text = value;
            Label.enabled = true;
            _hideTime = Time.time + ShowTime;
        }
    }

    private void Update()
    {
        if (Label.enabled && Time.time >= _hideTime)
            Label.enabled = false;
    }
}
