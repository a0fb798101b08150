using Assets.Scripts.Multiplayer;
using UnityEngine;

/// <summary>
/// The picture of a player's skin (the atlas sprite named after the skin).
/// </summary>
public class PlayerIcon : MonoBehaviour
{
    public UISprite Sprite;

    public void Init(Skin skin)
    {
        Sprite.spriteName = skin.ToString();
        Sprite.MakePixelPerfect();
    }
}
