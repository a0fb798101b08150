using System.Linq;
using UnityEngine;

/// <summary>
/// One clip played two or three times in a row.
/// </summary>
public class ComplexIdleAnimation : SimpleIdleAnimation
{
    public ComplexIdleAnimation(string clip) : base(clip)
    {
    }

    public override float Play(ModelBase model)
    {
        return model.Play(Enumerable.Repeat(GetAnimation(), Random.Range(2, 4)));
    }
}
