/*
 * Shows coloured text messages in a table and returns each to a pool after a set number of
 * seconds. Add queues its work on the main thread, where it either takes a message from the pool
 * or, when the visible limit is reached, reuses the oldest visible one, and then gives it a new,
 * lower id. Init fills the pool with one copy of the template for each allowed message. SetEnabled
 * restarts the hide timers whenever the window is shown again.
 */
using System.Linq;
using UnityEngine;

public class OnScreenMessagesWnd : OnScreenMessagesWndBase
{
    private int _showTimeInSecs = 5;

    public override void Add(string message, Color color)
    {
        lock (LockObject)
            ThreadProcessor.AddTask(() =>
                                        {
                                            OnScreenMessage onScreenMessage;
                                            if (MessageInUse.Count == MaxVisibleMessagesCount)
                                            {//выбиваем из активных
                                                // Ids go down with each message, so the largest key
                                                // at the end of the sorted list is the oldest: with
                                                // ids 0, -1 and -2 and a limit of 3, the next
                                                // message reuses id 0's entry and gets id -3.
                                                var pair = Enumerable.Last(MessageInUse);
                                                onScreenMessage = pair.Value;
                                                onScreenMessage.StopAllCoroutines();
                                                MessageInUse.Remove(onScreenMessage.Id);
                                            }
                                            else
                                                onScreenMessage = MessageInCache.Pop();

                                            // The message takes the current Id, and the counter
                                            // then drops by one for the next message.
                                            onScreenMessage.Init(message, Id--, Enabled, color, MessagePivot, MessageWith,
                                                                 MaxLinesCount, UITable.transform, true);
                                            // While the window is hidden, no timer starts, and the
                                            // message waits for SetEnabled(true) to start one.
                                            if (Enabled)
                                                onScreenMessage.DelayedStart(() => CacheChatMessage(onScreenMessage),
                                                                             _showTimeInSecs);
                                            MessageInUse.Add(onScreenMessage.Id, onScreenMessage);
                                            // The reposition is given a WaitForEndOfFrame, so the
                                            // table is laid out after this frame's changes.
                                            this.DelayedStart(UITable.Reposition, new WaitForEndOfFrame());
                                        }, ThreadProcessor.Priority.MainThread);
    }

    /// <summary>
    /// инициализация
    /// </summary>
    public void Init(int width, int maxMessagesCount, int maxLinesCount, int showTimeInSecs, UIWidget.Pivot pivot)
    {
        // The layout values are stored before the copies are made, so Add can later read them.
        Init(width, maxMessagesCount, maxLinesCount, pivot);
        _showTimeInSecs = showTimeInSecs;
        for (var i = 0; i < maxMessagesCount; i++)
        {
            // Each copy is parented to the table and passed through CacheChatMessage, which pushes
            // it onto the pool and hides it.
            var item = NGUITools.AddChild(gameObject, OnScreenMessage.gameObject).GetComponent<OnScreenMessage>();
            item.Pivot = pivot;
            item.CachedTransform.parent = UITable.transform;
            CacheChatMessage(item);
        }
    }

    protected override void OnDestroyInternal()
    {
        base.OnDestroyInternal();
        // The base clears the visible list, and this also empties the pool.
        MessageInCache.Clear();
    }

    protected override void SetEnabled(bool value)
    {
        base.SetEnabled(value);
        foreach (var msg in MessageInUse.Values)
        {
            // Each delayed callback caches its own message. The timer runs on the message, so hiding
            // or recycling the message stops it.
            msg.Enabled = value;
            // Each shown message gets the full show time again, counted from the moment the window
            // reappears.
            if (value)
                msg.DelayedStart(() => CacheChatMessage(msg), _showTimeInSecs);
        }

        if (value)
            UITable.Reposition();
    }
}
