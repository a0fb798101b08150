using System.Collections.Generic;

/// <summary>
/// A creature's prioritised tasks (a lower number wins). Every third tick each task is checked:
/// one may start when no running task of a higher or equal priority shares a mutex bit with it
/// and no running one of a lower priority refuses to be interrupted; a running task stops when it
/// can no longer continue or is pushed out. Running tasks update every tick.
/// </summary>
public class EntityAITasks
{
    private const int TickRate = 3;

    private readonly List<Entry> _tasks = new List<Entry>();
    private readonly List<Entry> _executing = new List<Entry>();
    private int _tickCount;

    public void AddTask(int priority, EntityAiBase task)
    {
        _tasks.Add(new Entry(priority, task));
    }

    public void OnUpdateTasks()
    {
        var started = new List<Entry>();
        if (_tickCount++ % TickRate == 0)
        {
            foreach (Entry entry in _tasks)
            {
                if (_executing.Contains(entry))
                {
                    if (CanUse(entry) && entry.Task.ContinueExecuting())
                    {
                        continue;
                    }
                    entry.Task.ResetTask();
                    _executing.Remove(entry);
                }
                if (CanUse(entry) && entry.Task.ShouldExecute())
                {
                    started.Add(entry);
                    _executing.Add(entry);
                }
            }
        }
        else
        {
            foreach (Entry entry in _executing.ToArray())
            {
                if (!entry.Task.ContinueExecuting())
                {
                    entry.Task.ResetTask();
                    _executing.Remove(entry);
                }
            }
        }
        foreach (Entry entry in started)
        {
            entry.Task.StartExecuting();
        }
        foreach (Entry entry in _executing.ToArray())
        {
            entry.Task.UpdateTask();
        }
    }

    private bool CanUse(Entry entry)
    {
        foreach (Entry other in _tasks)
        {
            if (other == entry || !_executing.Contains(other))
            {
                continue;
            }
            if (entry.Priority >= other.Priority ? (entry.Task.MutexBits & other.Task.MutexBits) != 0 : !other.Task.IsInterruptible)
            {
                return false;
            }
        }
        return true;
    }

    private class Entry
    {
        public Entry(int priority, EntityAiBase task)
        {
            Priority = priority;
            Task = task;
        }

        public int Priority { get; private set; }

        public EntityAiBase Task { get; private set; }
    }
}
