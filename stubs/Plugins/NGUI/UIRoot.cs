// Stand-in for NGUI's UIRoot: the top of the UI with its virtual screen height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}
