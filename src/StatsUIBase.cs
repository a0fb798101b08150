/*
 * Row of up to ten icons that shows a value in half units. Child sprites whose names parse as
 * integers fill Sprites at that index. SetValue draws full, half and empty sprites named from
 * SpritePrefix, which subclasses set in AwakeInternal before calling the base.
 */
using UnityEngine;

public class StatsUIBase : MonoBehaviour
{
    protected string SpritePrefix;
    protected readonly UISprite[] Sprites = new UISprite[10];

    public UISprite FirstSprite
    {
        get { return Sprites[0]; }
    }

    public virtual bool Enabled
    {
        get
        {
            return gameObject.activeSelf;
        }
        set
        {
            gameObject.SetActive(value);
        }
    }

    private void Awake()
    {
        AwakeInternal();
    }

    protected virtual void AwakeInternal()
    {
        foreach (UISprite sprite in transform.GetComponentsInChildren<UISprite>())
        {
            int index;
            if (int.TryParse(sprite.name, out index))
            {
                Sprites[index] = sprite;
            }
        }
    }

    public virtual void SetValue(int val)
    {
        SetValue(val, SpritePrefix + "-full", SpritePrefix + "-half", SpritePrefix + "-empty");
    }

    protected void SetValue(int val, string fullName, string halfName, string emptyName)
    {
        // Clamped to 0..20. For example, 7 gives three full icons, one half at index 3, and six
        // empty.
        val = Mathf.Clamp(val, 0, Sprites.Length * 2);
        int i = 0;
        for (; i < val >> 1; i++)
        {
            Sprites[i].spriteName = fullName;
        }

        if (val % 2 != 0)
        {
            Sprites[i++].spriteName = halfName;
        }

        for (; i < Sprites.Length; i++)
        {
            Sprites[i].spriteName = emptyName;
        }
    }
}
