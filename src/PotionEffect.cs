/// <summary>
/// A potion acting on the player: which potion, ticks left, and its level.
/// </summary>
public class PotionEffect
{
    public PotionEffect(byte potionId, int duration, byte amplifier)
    {
        PotionId = potionId;
        Duration = duration;
        Amplifier = amplifier;
    }

    public byte PotionId { get; private set; }

    public int Duration { get; set; }

    public byte Amplifier { get; private set; }
}
