using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A kind of potion effect, by id; its colour tints the potion particles.
/// </summary>
public class Potion
{
    private static readonly Dictionary<byte, Potion> Potions = new Dictionary<byte, Potion>();

    public static readonly Potion Regeneration = new Potion(10, "Regeneration", new Color(0.8f, 0.36f, 0.67f), 50, 1);
    public static readonly Potion Poison = new Potion(19, "Poison", new Color(0.31f, 0.58f, 0.19f), 25, -1);

    private readonly int _interval;
    private readonly int _healthChange;

    private Potion(byte id, string name, Color color, int interval, int healthChange)
    {
        Id = id;
        Name = name;
        Color = color;
        _interval = interval;
        _healthChange = healthChange;
        Potions[id] = this;
    }

    public byte Id { get; private set; }

    public string Name { get; private set; }

    public Color Color { get; private set; }

    /// <summary>
    /// The potion of this id, or null.
    /// </summary>
    public static Potion GetPotion(byte id)
    {
        Potion potion;
        return Potions.TryGetValue(id, out potion) ? potion : null;
    }

    /// <summary>
    /// Health the effect gives (or takes) on this tick of its duration: every interval ticks,
    /// halved for each level of amplifier.
    /// </summary>
    public int GetHealthChange(PotionEffect effect)
    {
        int interval = _interval >> effect.Amplifier;
        return interval <= 0 || effect.Duration % interval == 0 ? _healthChange : 0;
    }
}
