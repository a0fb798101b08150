// Stand-in for NGUI's UIAtlas (a sprite sheet asset); only referenced by type.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
