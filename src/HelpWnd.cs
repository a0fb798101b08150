using UnityEngine;

/// <summary>
/// Окно с вопросами и ответами
/// </summary>
public class HelpWnd : MonoBehaviour
{
	[SerializeField]
	private UIButtonAdv _doneBtn;

	[SerializeField]
	private UITablePositioned _table;
	
	/// <summary>
	/// Always false here.
	/// </summary>
	public static bool IsShowing { get { return false; } }
}
