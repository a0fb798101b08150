namespace Assets.Scripts.Enums
{
    /// <summary>
    /// Block ids under the game's own names; the same ids as MC.Notchian.WorldBlockType.
    /// </summary>
    public enum BlockType
    {
        Air = 0,
        Stone = 1,
        DirtWithGrass = 2,
        Bedrock = 7,
        Trunk = 17,
        Leaves = 18
    }
}
