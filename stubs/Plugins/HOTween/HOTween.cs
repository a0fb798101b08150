// Stand-in for HOTween: To() starts a Tweener that the hidden "HOTween" object advances every frame.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        static readonly List<Tweener> tweens = new List<Tweener>();
        static TweenRunner runner;

        public static void Init(bool permanentInstance)
        {
            if (runner != null) return;
            var go = new GameObject("HOTween");
            runner = go.AddComponent<TweenRunner>();
            if (permanentInstance) Object.DontDestroyOnLoad(go);
        }

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            Init(true);
            var tweener = new Tweener(target, duration, parms);
            tweens.Add(tweener);
            return tweener;
        }

        public static Tweener To(object target, float duration, string propName, object endVal)
        {
            return To(target, duration, new TweenParms().Prop(propName, endVal));
        }

        internal static void Update(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
                if (!t.Advance(deltaTime)) tweens.Remove(t);
        }

        internal static void Remove(Tweener tweener)
        {
            tweens.Remove(tweener);
        }
    }
}
