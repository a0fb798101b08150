/// <summary>
/// A kind of block: one shared instance per id, kept in BlockSet. Air has no Block (null).
/// </summary>
public class Block
{
    public Block(byte id, string name, bool isTransparent, bool isObstacle)
    {
        Id = id;
        Name = name;
        IsTransparent = isTransparent;
        IsObstacle = isObstacle;
    }

    public byte Id { get; private set; }
    public string Name { get; private set; }

    /// <summary>
    /// Light and the player pass through it (plants, ladders); air counts as transparent too.
    /// </summary>
    public bool IsTransparent { get; private set; }

    /// <summary>
    /// Entities collide with it; plants are passed through.
    /// </summary>
    public bool IsObstacle { get; private set; }

    public override string ToString()
    {
        return Name;
    }
}
