using UnityEngine;

/// <summary>
/// The item in the player's hand, drawn by the HUD, and its swing animations (dig, attack, eat,
/// build) kept as the animation playing.
/// </summary>
public class ItemGO : MonoBehaviour
{
    public enum AnimationType
    {
        None,
        Dig,
        Attack,
        Eat,
        Build
    }

    public UISprite Icon;
    public float BuildTime = 0.25f;

    private ItemStack _itemStack;
    private float _buildEnd;

    public AnimationType Playing { get; private set; }

    /// <summary>
    /// The stack shown in the hand; null shows the empty hand.
    /// </summary>
    public ItemStack ItemStack
    {
        get { return _itemStack; }
        set
        {
            _itemStack = value;
            Icon.enabled = value != null;
            Icon.spriteName = value != null ? value.ItemId.ToString() : null;
        }
    }

    public void DigAnimation(bool attack = false)
    {
        Playing = attack ? AnimationType.Attack : AnimationType.Dig;
    }

    public void StopDigAnimation()
    {
        if (Playing == AnimationType.Dig || Playing == AnimationType.Attack)
            Playing = AnimationType.None;
    }

    public void EatAnimation()
    {
        Playing = AnimationType.Eat;
    }

    public void StopEatAnimation()
    {
        if (Playing == AnimationType.Eat)
            Playing = AnimationType.None;
    }

    /// <summary>
    /// One swing of the hand; it does not cut a dig or an eat short unless forced.
    /// </summary>
    public void BuildAnimation(bool force)
    {
        if (!force && Playing != AnimationType.None)
            return;
        Playing = AnimationType.Build;
        _buildEnd = Time.time + BuildTime;
    }

    private void Update()
    {
        if (Playing == AnimationType.Build && Time.time >= _buildEnd)
            Playing = AnimationType.None;
    }
}
