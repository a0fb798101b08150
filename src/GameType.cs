/// <summary>
/// Game mode, saved in level.dat as an int.
/// </summary>
public enum GameType
{
    Creative,
    Survival
}
