/*
 * Base for the message windows. It holds the layout settings, the visible messages sorted by id
 * and a stack of pooled hidden ones, which subclasses use in Add. CacheChatMessage moves a message
 * back to the pool under LockObject. The Enabled setter is ignored while the toggle state is off,
 * so Toggle decides whether the window can be shown at all.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class OnScreenMessagesWndBase : MonoBehaviour
{
    private bool _enabled;

    [SerializeField] protected UITablePositioned UITable;
    protected int Id;
    protected readonly Object LockObject = new Object();
    protected readonly SortedList<int, OnScreenMessage> MessageInUse = new SortedList<int, OnScreenMessage>(5);
    protected readonly Stack<OnScreenMessage> MessageInCache = new Stack<OnScreenMessage>(5);
    protected UIWidget.Pivot MessagePivot;
    protected int MaxLinesCount;
    protected int MaxVisibleMessagesCount;
    protected int MessageWith;
    public OnScreenMessage OnScreenMessage;
    /// <summary>
    /// While this is false, setting Enabled does nothing until Toggle turns it back on.
    /// </summary>
    private bool _toggleState = true;

    public abstract void Add(string message, Color color);

    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            if (!_toggleState)
                return;
            SetEnabled(value);
        }
    }

    private void Awake()
    {
        AwakeInternal();
    }

    private void OnDestroy()
    {
        OnDestroyInternal();
    }

    public void Add(string message)
    {
        Add(message, Color.white);
    }

    protected virtual void AwakeInternal()
    {
    }

    protected void CacheChatMessage(OnScreenMessage onScreenMessage)
    {
        lock (LockObject)
            if (onScreenMessage != null)
            {
                // The check stops a message from being pushed twice. A message already in the pool
                // is still removed from the visible list by its id.
                if (!MessageInCache.Contains(onScreenMessage))
                {
                    MessageInCache.Push(onScreenMessage);
                    onScreenMessage.Enabled = false;
                }
                // This does nothing if the id is not in the visible list.
                MessageInUse.Remove(onScreenMessage.Id);
                UITable.Reposition();
            }
    }

    public void Init(int width, int maxMessagesCount, int maxLinesCount, UIWidget.Pivot pivot)
    {
        MessageWith = width;
        MaxVisibleMessagesCount = maxMessagesCount;
        MaxLinesCount = maxLinesCount;
        MessagePivot = pivot;
        // A value below 1 is only logged, and it is still stored.
        if (MaxVisibleMessagesCount < 1)
            Logger.LogError(new[] {"OnScreenMessagesWnd: MaxVisibleMessagesCount < 1"});
    }

    protected virtual void OnDestroyInternal()
    {
        MessageInUse.Clear();
    }

    protected virtual void SetEnabled(bool value)
    {
        _enabled = value;
    }

    public void Toggle()
    {
        // This flips the toggle state and applies it at once, showing or hiding the window.
        Toggle(!_toggleState);
    }

    public void Toggle(bool state)
    {
        _toggleState = state;
        SetEnabled(_toggleState);
    }
}
