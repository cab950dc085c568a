/*
 * Shows a running list of activity messages taken from a queue shared with the project event
 * group. Each queue-updated event drains the whole queue, then turns the messages into rows. Id
 * zero means a one-off row that is not tracked, while a non-zero id lets later messages update the
 * row that id created. The id-to-row dictionary and Messages are cleared together.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using iXProcess.EventGroups;
using iXProcess.Utils;
using DalveRix.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using Caliburn.Micro;

namespace iXProcess.UiActivityMonitor;

class UiActivityMonitorViewModel : UiWindow, IDataEventHandler
{
    private ProjectEventGroup _projectEventGroup;
    private DataEventDispatcher _dispatcher;
    private ListBox _messageListBox;
    private Dictionary<int, MessageItem> _messageList = new Dictionary<int, MessageItem>();
    /// <summary>
    /// Id of the most recently appended row; only that row is rewritten in place.
    /// </summary>
    private int _lastId = 0;

    public UiActivityMonitorViewModel(IPreviewKeyboardHandler keyboardHandler, ProjectEventGroup projectEventGroup)
         : base("Activity", "Activity", keyboardHandler)
    {
        _projectEventGroup = projectEventGroup;
        // Events reach HandleDataEvent through this dispatcher, built from the constructing
        // thread's Dispatcher at normal priority.
        _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        _projectEventGroup.ActivityMonitorQueueUpdated.Subscribe(_dispatcher, 0);

        Messages.Add(new MessageItem(0, 0, "iX Process started", true));
    }

    public BindableCollection<MessageItem> Messages { get; } = new();

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        if (view is UiActivityMonitorView v)
        {
            v.SourceInitialized += myClass_SourceInitialized;
        }
    }

    void myClass_SourceInitialized(object sender, EventArgs e)
    {
        var helper = new WindowInteropHelper(Window);
        HwndSource source = HwndSource.FromHwnd(helper.Handle);
        source.AddHook(WndProc);
    }

    int WM_NCLBUTTONDBLCLK => 163;
    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
    {
        // Disables double click to restore on title bar
        if (msg == WM_NCLBUTTONDBLCLK)
        {
            handled = true;
        }
        return IntPtr.Zero;
    }

    protected override void OnViewLoaded(object view)
    {
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "");
        TitleBar.MinimizeButtonVisibility = Visibility.Collapsed;

        NotifyOfPropertyChange(nameof(TitleBar));

        if (view is UiActivityMonitorView v)
        {
            // Kept so new rows can be scrolled into view; until the view loads it is null and
            // scrolling is skipped.
            _messageListBox = v.MessageListBox;
        }

        base.OnViewLoaded(view);
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        while (true)
        {
            ActivityMessage? message = null;

            // The lock covers only the dequeue, so producers wait for one item at a time while
            // rows are updated outside it.
            lock (_projectEventGroup.ActivityMonitorQueue)
            { 
                if (_projectEventGroup.ActivityMonitorQueue.Count > 0)
                {
                    message = _projectEventGroup.ActivityMonitorQueue.Dequeue();
                }
            }

            if (message == null)
            {
                break;
            }

            var scrolledToItem = false;
            var id = message.Id;

            // Trace: ids 5 then 7 are appended. A later update for 5 only sets its completion,
            // then id becomes 0 and, if the text is non-empty, a new untracked row is appended. An
            // update for 7 instead rewrites row 7 in place.
            if (id != 0 && _messageList.ContainsKey(id))
            {
                if (message.Id == _lastId)
                {
                    // Update the most recent item in place
                    _messageList[id].MessageText = message.MessageText;
                    _messageList[id].IsCompleted = message.IsComplete;
                    _messageList[id].DurationMs = message.DurationMs;
                    scrolledToItem = true;
                }

                _messageList[id].IsCompleted = message.IsComplete;

                id = 0;
            }

            if (!scrolledToItem)
            {
                // A message with empty text adds no row, although an update to a known id has
                // already set that row's completion above.
                if (message.MessageText != "")
                {
                    var item = new MessageItem(id, message.StartMs, message.MessageText, message.IsComplete);
                    item.DurationMs = message.DurationMs;

                    if (id != 0)
                    {
                        _messageList.Add(id, item);
                    }

                    Messages.Add(item);

                    _messageListBox?.ScrollIntoView(item);
                    // This can become zero, after which no row is rewritten in place until a new
                    // tracked id arrives.
                    _lastId = id;
                }
            }
        }
    }

    /// <summary>
    /// _lastId is left unchanged, so after clearing, an update for an earlier id finds no entry and
    /// is appended as a new tracked row.
    /// </summary>
    public void OnClear()
    {
        Messages.Clear();
        _messageList.Clear();
    }
    public TitleBarViewModel TitleBar { get; private set; }
}
