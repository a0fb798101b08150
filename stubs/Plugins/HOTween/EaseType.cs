// Stand-in for HOTween's EaseType: the easing curves the game uses (EaseOutQuad is HOTween's default).
namespace Holoville.HOTween
{
    public enum EaseType { Linear, EaseInQuad, EaseOutQuad, EaseInCubic }
}
