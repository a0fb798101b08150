using UnityEngine;

/// <summary>
/// A row of a room list: the room name, a lock and a read-only mark, and the room's figures below.
/// </summary>
public class RoomListItem : ListItem
{
    public UILabel BottomLabel;
    public GameObject PasswordIcon;
    public GameObject ReadOnlyIcon;

    public bool HasPassword
    {
        set { PasswordIcon.SetActive(value); }
    }

    public bool IsReadOnly
    {
        set { ReadOnlyIcon.SetActive(value); }
    }

    public void SetBottomText(RoomPack room)
    {
        BottomLabel.text = string.Format(Language.Get("RoomListItem_INFO"), room.UserCount, room.MaxUserCount, room.Rating, room.EntrancesNumber);
    }
}
