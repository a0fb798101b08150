// Stand-in for NGUI's UIFont (a bitmap font asset); only referenced by type.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
