using UnityEngine;

/// <summary>
/// The cross-promotion buttons of the main menu (a prefab the menu holds; nothing shows it).
/// </summary>
public class PromoButtons : MonoBehaviour
{
}
