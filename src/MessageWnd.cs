/*
 * Shows a message window by setting its label text, then opening it with one Ok button.
 */
using UnityEngine;

public class MessageWnd : DefaultWnd
{
    public UILabel TextLabel;

    public void Show(string wndName, string text)
    {
        TextLabel.text = text;
        Show(wndName, Assets.Scripts.Enums.LangResources.Windows.Ok, null);
    }
}
