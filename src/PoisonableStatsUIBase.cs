/// <summary>
/// Stat bar whose full and half sprite names gain '-hl' and then '-poisoned' suffixes, giving for
/// example 'prefix-full-hl-poisoned'. The poisoned state persists between calls unless isPoisoned
/// is passed, and the empty sprite name never changes.
/// </summary>
public class PoisonableStatsUIBase : StatsUIBase
{
    protected bool IsPoisoned;

    public void SetValue(int val, bool highLighted, bool? isPoisoned = null)
    {
        if(isPoisoned.HasValue)
            IsPoisoned = isPoisoned.Value;
        string fullName = SpritePrefix + "-full";
        string halfName = SpritePrefix + "-half";
        if (highLighted)
        {
            fullName += "-hl";
            halfName += "-hl";
        }
        if(IsPoisoned)
        {
            fullName += "-poisoned";
            halfName += "-poisoned";
        }

        SetValue(val, fullName, halfName, SpritePrefix + "-empty");
    }
}
