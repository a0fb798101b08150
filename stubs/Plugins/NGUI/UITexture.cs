// Stand-in for NGUI's UITexture: holds the texture shown; nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
