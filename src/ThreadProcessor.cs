using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs background tasks on a worker thread, higher priorities first and in order within a priority.
/// MainThread tasks run in Update, on the frame loop.
/// </summary>
public class ThreadProcessor : MonoBehaviour
{
    public enum Priority
    {
        MainThread,
        High,
        Normal,
        BelowNormal,
        Low
    }

    public enum TaskType
    {
        Default
    }

    private struct QueuedTask
    {
        public Action Action;
        public Action Callback;
        public TaskType Type;
    }

    private static readonly object InstanceSync = new object();
    private static ThreadProcessor _instance;
    private static int _mainThreadId;

    private readonly object _sync = new object();
    private readonly Queue<QueuedTask>[] _queues = Enumerable.Range(0, 5).Select(i => new Queue<QueuedTask>()).ToArray();
    private int _running;
    private bool _stopped;

    /// <summary>
    /// The processor of the game; created (and kept across scenes) on first use.
    /// </summary>
    public static ThreadProcessor Instance
    {
        get
        {
            lock (InstanceSync)
            {
                if (_instance == null)
                {
                    var go = new GameObject("ThreadProcessor");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ThreadProcessor>();
                }
                return _instance;
            }
        }
    }

    public static bool IsMainThread
    {
        get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
    }

    /// <summary>
    /// Background tasks waiting or running.
    /// </summary>
    public int QueuedTasksCount
    {
        get
        {
            lock (_sync)
                return _queues.Skip(1).Sum(q => q.Count) + _running;
        }
    }

    /// <summary>
    /// Queues a task; callback, when given, runs right after it on the same thread.
    /// </summary>
    public static void AddTask(Action task, Priority priority = Priority.Normal, Action callback = null, TaskType type = TaskType.Default)
    {
        ThreadProcessor processor = Instance;
        lock (processor._sync)
        {
            processor._queues[(int)priority].Enqueue(new QueuedTask {Action = task, Callback = callback, Type = type});
            Monitor.PulseAll(processor._sync);
        }
    }

    /// <summary>
    /// Drops the background tasks not yet started.
    /// </summary>
    public void Clear()
    {
        lock (_sync)
            for (int i = 1; i < _queues.Length; i++)
                _queues[i].Clear();
    }

    /// <summary>
    /// Drops the background tasks of one type not yet started.
    /// </summary>
    public void Clear(TaskType type)
    {
        lock (_sync)
        {
            for (int i = 1; i < _queues.Length; i++)
            {
                QueuedTask[] kept = _queues[i].Where(t => t.Type != type).ToArray();
                _queues[i].Clear();
                foreach (QueuedTask task in kept)
                    _queues[i].Enqueue(task);
            }
        }
    }

    private void Awake()
    {
        lock (InstanceSync)
            _instance = this;
        _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        new Thread(Work) {IsBackground = true, Name = "ThreadProcessor"}.Start();
    }

    private void Update()
    {
        // The frame loop's thread is the main thread, whichever thread made the processor.
        _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        QueuedTask[] tasks;
        lock (_sync)
        {
            tasks = _queues[(int)Priority.MainThread].ToArray();
            _queues[(int)Priority.MainThread].Clear();
        }
        foreach (QueuedTask task in tasks)
            Run(task);
    }

    private void OnDestroy()
    {
        lock (_sync)
        {
            _stopped = true;
            Monitor.PulseAll(_sync);
        }
        lock (InstanceSync)
            if (ReferenceEquals(_instance, this))
                _instance = null;
    }

    private void Work()
    {
        while (true)
        {
            QueuedTask task = default(QueuedTask);
            lock (_sync)
            {
                Queue<QueuedTask> queue;
                while ((queue = _queues.Skip(1).FirstOrDefault(q => q.Count > 0)) == null && !_stopped)
                    Monitor.Wait(_sync);
                if (_stopped)
                    return;
                task = queue.Dequeue();
                _running++;
            }
            Run(task);
            lock (_sync)
                _running--;
        }
    }

    private static void Run(QueuedTask task)
    {
        try
        {
            task.Action();
            if (task.Callback != null)
                task.Callback();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
