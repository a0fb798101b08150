/// <summary>
/// Spawn category of a mob: peaceful creatures or hostile monsters.
/// </summary>
public enum CreatureType
{
    Creature,
    Monster
}
