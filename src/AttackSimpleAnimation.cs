/// <summary>
/// A single blow.
/// </summary>
public class AttackSimpleAnimation : SimpleIdleAnimation
{
    public AttackSimpleAnimation() : base("Attack")
    {
    }
}
