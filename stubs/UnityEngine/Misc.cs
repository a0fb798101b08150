// Stand-in for UnityEngine: colliders, audio, animation, particles, gizmos, profiler, render settings (plain holders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// Stays true after Play until Stop is called, unlike Unity, where it turns false once a
        /// non-looping clip finishes.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public int layer;
        public float length = 1f;
        public float time;
    }

    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        private string _playing;

        /// <summary>
        /// A name that has no state yet gets a new one here, unlike Unity, which returns null for a
        /// clip that is not on the component.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                if (!_states.TryGetValue(name, out AnimationState s))
                    _states[name] = s = new AnimationState { name = name };
                return s;
            }
        }

        public bool isPlaying => _playing != null;
        public bool IsPlaying(string name) => _playing == name;

        /// <summary>
        /// Always returns true, even for an unknown clip name, unlike Unity, which returns false
        /// when it cannot play the clip.
        /// </summary>
        public bool Play(string name)
        {
            _playing = name;
            this[name].time = 0f;
            return true;
        }

        public AnimationState PlayQueued(string name)
        {
            _playing = _playing ?? name;
            return this[name];
        }

        public void Rewind(string name) => this[name].time = 0f;

        public void Rewind()
        {
            foreach (AnimationState s in _states.Values)
                s.time = 0f;
        }

        public void Stop() => _playing = null;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public Color startColor = Color.white;
        public bool isPlaying { get; private set; } = true;
        public int particleCount { get; private set; }
        /// <summary>
        /// Particles here never age or die, so the count only grows until Stop, unlike Unity, where
        /// particles expire after their lifetime.
        /// </summary>
        public void Emit(int count) => particleCount += count;
        public void Play() => isPlaying = true;

        public void Stop()
        {
            isPlaying = false;
            particleCount = 0;
        }

        public bool IsAlive(bool withChildren) => isPlaying || particleCount > 0;
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view;
        /// DrawWireCube below is empty as well.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Profiler
    {
        public static uint GetMonoHeapSize() => (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes);
        public static uint GetMonoUsedSize() => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
        public static int GetRuntimeMemorySize(Object o) => 0;
        public static uint GetTotalAllocatedMemory() => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
        public static uint GetTotalReservedMemory() => (uint)Math.Min(uint.MaxValue, System.Environment.WorkingSet);
        public static uint GetTotalUnusedReservedMemory() => GetTotalReservedMemory() - Math.Min(GetTotalReservedMemory(), GetTotalAllocatedMemory());
    }

    public static class RenderSettings
    {
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
