using System;
using UnityEngine;

/// <summary>
/// Окно с текстовым полем для ввода и кнопками
/// </summary>
public class InputWnd : DialogWnd
{
	public UIInput Input;

    [SerializeField]
    UIFont _nguiFont;
    [SerializeField]
    Font _ttfFont;

	private string _prevText;
	private UIPanel _uiPanel;
	private int _initialPanelDepth;
	
	/// <summary>
	/// Сообщит о результатах закрытия окна
	/// </summary>
	public event Action<DefaultWnd.Result, string> Closed;

	protected override void Awake()
	{
		UIEventListener.Get(Input.gameObject).onSelect += (go, state) => OnInputSelect(state);
		// The panel's starting depth is stored so Hide can restore it after Show raised it.
		_uiPanel = UIPanel.Find(Input.label.cachedTransform, true, Input.label.cachedGameObject.layer);
		_initialPanelDepth = _uiPanel.depth;
        base.Awake();
	}

	/// <summary>
	/// При выборе поля для ввода текста
	/// </summary>
	/// <param name="state">Выбрали или нет</param>
	protected virtual void OnInputSelect(bool state)
	{
	}

	protected virtual void OnSubmit()
	{
        PlayerInputOnReturnBtnPressed();
	}

	/// <summary>
	/// Показать окно с текстовым полем
	/// </summary>
	/// <param name="message">Текст сообщения</param>
	/// <param name="inputText">Текст поля ввода по умолчанию</param>
	/// <param name="showText">Показывать текст</param>
	/// <param name="leftBtn">Подпись левой кнопки</param>
	/// <param name="rightBtn">Подпись правой кнопки</param>
	/// <param name="maxChars">Максимум символов</param>
	/// <param name="type">Тип клавиатуры</param>
	/// <param name="isPassword">Это ввод пароля?</param>
	/// <param name="focus">Фокус на поле после показа окна?</param>
	/// <param name="multiLine">Возможность многострочного ввода</param>
	/// <param name="changePanelDepth">Сменить depth у панели</param>
	/// <param name="trueTypeFont">Использовать TrueType шрифт для поля ввода</param>
	public virtual void Show(string wndName, string message, string inputText, bool showText, string leftBtn, string rightBtn, int maxChars = 0,
		UIInput.KeyboardType type = UIInput.KeyboardType.Default, bool isPassword = false, bool focus = false, bool multiLine = true, bool changePanelDepth = false, bool trueTypeFont = false)
	{
		Position = new Vector3(0f, 0f, Position.z);

        // On API levels below 14 the submit handler is added on every Show and removed in Hide, so
        // the two must stay paired.
        if (DeviceInfo.ApiLevel < 14)
        {
            EventDelegate.Add(Input.onSubmit, OnSubmit);
        }

		if (changePanelDepth)
			_uiPanel.depth = 100;
		
        Input.label.ambigiousFont = trueTypeFont ? (UnityEngine.Object)_ttfFont : _nguiFont;
        Input.label.multiLine = !isPassword && multiLine;
		
		Input.keyboardType = type;

		if (Message != null)
			Message.gameObject.SetActive(!string.IsNullOrEmpty(message));
		
		Input.characterLimit = maxChars;
        Input.inputType = isPassword ? UIInput.InputType.Password : UIInput.InputType.Standard;
	
		// Cleared first so that, with showText false, no old text is left in the field.
		Input.value = string.Empty;
		if (showText)
			Input.value = inputText;
		
		Show(wndName, message, leftBtn, rightBtn);
		
		SetFocusOnInput(focus);
	}

	/// <summary>
	/// Установить текст из предыдущей сессии
	/// </summary>
	public void SetPrevText()
	{
		Input.value = _prevText;
	}

	/// <summary>
	/// Вызов события Submit по кнопкам типа Done, Enter на виртуальной клавиатуре
	/// </summary>
	public void SubscribeOnVirtualSubmit()
    {
        EventDelegate.Add(Input.onSubmit, OnSubmit);

		SetFocusOnInput(true);
    }

	/// <summary>
	/// Enabling and focusing is delayed 0.1 s, presumably so the window is shown first.
	/// </summary>
	protected void SetFocusOnInput(bool focus)
	{
		this.DelayedStartPause(() =>
            {
			    Input.enabled = true;
			    if(focus)
                    Input.isSelected = true;
            }, 0.1f);
	}

	protected override void OnClosed(DefaultWnd.Result result)
	{
		Audio.PlayButtonClick();
	    if(result == Result.Cancel && string.IsNullOrEmpty(Input.value))
            Logger.LogWarning(Logger.LogComponents.Managers, "Input is empty");
        if (HideOnClose)
			Hide();
		if (Closed != null)
			Closed(result, Input.value);
		// The value is saved before clearing so SetPrevText can restore it.
		_prevText = Input.value;
		Input.value = string.Empty;
	}

	public override void Hide()
	{
		// Restores the depth even when Show did not change it.
		_uiPanel.depth = _initialPanelDepth;

        if (DeviceInfo.ApiLevel < 14)
        {
            EventDelegate.Remove(Input.onSubmit, OnSubmit);
        }

		base.Hide();
	}
}
