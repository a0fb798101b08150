/*
 * Spinner that turns its child sprite by 360/SpriteCount degrees every 0.1 seconds while active.
 * With 12 sprites each step is 30 degrees, through frames 0 to 11 and back to 0. The coroutine is
 * started and stopped by name so that StopCoroutine can end it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Крутилка
/// </summary>
public class Loader : MonoBehaviour
{
	private const string AnimateName = "Animate";

	public int SpriteCount = 12;
	private UISprite _sprite;
	private int _frame;

	private void Awake()
	{
		_sprite = transform.GetComponentInChildren<UISprite>();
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
		int stepDegree = 360/SpriteCount;
		while (true)
		{
			_sprite.transform.localRotation = Quaternion.Euler(0f, 0f, -((_frame++)*stepDegree));
			if (_frame > SpriteCount - 1)
				_frame = 0;
			yield return new WaitForSeconds(0.1f);
		}
	}
}
