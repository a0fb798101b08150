/// <summary>
/// Grazing.
/// </summary>
public class EatAnimation : SimpleIdleAnimation
{
    public EatAnimation() : base("Eat")
    {
    }
}
