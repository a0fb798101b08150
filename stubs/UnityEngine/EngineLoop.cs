// Stand-in for the Unity player loop: frames, lifecycle messages, coroutines, destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;
        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> Methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> Starts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> Destroys = new List<(Object, float)>();
        private static readonly List<(string name, AsyncOperation op)> Loads = new List<(string, AsyncOperation)>();
        private static readonly List<Exception> ErrorList = new List<Exception>();
        private static List<MonoBehaviour> _toWake;
        private static int _building;
        private static bool _endOfFrame;

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _nextFrame;

        public static bool RealTime;
        public static event Action FrameHooks;
        public static string CurrentScene { get; private set; }
        public static bool QuitRequested { get; internal set; }

        public static IReadOnlyList<Exception> Errors
        {
            get { lock (ErrorList) return ErrorList.ToArray(); }
        }

        public static void RegisterScene(string name, Action build) => Scenes[name] = build;
        public static bool HasScene(string name) => Scenes.ContainsKey(name);

        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name) { isPrefab = true };
            Objects.Remove(go);
            return go;
        }

        public static void Build(Action build)
        {
            if (_building++ == 0)
                _toWake = new List<MonoBehaviour>();
            List<MonoBehaviour> wake = null;
            try
            {
                build();
            }
            finally
            {
                if (--_building == 0)
                {
                    wake = _toWake;
                    _toWake = null;
                }
            }
            if (wake == null)
                return;
            foreach (MonoBehaviour mb in wake)
                mb.pendingWake = false;
            foreach (MonoBehaviour mb in wake)
                if (!mb.destroyed && IsLive(mb.go))
                    Activate(mb);
        }

        public static void LoadScene(string name)
        {
            if (!Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject go in Objects.ToArray())
                if (!go.destroyed && go.transform.parentField == null && !go.keepOnLoad)
                    DestroyNow(go);
            Objects.RemoveAll(o => o.destroyed || o.IsPrefab);
            CurrentScene = name;
            Build(build);
        }

        public static void Step()
        {
            if (RealTime)
            {
                double now = Clock.Elapsed.TotalSeconds;
                if (_nextFrame > now)
                    Thread.Sleep(TimeSpan.FromSeconds(_nextFrame - now));
                _nextFrame = Math.Max(_nextFrame + FrameTime, now - 0.1);
            }
            Time.frameCount++;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();
            RunStarts();
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (mb.started && mb.enabledField && !mb.destroyed && IsLive(mb.go))
                    Call(mb, "Update", null, false);
            RunCoroutines();
            try
            {
                FrameHooks?.Invoke();
            }
            catch (Exception e)
            {
                ReportException(e);
            }
            _endOfFrame = true;
            RunCoroutines();
            _endOfFrame = false;
            RunDestroys();
            RunLoads();
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
                Step();
        }

        public static void RunFor(float seconds) => RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-3));

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (int i = 0; i < maxSeconds / FrameTime && !QuitRequested; i++)
            {
                if (condition())
                    return true;
                Step();
            }
            return condition();
        }

        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
                if (!go.destroyed && go.transform.parentField == null)
                    DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            Starts.Clear();
            Coroutines.Clear();
            lock (Destroys)
                Destroys.Clear();
            Loads.Clear();
            lock (ErrorList)
                ErrorList.Clear();
            CurrentScene = null;
            QuitRequested = false;
            Time.time = Time.deltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Input.Clear();
        }

        internal static void Track(GameObject go) => Objects.Add(go);
        internal static void Track(MonoBehaviour mb) => Behaviours.Add(mb);
        internal static bool IsLive(GameObject go) => !go.destroyed && go.activeInHierarchy && !go.IsPrefab;
        internal static IEnumerable<GameObject> LiveObjects() => Objects.Where(IsLive).ToArray();

        internal static void RequestLoad(string name, AsyncOperation op) => Loads.Add((name, op));

        private static void RunLoads()
        {
            while (Loads.Count > 0 && Loads[0].op.allowSceneActivation)
            {
                var (name, op) = Loads[0];
                Loads.RemoveAt(0);
                LoadScene(name);
                op.progress = 1f;
                op.isDone = true;
            }
            foreach (var load in Loads)
                load.op.progress = 0.9f;
        }

        internal static void ReportException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null)
                e = t.InnerException;
            lock (ErrorList)
                ErrorList.Add(e);
            Debug.LogException(e);
        }

        internal static MethodInfo FindMethod(Type type, string name, int argc) => Methods.GetOrAdd((type, name, argc), k =>
        {
            for (Type t = k.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == k.Item2 && m.GetParameters().Length == k.Item3 && !m.ContainsGenericParameters)
                        return m;
            return null;
        });

        internal static bool Call(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = (hasArg ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0);
            if (m == null)
                return false;
            try
            {
                object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
                if (result is IEnumerator routine && name == "Start")
                    StartCoroutine(mb, routine, null);
            }
            catch (Exception e)
            {
                ReportException(e);
            }
            return true;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (_building > 0)
            {
                mb.pendingWake = true;
                _toWake.Add(mb);
            }
            else if (IsLive(mb.go))
                Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null, false);
                if (mb.destroyed || !IsLive(mb.go))
                    return;
            }
            if (mb.enabledField)
                Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.onEnabled)
            {
                mb.onEnabled = true;
                Call(mb, "OnEnable", null, false);
            }
            if (!mb.started && !mb.startQueued)
            {
                mb.startQueued = true;
                Starts.Add(mb);
            }
        }

        internal static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines)
                StopCoroutines(mb, null);
            if (mb.onEnabled)
            {
                mb.onEnabled = false;
                Call(mb, "OnDisable", null, false);
            }
        }

        private static void RunStarts()
        {
            while (true)
            {
                MonoBehaviour[] ready = Starts.Where(mb => mb.destroyed || (mb.enabledField && IsLive(mb.go))).ToArray();
                if (ready.Length == 0)
                    return;
                foreach (MonoBehaviour mb in ready)
                {
                    Starts.Remove(mb);
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started || DestroyDue(mb))
                        continue;
                    mb.started = true;
                    Call(mb, "Start", null, false);
                }
            }
        }

        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var all = new List<GameObject>();
            Subtree(root, all);
            bool[] before = all.Select(IsLive).ToArray();
            change();
            for (int i = 0; i < all.Count; i++)
                if (before[i] && !IsLive(all[i]))
                    foreach (Component c in all[i].components.ToArray())
                        if (c is MonoBehaviour mb && !mb.destroyed)
                            Disable(mb, true);
            for (int i = 0; i < all.Count; i++)
                if (!before[i] && IsLive(all[i]))
                    foreach (Component c in all[i].components.ToArray())
                        if (c is MonoBehaviour mb && !mb.destroyed && !mb.pendingWake && IsLive(all[i]))
                            Activate(mb);
        }

        private static void Subtree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.transform.children)
                Subtree(t.go, all);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (owner.go == null || !IsLive(owner.go))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            Advance(c);
            if (!c.done)
                Coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in Coroutines)
                if (c.owner == (object)owner && (name == null || c.name == name))
                    c.done = true;
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                ReportException(e);
                return;
            }
            c.waitFor = c.routine.Current;
            c.resumeFrame = Time.frameCount + (c.waitFor is WaitForEndOfFrame && !_endOfFrame ? 0 : 1);
            if (c.waitFor is WaitForSeconds w)
                c.resumeTime = Time.time + w.seconds;
        }

        private static bool Ready(Coroutine c)
        {
            if (c.resumeFrame > Time.frameCount || (c.waitFor is WaitForEndOfFrame) != _endOfFrame)
                return false;
            switch (c.waitFor)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeTime;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                case WWW www:
                    return www.isDone;
                default:
                    return true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (!c.done && (c.owner.destroyed || !IsLive(c.owner.go)))
                    c.done = true;
                if (!c.done && Ready(c))
                    Advance(c);
            }
            Coroutines.RemoveAll(c => c.done);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if ((object)obj == null)
                return;
            lock (Destroys)
                Destroys.Add((obj, Time.time + delay));
        }

        // A behaviour destroyed before its first frame (Destroy in Awake) never starts, as in Unity.
        private static bool DestroyDue(MonoBehaviour mb)
        {
            lock (Destroys)
                return Destroys.Any(d => d.time <= Time.time && ((object)d.obj == mb || (object)d.obj == mb.go));
        }

        private static void RunDestroys()
        {
            (Object obj, float time)[] due;
            lock (Destroys)
            {
                due = Destroys.Where(d => d.time <= Time.time).ToArray();
                Destroys.RemoveAll(d => d.time <= Time.time);
            }
            foreach (var d in due)
                DestroyNow(d.obj);
            Objects.RemoveAll(o => o.destroyed);
            Behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    go.transform.parentField?.children.Remove(go.transform);
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                        EndBehaviour(mb);
                    c.go.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                    EndBehaviour(mb);
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.go);
            foreach (Component c in go.components)
                c.destroyed = true;
            go.destroyed = true;
        }

        private static void EndBehaviour(MonoBehaviour mb)
        {
            Disable(mb, true);
            if (mb.awoken)
                Call(mb, "OnDestroy", null, false);
            mb.destroyed = true;
        }
    }
}
