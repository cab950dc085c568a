/*
 * Backs one collapsible settings section holding groups. Its expanded state can be tied to a
 * shared boolean data event: incoming changes are dispatched and copied into IsExpanded, and local
 * changes are written back. A press held for 500 ms without release opens the view's "PopupMenu"
 * at the pointer. The section is visible only if the base rules allow it and some group is
 * visible.
 */
using DalveRix.Logging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using DalveRix.DataEvents;

namespace iXProcess.UiSettings;


internal class SettingsSectionViewModel : SettingsItemBase<SettingsSectionView>, IDataEventHandler
{
  private CancellationTokenSource?
    _cancelLongpressToken;

  private object? _longPressTarget = null;

  private DataEvent<bool>?
    _dataEvent;


  public BindableCollection<SettingsGroupViewModel> GroupList { get; private set; } = [];
  private bool _isExpanded = true;

  public SettingsSectionViewModel(string sectionName, DataEvent<bool>? dataEvent = null)
  {
    Title = sectionName;

    if (dataEvent != null)
    {
      _dataEvent = dataEvent;
      // Captures the constructing thread's dispatcher at Normal priority and passes this instance
      // as the handler.
      DataEventHandler = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, priority: DispatcherPriority.Normal);
      _dataEvent.Subscribe(DataEventHandler);
    }
  }

  public void HandleDataEvent(int clientId, DataEventBase dataEvent)
  {
    if (clientId != 0)
    {
      Logger.LogWarning("Unexpected event received: {0}", dataEvent.Name);
      return;
    }

    // Goes through the IsExpanded setter, which raises the change notification and also writes the
    // same value back to the event.
    IsExpanded = _dataEvent!.Data;
  }

  public void AddGroup(SettingsGroupViewModel group)
  {
    GroupList.Add(group);
    NotifyOfPropertyChange(() => GroupList);
  }

  /// <summary>
  /// Mouse down event handler.
  /// </summary>
  /// <param name="sender">object that sends the mouse down event</param>
  /// <param name="e">Mouse down event information</param>
  public void OnMouseDown(object sender, EventArgs e)
  {
    if (e is not MouseButtonEventArgs me)
    {
      return;
    }

    me.Handled = false;

    int longPressTimeout = 500;

    _longPressTarget = sender;

    // Each press gets a new token; the task waits on its handle for up to 500 ms, and a release or
    // leave cancels it, signalling the handle so no long press fires.
    _cancelLongpressToken = new CancellationTokenSource();

    var dispatcher = Dispatcher.CurrentDispatcher;

    // Start to observe if the StylusUp/MoutUp happens in x ms
    Task.Factory.StartNew(() =>
    {
      if (!_cancelLongpressToken.Token.WaitHandle.WaitOne(longPressTimeout))   // If not signaled then 
      {
        // Runs OnLongPress on the press thread's dispatcher, so the popup opens on that thread.
        dispatcher.Invoke(OnLongPress);
      }
    },_cancelLongpressToken.Token);
  }

  public void OnMouseUpOrLeave(object sender, EventArgs e)
  {
    if (_cancelLongpressToken != null)
    {
      _cancelLongpressToken.Cancel();
    }

    _cancelLongpressToken = null;
  }

  public void OnLongPress()
  {
    if ( _longPressTarget != null)
    {
      EnterPopup(_longPressTarget);
      _longPressTarget = null;
    }
  }

  public void EnterPopup(object sender)
  {
    if (_view == null)
    {
      return;
    }

    // Without an attached view or a "PopupMenu" resource, nothing opens.
    ContextMenu? popupMenu = _view.TryFindResource("PopupMenu") as ContextMenu;
    
    if( popupMenu != null )
    {
      popupMenu.Placement = PlacementMode.MousePoint;
      popupMenu.PlacementTarget = sender as UIElement;
      popupMenu.IsOpen = true; 
    }
  }

  public void OnSizeChangedEvent(SizeChangedEventArgs e)
  {
    OnExpanderSizeChangedEvent?.Invoke(this, e);
  }


  public override bool IsVisible
  { 
    /*
     * The logic of when to display a section/group/item (defines item to include in Height):
     * 
     * ShowAdvSet. IsAdv   | Display (Pri=0)   | Display
     * ------------------------------------------------
     *  Yes        Yes     | Advanced Setts.   | Yes (87)
     *  Yes        No      | All Non Adv Setts | Yes (86) 
     *  No         Yes     | Nothing           | No  (95)
     *  No         No      | Standard Setts    | Yes (95)
     */
    get 
    {
      // The base rules (hidden, filtered, or advanced while advanced display is off) decide first;
      // after that, a section with no visible group, including one with no groups, is hidden.
      if (!base.IsVisible)
      {
        return base.IsVisible;
      }

      var isVisible = false;
      foreach (var item in GroupList)
      {
        isVisible |= item.IsVisible;
      }

      return isVisible;
    }
    set => base.IsVisible = value;
  }

  #region Public Properties -->

  public event EventHandler OnExpanderSizeChangedEvent
    = null!;

  public bool IsExpanded
  {
    get
    {
      // With a data event, its data is the source of truth and _isExpanded is only a local copy.
      return _dataEvent != null ? _dataEvent.Data : _isExpanded;
    }
    set
    {
      Set(ref _isExpanded, value);

      if(_dataEvent != null)
      {
        _dataEvent.Data = value;
      }
    }
  }

  public DataEventDispatcher DataEventHandler { get; }
  #endregion
}
