/*
 * Base row for lists: it raises OnClick with itself when its object is clicked, carries an untyped
 * value, and is switched on or off when taken from or returned to a pool.
 */
using System;
using Assets.Scripts.Tools;
using UnityEngine;

/// <summary>
/// Элемент списка
/// </summary>
public class ListItem : MonoBehaviour, IPoolable
{
	public event Action<ListItem> OnClick;

	public UILabel Label;

	private object _value;

	public UIDragScrollView DragScrollView
	{
		get { return _dragScrollView ?? (_dragScrollView = GetComponent<UIDragScrollView>()); }
	}

	public string Text
	{
		get { return Label.text; }
		set { Label.text = value; }
	}

	private void ButtonOnClick()
	{
		if (OnClick != null)
			OnClick(this);
	}

	protected virtual void Awake()
	{
        UIEventListener.Get(gameObject).onClick += go => ButtonOnClick();
	}

    public void SetValue(object value)
	{
		_value = value;
	}

	public string GetValue()
	{
		return GetValue<string>();
	}

	public T GetValue<T>()
	{
		// Yields default(T) when no value is set or the value has another type, so GetValue
		// returns null for a value that is not a string.
		return _value is T ? (T)_value : default(T);
	}

	public void OnGetFromPool()
	{
		Enabled = true;
	}

	public void OnPutToPool()
	{
		Enabled = false;
		// Dropping all subscribers keeps a reused row from calling a previous owner's handlers.
		OnClick = null;
	}

	public bool Enabled
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	private UIDragScrollView _dragScrollView;
}
