/// <summary>
/// A flap of the wings.
/// </summary>
public class IdleSimpleFlyAnimation : SimpleIdleAnimation
{
    public IdleSimpleFlyAnimation() : base("Fly")
    {
    }
}
