/// <summary>
/// No animation: the creature stays as it is.
/// </summary>
public class EmptyAnimation : IAnimation
{
    public string GetAnimation()
    {
        return string.Empty;
    }

    public float Play(ModelBase model)
    {
        return 0f;
    }
}
