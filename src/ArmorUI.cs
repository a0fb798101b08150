/// <summary>
/// Armor row of the stat icon bar that hides itself at zero. SetValue records the value before
/// setting Enabled, so the Enabled setter can refuse to show the row while the last value was zero.
/// </summary>
public class ArmorUI : StatsUIBase
{
    private int _lastValue;

    public override bool Enabled
    {
        get { return base.Enabled; }
        set
        {
            if (value && _lastValue == 0)
            {
                return;
            }
            base.Enabled = value;
        }
    }

    protected override void AwakeInternal()
    {
        SpritePrefix = "armor";
        base.AwakeInternal();
    }

    public override void SetValue(int val)
    {
        _lastValue = val;

        if (Enabled = val > 0)
        {
            base.SetValue(val);
        }
    }
}
