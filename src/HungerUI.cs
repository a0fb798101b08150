/// <summary>
/// Hunger row of the poisonable stat bar, drawing sprites prefixed 'eat'.
/// </summary>
public class HungerUI : PoisonableStatsUIBase
{
    protected override void AwakeInternal()
    {
        SpritePrefix = "eat";
        base.AwakeInternal();
    }
}
