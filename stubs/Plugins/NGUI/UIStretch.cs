// Stand-in for NGUI's UIStretch (sizes a widget to the screen); the game only removes it.
using UnityEngine;

public class UIStretch : MonoBehaviour
{
}
