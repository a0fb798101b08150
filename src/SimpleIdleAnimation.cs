/// <summary>
/// One clip played once.
/// </summary>
public class SimpleIdleAnimation : IAnimation
{
    private readonly string _clip;

    public SimpleIdleAnimation(string clip)
    {
        _clip = clip;
    }

    public string GetAnimation()
    {
        return _clip;
    }

    /// <summary>
    /// Passes the clip with 1f and false to the model and returns its float; virtual for
    /// subclasses.
    /// </summary>
    public virtual float Play(ModelBase model)
    {
        return model.Play(_clip, 1f, false);
    }
}
