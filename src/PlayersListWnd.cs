using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The players of the room: the player's own name first, then the others by name.
/// </summary>
public class PlayersListWnd : MonoBehaviour
{
    public UILabel TitleLabel;
    public UIButtonAdv BackBtn;
    public UITablePositioned Table;
    public ListItem ListItem;

    /// <summary>
    /// Static, so it reflects the last value set on any instance.
    /// </summary>
    public static bool IsShowing { get; private set; }

    public event Action Closed;

    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        set
        {
            gameObject.SetActive(value);
            IsShowing = value;
            if (value)
                PlayerInput.Instance.EscapePressed += Close;
            else
                PlayerInput.Instance.EscapePressed -= Close;
        }
    }

    private void Awake()
    {
        BackBtn.Clicked += Close;
        TitleLabel.text = Language.Get("GameMenuWnd_PLAYERS_LIST");
        BackBtn.Label.text = Language.Get("GameMenuWnd_BACK_GAME");
    }

    public void SetPlayers(Dictionary<int, PlayerInfo> players)
    {
        foreach (ListItem item in Table.GetComponentsInChildren<ListItem>())
            Destroy(item.gameObject);
        var names = new List<string> { OptionsStorage.PlayerName };
        names.AddRange(players.Values.Select(p => p.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
        for (int i = 0; i < names.Count; i++)
        {
            ListItem item = NGUITools.AddChild(Table.gameObject, ListItem.gameObject).GetComponent<ListItem>();
            // Zero-padded names keep the table's name order equal to the list order.
            item.name = i.ToString("00000");
            item.Text = names[i];
        }
        Table.Reposition();
    }

    /// <summary>
    /// Hides the window, then reports it closed.
    /// </summary>
    public void Close()
    {
        Enabled = false;
        Audio.PlayButtonClick();
        if (Closed != null)
            Closed();
    }
}
