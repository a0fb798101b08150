using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reports a player of the room: pick the player from the list, type what happened, report.
/// </summary>
public class ReportAbuseWnd : MonoBehaviour
{
    public enum Result
    {
        Cancel,
        Report
    }

    public UILabel TitleLabel;
    public UILabel PlayerLabel;
    public UIInput Input;
    public UIButtonAdv ReportBtn;
    public UIButtonAdv CancelBtn;
    public UITablePositioned Table;
    public ListItem ListItem;

    /// <summary>
    /// Static, so it reflects the last window shown or closed.
    /// </summary>
    public static bool IsShowing { get; private set; }

    public event Action<Result> Closed;

    /// <summary>
    /// The picked player's row (its value is the PlayerInfo); kept after closing for the reader
    /// of the result.
    /// </summary>
    public ListItem SelectedItem { get; private set; }

    private void Awake()
    {
        ReportBtn.Clicked += ReportBtnOnClick;
        CancelBtn.Clicked += CancelBtnOnClick;
        TitleLabel.text = "Report Abuse";
        ReportBtn.Label.text = Language.Get("ReportAbuseWnd_REPORT");
        CancelBtn.Label.text = Language.Get("Common_CANCEL");
        Input.characterLimit = 300;
    }

    public void Show(List<PlayerInfo> players)
    {
        Visible = true;
        SelectedItem = null;
        PlayerLabel.text = Language.Get("ReportAbuseWnd_SELECT_PLAYER");
        Input.value = string.Empty;
        foreach (ListItem item in Table.GetComponentsInChildren<ListItem>())
            Destroy(item.gameObject);
        for (int i = 0; i < players.Count; i++)
        {
            ListItem item = NGUITools.AddChild(Table.gameObject, ListItem.gameObject).GetComponent<ListItem>();
            item.name = i.ToString("00000");
            item.Text = players[i].Name;
            item.SetValue(players[i]);
            item.OnClick += ItemOnClick;
        }
        Table.Reposition();
    }

    public void Close(Result result)
    {
        Visible = false;
        Audio.PlayButtonClick();
        if (Closed != null)
            Closed(result);
    }

    private bool Visible
    {
        set
        {
            gameObject.SetActive(value);
            IsShowing = value;
            if (value)
                PlayerInput.Instance.EscapePressed += CancelBtnOnClick;
            else
                PlayerInput.Instance.EscapePressed -= CancelBtnOnClick;
        }
    }

    private void ItemOnClick(ListItem item)
    {
        SelectedItem = item;
        PlayerLabel.text = item.Text;
    }

    /// <summary>
    /// A report needs a picked player and a text; until then the button does nothing.
    /// </summary>
    private void ReportBtnOnClick()
    {
        if (SelectedItem != null && Input.value.Trim().Length > 0)
            Close(Result.Report);
    }

    private void CancelBtnOnClick()
    {
        Close(Result.Cancel);
    }
}
