/// <summary>
/// A block that shows particles, such as a burning furnace's flames. Position is the block's
/// centre in Unity coordinates (map x negated), the key ParticleGenerator keeps its particles
/// under.
/// </summary>
public class InteractableItem
{
    public InteractableItem(Vector3i position, ParticleType.EnumParticleType type)
    {
        Position = position;
        Type = type;
    }

    public Vector3i Position { get; private set; }

    public ParticleType.EnumParticleType Type { get; private set; }
}
