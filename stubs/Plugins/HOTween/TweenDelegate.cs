// Stand-in for HOTween's Core.TweenDelegate: the callback type of TweenParms.OnUpdate and OnComplete.
namespace Holoville.HOTween.Core
{
    public class TweenDelegate
    {
        public delegate void TweenCallback();
    }
}
