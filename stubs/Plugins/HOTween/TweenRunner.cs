// Stand-in for HOTween's hidden engine object: advances the running tweens once a frame.
using UnityEngine;

namespace Holoville.HOTween.Core
{
    public class TweenRunner : MonoBehaviour
    {
        void Update()
        {
            HOTween.Update(Time.deltaTime);
        }
    }
}
