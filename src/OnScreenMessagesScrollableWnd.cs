/*
 * Scrollable on-screen message log. Init sets the clip region, message width and collider, and Add
 * does nothing until it has run. Add queues a main-thread task that recycles the first in-use
 * message when the visible limit is reached, and otherwise pops a cached one or instantiates a new
 * one. The task then grows the background up to the panel height. Scroll-view events switch
 * auto-scroll off and on, and 60 seconds after the last scroll while it is off, position resets
 * happen again anyway. Clear returns every message to the cache and resets layout and ids.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Tools;
using UnityEngine;
using Assets.Scripts.Multiplayer;


public class OnScreenMessagesScrollableWnd : OnScreenMessagesWndBase
{
    [SerializeField] private UISprite _background;

    private bool _initialized;
    /// <summary>
    /// Panel height from Init; the background is never made taller than this.
    /// </summary>
    private int _backgroundMaxHeight;
    private UIPanel _uiPanel;
    private UIScrollViewAdv _uiScrollView;
    private BoxCollider _boxCollider;
    private bool _isAutoScrollEnabled = true;
    private float _autoScrollDisablingTime;
    private bool _newMessageArrived;
	/// <summary>
	/// Set in Add once the messages fill the panel; SetEnabled resets the scroll position only when
	/// this is true.
	/// </summary>
	private bool _maxHeightReached;

    /// <summary>
    /// Screen-space rectangle of the collider, computed in Init; its height is negative because the
    /// collider extends downward from its top edge.
    /// </summary>
    public Rect CollidersRect { get; private set; }
    protected override void SetEnabled(bool value)
    {
        base.SetEnabled(value);
        gameObject.SetActive(value);

        // Messages added while the window was hidden are laid out here once it is shown again.
        if(value && _newMessageArrived)
        {
            _newMessageArrived = false;
            UITable.Reposition();
            if (IsNeedToResetPosition() && _maxHeightReached)
            {
                _uiScrollView.ResetPosition();
            } 
        }
    }

    protected override void AwakeInternal()
    {
        base.AwakeInternal();
        _uiPanel = UITable.transform.parent.GetComponent<UIPanel>();
        _uiScrollView = UITable.transform.parent.GetComponent<UIScrollViewAdv>();
        _uiScrollView.BottomReached += OnBottomReached;
        _uiScrollView.MovedBottom += OnMovedBottom;
        _uiScrollView.MovedTop += OnMovedTop;
        _boxCollider = (BoxCollider) _background.collider;
    }

    protected override void OnDestroyInternal()
    {
        _uiScrollView.BottomReached -= OnBottomReached;
        _uiScrollView.MovedBottom -= OnMovedBottom;
        _uiScrollView.MovedTop -= OnMovedTop;
        base.OnDestroyInternal();
    }

    public void Init(int width, int panelHeight, int maxMessagesCount, int maxLinesCount, UIWidget.Pivot pivot)
    {
        // The clip center at half width and minus half height puts the panel's top-left at the
        // local origin, so content extends downward. For example, width 400 and height 300 give a
        // center of (200, -150).
        _uiPanel.baseClipRegion = new Vector4(width * 0.5f, -panelHeight * 0.5f, width, panelHeight);
        _uiPanel.clipOffset = Vector2.zero;
        _backgroundMaxHeight = panelHeight;

        // Message width is the panel width minus the table's x offset. For example, width 400 with
        // the table at x 10 gives 390.
        Init(Mathf.FloorToInt((width - UITable.transform.localPosition.x)), maxMessagesCount, maxLinesCount, pivot);

        _background.height = 0;
        _background.width = width;
        _background.enabled = false;

        _background.ResetAnchors();
        // Clearing the anchor targets leaves the background's height under the sole control of Add
        // and Clear.
        _background.leftAnchor.target = _background.rightAnchor.target = 
            _background.topAnchor.target = _background.bottomAnchor.target = null;

        _boxCollider.size = new Vector3(_boxCollider.size.x, panelHeight,_boxCollider.size.z);
        // Moving the center down by half the size makes the collider span from the top edge
        // downward, matching the clip region.
        _boxCollider.center = new Vector3(_boxCollider.center.x, -0.5f * _boxCollider.size.y, _boxCollider.center.z);
        var boxPosition = _background.anchorCamera.WorldToScreenPoint(_background.transform.position);
        CollidersRect = new Rect(boxPosition.x
                                                , boxPosition.y
                                                , _boxCollider.size.x / Tools.NGUIScreenRatio
                                                , -_boxCollider.size.y / Tools.NGUIScreenRatio);

        _initialized = true;
    }

    public override void Add(string message, Color color)
    {
        // Messages added before Init are dropped.
        if (!_initialized)
        {
            return;
        }
        if (!Enabled)
        {
            _newMessageArrived = true;
        }
        lock(LockObject)
        {
        // Everything that touches Unity objects runs as a main-thread task; the lock only covers
        // queueing it.
        ThreadProcessor.AddTask(() => {
                OnScreenMessage msg;
                var messageInUseCount = MessageInUse.Count;
                var isEnoughMessages = messageInUseCount == MaxVisibleMessagesCount;
                if (isEnoughMessages)
                {
                    var pair = MessageInUse.First();
                    msg = pair.Value;
                    MessageInUse.Remove(msg.Id);
                }
                else
                {
                    msg = MessageInCache.Count > 0 ? MessageInCache.Pop() : NGUITools.AddChild(gameObject, OnScreenMessage.gameObject).GetComponent<OnScreenMessage>();
                }

                msg.Init(message, Id++, true, color, MessagePivot, MessageWith, MaxLinesCount, UITable.transform);

                // When the list is full and auto-scroll is off, the table is re-laid out only if
                // the first remaining message is still visible in the panel. Otherwise the
                // recycled message is just placed after the last one.
                if (isEnoughMessages && !_isAutoScrollEnabled)
                {
                    if (_uiPanel.IsVisible(MessageInUse.First().Value.CachedTransform.position))
                    {
                        UITable.Reposition();
                        _uiScrollView.verticalScrollBar.value = 0;
                    }
                    else
                    {
                        msg.SetAfter(MessageInUse.Last().Value);
                    }
                }
                else
                {
                    UITable.Reposition();
                }

                MessageInUse.Add(msg.Id, msg);
                // This estimate assumes every message is as tall as the new one. For example, 5
                // messages 20 high give 100.
                var height = Mathf.FloorToInt(MessageInUse.Count *  msg.Size.y);
                // True once the estimate exceeds the maximum, or once the background has already
                // been clamped to it.
                _maxHeightReached = height > _backgroundMaxHeight || _background.height == _backgroundMaxHeight;
                if (_maxHeightReached)
                {
                    if(IsNeedToResetPosition())
                    {
                        _uiScrollView.ResetPosition();
                    }
                    
                }
                else if (height + msg.Size.y > _backgroundMaxHeight)
                {
                    if (!_background.enabled)
                    {
                        _background.enabled = true;
                    }
                    _background.height = _backgroundMaxHeight;
                }
                else
                {
                    if (!_background.enabled)
                    {
                        _background.enabled = true;
                    }
                    _background.height = height;
                }
            }   , ThreadProcessor.Priority.MainThread);
        }
    }

    private bool IsNeedToResetPosition()
    {
        // With auto-scroll off, resets resume 60 seconds after the last MovedBottom or MovedTop
        // event.
        return _isAutoScrollEnabled || Time.time - _autoScrollDisablingTime > 60;
    }

	private void OnBottomReached()
	{
        _isAutoScrollEnabled = true;
    }

    private void OnMovedBottom()
    {
        _isAutoScrollEnabled = false;
        _autoScrollDisablingTime = Time.time;
	}

    private void OnMovedTop()
    {
        // Scrolling up while auto-scroll is off restarts the 60-second timer.
        if (!_isAutoScrollEnabled)
        {
            _autoScrollDisablingTime = Time.time;
        }
    }

	public void Clear()
    {
        // Loops over a copy, so the iteration does not run over MessageInUse itself while messages
        // are cached.
        var messages = new List<OnScreenMessage>(MessageInUse.Values);
        foreach (var message in messages)
        {
            CacheChatMessage(message);
        }
		_background.enabled = false;
        _background.height = 0;
		
		_uiPanel.transform.localPosition = Vector3.zero;
        _uiPanel.clipOffset = Vector2.zero;
        // Ids restart at 0 after clearing.
        Id = 0;
        _isAutoScrollEnabled = true;
        _uiScrollView.ResetPosition();
    }

    public void Scroll(float val)
    {
        _uiScrollView.Scroll(val);
    }
}
