// Stand-in for HOTween's Tweener: moves named properties/fields of a target from their start values to
// the end values (absolute or relative) along the ease curve, by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    /// <summary>
    /// Only Kill is public here, while HOTween's Tweener can also play, pause, rewind and restart.
    /// </summary>
    public class Tweener
    {
        const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        readonly object target;
        readonly float duration;
        readonly TweenParms parms;
        readonly List<(MemberInfo member, object from, object to)> plugs = new List<(MemberInfo, object, object)>();
        float elapsed;
        bool killed;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            this.target = target;
            this.duration = duration;
            this.parms = parms;
            var type = target.GetType();
            foreach (var (name, endValue, relative) in parms.props)
            {
                MemberInfo m = (MemberInfo)type.GetProperty(name, Flags) ?? type.GetField(name, Flags);
                if (m == null) throw new ArgumentException("HOTween: " + type.Name + " has no property or field " + name);
                var from = Get(m);
                plugs.Add((m, from, relative ? Add(from, endValue) : endValue));
            }
        }

        public void Kill()
        {
            killed = true;
            HOTween.Remove(this);
        }

        // One frame; false once the tween is over (finished, killed, or its Unity target destroyed).
        internal bool Advance(float deltaTime)
        {
            if (killed || (target is UnityEngine.Object o && o == null)) return false;
            elapsed += deltaTime;
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            float e = Ease(parms.easeType, t);
            foreach (var (m, from, to) in plugs) Set(m, Lerp(from, to, e));
            if (parms.onUpdate != null) parms.onUpdate();
            if (t >= 1f && parms.onComplete != null) parms.onComplete();
            return t < 1f;
        }

        static float Ease(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return -t * (t - 2f);
                case EaseType.EaseInCubic: return t * t * t;
                default: return t;
            }
        }

        static object Add(object a, object b)
        {
            switch (a)
            {
                case float f: return f + Convert.ToSingle(b);
                case Vector2 v2: return v2 + (Vector2)b;
                case Vector3 v3: return v3 + (Vector3)b;
                case Color c: var d = (Color)b; return new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a);
                case Quaternion q: return q * (Quaternion)b;
                default: throw new NotSupportedException("HOTween: no relative tween for " + a.GetType().Name);
            }
        }

        static object Lerp(object a, object b, float t)
        {
            switch (a)
            {
                case float f: return f + (Convert.ToSingle(b) - f) * t;
                case Vector2 v2: return v2 + ((Vector2)b - v2) * t;
                case Vector3 v3: return v3 + ((Vector3)b - v3) * t;
                case Color c: var d = (Color)b; return new Color(c.r + (d.r - c.r) * t, c.g + (d.g - c.g) * t, c.b + (d.b - c.b) * t, c.a + (d.a - c.a) * t);
                case Quaternion q: return Quaternion.Slerp(q, (Quaternion)b, t);
                default: throw new NotSupportedException("HOTween: cannot tween " + a.GetType().Name);
            }
        }

        object Get(MemberInfo m)
        {
            return m is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)m).GetValue(target);
        }

        void Set(MemberInfo m, object value)
        {
            if (m is PropertyInfo p) p.SetValue(target, value);
            else ((FieldInfo)m).SetValue(target, value);
        }
    }
}
