/*
 * Picks an entry with a chance proportional to its weight.
 */
using System.Collections.Generic;

/// <summary>
/// The creatures that may spawn somewhere, picked by weight.
/// </summary>
public class SpawnList : List<SpawnListEntry>
{
    public SpawnListEntry GetRandomItemWeighted(System.Random random)
    {
        int total = 0;
        foreach (SpawnListEntry entry in this)
        {
            total += entry.Weight;
        }
        // Weights 3 and 1: picks 0 to 2 return the first, 3 the second. An empty list or zero
        // total returns null.
        int pick = random.Next(total);
        foreach (SpawnListEntry entry in this)
        {
            pick -= entry.Weight;
            if (pick < 0)
            {
                return entry;
            }
        }
        return null;
    }
}
