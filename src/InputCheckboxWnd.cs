/*
 * Text input window with a checkbox; Checked reads and sets its state.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class InputCheckboxWnd : InputWnd
{
	public UIToggle Checkbox;

	public bool Checked
	{
		get { return Checkbox.value; }
		set { Checkbox.value = value; }
	}
}
