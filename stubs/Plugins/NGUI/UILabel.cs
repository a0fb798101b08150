// Stand-in for NGUI's UILabel: holds its text and font settings; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    public string text = "";
    public bool multiLine = true;
    public Object ambigiousFont;
}
