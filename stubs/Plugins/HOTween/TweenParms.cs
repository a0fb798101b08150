// Stand-in for HOTween's TweenParms: the properties to tween with their end values, the ease and callbacks.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    /// <summary>
    /// Keeps only properties, ease and update and complete callbacks; HOTween's TweenParms also
    /// sets delay, loops and more, which this stub lacks.
    /// </summary>
    public class TweenParms
    {
        internal readonly List<(string name, object endValue, bool relative)> props = new List<(string, object, bool)>();
        internal EaseType easeType = EaseType.EaseOutQuad;
        internal TweenDelegate.TweenCallback onUpdate;
        internal TweenDelegate.TweenCallback onComplete;

        public TweenParms Prop(string propName, object endVal) { return Prop(propName, endVal, false); }

        public TweenParms Prop(string propName, object endVal, bool isRelative)
        {
            props.Add((propName, endVal, isRelative));
            return this;
        }

        public TweenParms Ease(EaseType ease)
        {
            easeType = ease;
            return this;
        }

        public TweenParms OnUpdate(TweenDelegate.TweenCallback function)
        {
            onUpdate = function;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback function)
        {
            onComplete = function;
            return this;
        }
    }
}
