/// <summary>
/// A few flaps of the wings in a row.
/// </summary>
public class IdleComplexFlyAnimation : ComplexIdleAnimation
{
    public IdleComplexFlyAnimation() : base("Fly")
    {
    }
}
