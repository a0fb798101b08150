/// <summary>
/// An animation a creature plays: which clip, and how it is played on the model.
/// </summary>
public interface IAnimation
{
    string GetAnimation();

    /// <summary>
    /// Plays it on the model and returns how long it lasts in seconds.
    /// </summary>
    float Play(ModelBase model);
}
