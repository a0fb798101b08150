using System;
using UnityEngine;

/// <summary>
/// The loading bar with its text, percentage and cancel button. The menu creates it once; it
/// outlives scene loads until the game scene has loaded and destroys it.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    public UIProgressBar Bar;
    public UILabel TextLabel;
    public UILabel PercentLabel;
    public UIButtonAdv CancelButton;

    public static ProgressBar Instance { get; private set; }

    public event Action CancelButtonClicked;

    public int Progress { get; private set; }

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        CancelButton.Clicked += () =>
        {
            if (CancelButtonClicked != null)
                CancelButtonClicked();
        };
        InitLocalization();
        Reset();
    }

    /// <summary>
    /// Shows the bar at value percent; a null text keeps the text shown.
    /// </summary>
    public void SetProgress(int value, string text = null)
    {
        Progress = Mathf.Clamp(value, 0, 100);
        Bar.value = Progress / 100f;
        PercentLabel.text = Progress + "%";
        if (text != null)
            TextLabel.text = text;
        Enabled = true;
    }

    public void Reset()
    {
        Progress = 0;
        Bar.value = 0f;
        PercentLabel.text = "0%";
        TextLabel.text = string.Empty;
    }

    public void InitLocalization()
    {
        CancelButton.Label.text = Language.Get("Common_CANCEL");
    }
}
