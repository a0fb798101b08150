namespace Assets.Scripts.Multiplayer
{
    /// <summary>
    /// Player skins; the value is the skin id sent at login and in player records.
    /// </summary>
    public enum Skin : byte
    {
        Boy,
        Girl,
        Knight,
        Pirate,
        Robot,
        Alien
    }
}
