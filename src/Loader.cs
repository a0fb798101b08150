using System.Collections;
using UnityEngine;

/// <summary>
/// Крутилка
/// </summary>
public class Loader : MonoBehaviour
{
	private const string AnimateName = "Animate";

	public int SpriteCount = 12;
	private UISprite _texture;
	private int _x;

	private void Awake()
	{
		_texture = transform.GetComponentInChildren<UISprite>();
	}

	private void OnEnable()
	{
		if (Enabled)
			StartCoroutine(AnimateName);
	}

	private void OnDisable()
	{
		StopCoroutine(AnimateName);
	}
	
	public bool Enabled
	{
		get{ return gameObject.activeSelf; }
		set
		{
			gameObject.SetActive(value);
			if (value)
			{
				// Enabled already reads true after SetActive, so this returns early and OnEnable
				// starts the animation instead.
				if (Enabled)
					return;
				StartCoroutine(AnimateName);
			}
			else
			{
				StopCoroutine(AnimateName);
			}
		}
	}

	private bool _animating;

	IEnumerator Animate()
	{
		// With 12 sprites each step is 30 degrees; integer division drops any remainder.
		int stepDegree = 360/SpriteCount;
		while (true)
		{
			_texture.transform.localRotation = Quaternion.Euler(0f, 0f, -((_x++)*stepDegree));
			if (_x > SpriteCount - 1)
				_x = 0;
			yield return new WaitForSeconds(0.1f);
		}
	}
}
