using UnityEngine;

/// <summary>
/// Элемент списка
/// </summary>
public class ListImageItem : ListItem
{
	public UISprite Image;

	/// <summary>
	/// Иконка элемента
	/// </summary>
	public string Sprite
	{
		get
		{
			return Image.spriteName;
		}
		set
		{
			Image.spriteName = value;
			Image.MakePixelPerfect();
			// Toggling the object off and on forces the sprite to refresh after the change.
			Image.gameObject.SetActive(false);
			Image.gameObject.SetActive(true);
		}
	}
}
