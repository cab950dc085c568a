/*
 * Base class for inspector tabs. It holds a title and number, tracks visibility, builds an
 * optional per-tab menu, and implements IViewAware so Caliburn can attach a view. When the tab
 * becomes visible, its menu is inserted into the inspector's main menu and OnVisible runs; when it
 * is hidden, the menu is removed and OnInvisible runs. Option changes call OnRefresh only while
 * the tab is visible. After a view is attached, a dispatcher timer polls until the UserControl has
 * a nonzero height and then calls OnViewAvailable.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using JetBrains.Annotations;
using DalveRix.Logging;
using P1WindowsFoundation.UiCommon;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

internal class Tab : PropertyChangedBase, IViewAware
{
  private object? _view;
  private bool _isVisible;
  private int _checkForViewRenderedCount;

  public Tab(string title, int no, InspectorViewModel inspector)
  {
    Title = title;
    TabTitle = $"{title} ({no})";
    No = no;
    Inspector = inspector;
    inspector.Options.OptionsChangedEvent += OnOptionsChanged;
  }

  public string TabTitle { get; }

  public string Title { get; }

  public int No { get; }

  public bool IsEnabled { get; set; } = true;

  public bool IsVisible
  {
    get => _isVisible;
    set
    {
      // Only a real change acts, so setting the same value twice neither adds the menu twice nor
      // reruns OnVisible.
      if (_isVisible != value)
      {
        _isVisible = value;
        if (value)
        {
          if (TabMenu != null)
            Inspector.MainMenu?.Items.Add(TabMenu);
          OnVisible();
        }
        else
        {
          if (TabMenu != null)
            Inspector.MainMenu?.Items.Remove(TabMenu);
          OnInvisible();
        }
      }
    }
  }

  protected void AddOptionMenu(string menuName, string shortcutText, string boolPropertyName)
  {
    // The first Add*Menu call creates the tab menu lazily, headed with the tab title. A tab that
    // adds no items has no menu and contributes nothing to the main menu.
    TabMenu ??= new MenuItem { Header = Title };

    var menuItem = new MenuItem
    {
      Header = menuName,
      IsCheckable = true,
      InputGestureText = shortcutText,
    };

    // The checkmark is bound by name to a bool property on this tab instance, so the derived tab
    // must declare that property.
    Binding binding = new Binding(boolPropertyName) { Source = this };
    BindingOperations.SetBinding(menuItem, MenuItem.IsCheckedProperty, binding);

    TabMenu!.Items.Add(menuItem);
  }

  protected void AddActionMenu(string menuName, string shortcutText, Action action)
  {
    TabMenu ??= new MenuItem { Header = Title };

    var menuItem = new MenuItem
    {
      Header = menuName,
      InputGestureText = shortcutText,
    };

    menuItem.Click += (_, _) => action.Invoke();

    TabMenu!.Items.Add(menuItem);
  }

  protected void AddMenuSeparator()
  {
    // Without an earlier Add*Menu call there is no menu, and the separator is dropped.
    TabMenu?.Items.Add(new Separator());
  }

  protected virtual void OnVisible()
  {}

  protected virtual void OnInvisible()
  {}

  public virtual void OnRefresh()
  {}

  public virtual void OnTopologyChange()
  { }

  public virtual void OnImageSetChanged()
  { }

  protected virtual void OnOptionsChanged(string propertyName)
  {
    if (IsVisible)
    {
      OnRefresh();
    }
  }

  protected virtual void OnViewAttached(object? view)
  { }

  protected virtual void OnViewAvailable(object? view)
  { }

  public event EventHandler<ViewAttachedEventArgs>? ViewAttached;

  public void AttachView(object? view, object? context = null)
  {
    _view = view;
    OnViewAttached(_view);
    ViewAttached?.Invoke(this, null);
    // The retry counter is reset so each newly attached view gets its own series of checks.
    _checkForViewRenderedCount = 0;

    // Get notified when the view has rendered
    if (_view != null)
    {
      // For a UserControl view, the first check runs after 50 ms. While its height is still zero,
      // later checks wait 150 ms each, and polling stops after the fifth failed check; in that
      // case OnViewAvailable is never called.
      var timer = new DispatcherTimer();
      timer.Interval = TimeSpan.FromMilliseconds(50);
      timer.Tick += (sender, _) =>
      {
        if (_view is UserControl userControl)
        {
          if (userControl.ActualHeight != 0)
          {
            OnViewAvailable(_view);
            (sender as DispatcherTimer)?.Stop();
          }
          else
          {
            Logger.LogWarning("View is not rendered although it was expected to be");
            timer.Interval = TimeSpan.FromMilliseconds(150);
            if (++_checkForViewRenderedCount > 4)
            {
              (sender as DispatcherTimer)?.Stop();
            }
          }
        }
      };

      timer.Start();
    }
  }

  public object? GetView(object? context = null)
  {
    return _view;
  }

  [CanBeNull]
  public InspectorViewModel Inspector { get; }

  [CanBeNull]
  public MenuItem? TabMenu { get; protected set; }

  public virtual void OnPreviewKeyDown(object? sender, KeyEventArgs args)
  {
    // Nothing to do here
  }
}
