namespace MC.Notchian
{
    /// <summary>
    /// Block ids in the classic voxel-world numbering.
    /// </summary>
    public enum WorldBlockType
    {
        Dirt_and_grass = 2,
        Dirt = 3,
        Bedrock = 7,
        Wood = 17,
        Leaves = 18,
        Tall_grass = 31,
        Flower = 37
    }
}
