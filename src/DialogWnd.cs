using UnityEngine;

/// <summary>
/// Window with a title, a message and one or two buttons.
/// </summary>
public class DialogWnd : DefaultWnd
{
    public UILabel Message;

    /// <summary>
    /// A question answered with Yes or No.
    /// </summary>
    public void Show(string wndName, string message)
    {
        Show(wndName, message, Language.Get("Common_YES"), Language.Get("Common_NO"));
    }

    /// <summary>
    /// A null or empty message hides the message label.
    /// </summary>
    public void Show(string wndName, string message, string leftBtn, string rightBtn)
    {
        if (Message != null)
        {
            Message.text = message;
            Message.gameObject.SetActive(!string.IsNullOrEmpty(message));
        }
        Show(wndName, leftBtn, rightBtn);
    }
}
