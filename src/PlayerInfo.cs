/*
 * Holds a player's id, name, skin number and camera; Skin keeps only the low byte of SkinId, so
 * 258 becomes 2.
 */
using UnityEngine;
using Assets.Scripts.Multiplayer;
using Random = System.Random;

public class PlayerInfo
{

    public int Id;
    public string Name;
    public int SkinId;
    public MultiplayerCamera Camera;

    public Skin Skin
    {
        get
        {
            return (Skin)(byte)SkinId;
        }
    }
}
