using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace iXProcess.UiSettings;

/// <summary>
/// Base class for all settings items/groups/sections
/// </summary>
internal abstract class Settings2Item : PropertyChangedBase
{
  /// <summary>
  /// Incremented once per constructed item; Id 0 is never assigned, because the pre-increment makes
  /// the first item get 1.
  /// </summary>
  private static uint 
    _idCounter;   // unique settings id/index
  private bool 
    _showAdvancedSetting,
    _isAdvancedSetting,
    _isFiltered;

  public virtual string Title { get; protected set; } = "";   // title of settings

  private bool _isVisible = true;

  protected Settings2Item()
  {
    // Pre-increment on a static field, not synchronized, so the ids are unique only while items
    // are constructed on one thread.
    Id = ++_idCounter;
  }

  // Properties and Fields
  // ---------------------

  /// <summary>
  /// Gets a unique id for the item
  /// </summary>
  public virtual uint Id { get; }

  /// <summary>
  /// Gets or sets an id for the item that is used to share display visibility with other items
  /// </summary>
  public virtual uint RefId { get; set; } = 0;      // reference id for settings that share display visibility

  public virtual double Height { get; }    // height to used as minimun size for area to auto-fit when switching between modes

  /// <summary>
  /// The order of checks is not significant, since every hidden case returns false; an item shows
  /// only when it is visible, not filtered, and either non-advanced or in advanced mode.
  /// </summary>
  public virtual bool IsVisible
  { 
    get 
    {
      if (!_isVisible)
      {
        return false;     // not visible => don't diplay
      }
      if (_isFiltered)
      {
        return false;        // filtered out, e.g. if length of string is larger then field width
      }
      if (_isAdvancedSetting && !_showAdvancedSetting)
      {
        return false;        // it is an advanced setting and display of advanced settings is disabled => don't display
      }
      // if it's an advanced setting => it will only be displayed if _showAdvancedSetting is true

      return true;
    }
    set
    {
      // This setter only stores the raw flag; the getter still applies the filter and the advanced
      // rules on top of it.
      Set(ref _isVisible, value);
    }
  }

  /// <summary>
  /// Gets or sets a flag indicates if the item is filtered, e.g. when visualization of long strings are disabled because of narrow fields
  /// </summary>
  public bool IsFiltered
  { 
    get => _isFiltered;
    set
    {
      Set(ref _isFiltered, value);
      // IsVisible depends on this flag, so bindings to IsVisible must be told as well.
      NotifyOfPropertyChange(() => IsVisible);
    }
  }

  /// <summary>
  /// Gets or sets a flag indicates if the item is shown when in advanced mode (default mode)
  /// </summary>
  public bool IsAdvancedSetting
  { 
    get => _isAdvancedSetting;

    set
    {
      Set(ref _isAdvancedSetting, value);
      // IsVisible depends on this flag, so it is re-raised here.
      NotifyOfPropertyChange(() => IsVisible);
    }
  }

  /// <summary>
  /// Gets or sets a visible state.<br/>
  /// <b>Note!</b> The shown state is controled by the <see cref="IsAdvancedSetting"/> and <see cref="ShowAdvancedSettings"/>
  /// if the <see cref="IsAdvancedSetting"/> flag is set.
  /// </summary>
  /// <value><c>true</c> to make the view visible; otherwise, <c>false</c>.
  /// </value>
  public virtual bool ShowAdvancedSettings
  { 
    get => _showAdvancedSetting; 
    
    set
    {
      Set(ref _showAdvancedSetting, value);
      // IsVisible depends on this flag; ShowAdvancedSettings is set per item by the owning
      // settings view.
      NotifyOfPropertyChange(() => IsVisible);
    }
  }
}

/// <inheritdoc cref="Settings2Item"/>
/// The generic type <typeparamref name="T"/> is the WPF view type associated with the <see cref="IViewAware"/> ViewModel.
internal class SettingsItemBase<T> :
  Settings2Item
  ,IViewAware // View access
where T : UserControl
{
  public SettingsItemBase()
  { }
  
  #region IViewAware -->
  /// <summary>
  /// Attaches (connects) a view <paramref name="view"/> with the ViewModel.
  /// </summary>
  /// <param name="view">The view.</param>
  /// <param name="context">The view context.</param>
  public void AttachView(object view, object? context = null)
  {
    // The cast throws if the attached view is not a FrameworkElement.
    _view = (FrameworkElement)view;
    OnViewAttached();
    // Raised with null arguments, so handlers must not read the event args.
    ViewAttached?.Invoke(this, null!);
  }

  /// <summary>
  /// Gets the attached view
  /// </summary>
	/// <param name="context">The view context.</param>
  /// <returns>The view associated with the ViewModel.
  /// </returns>
  public object? GetView(object? context = null)
  {
    return _view;
  }

  /// <summary>
  /// Occurs when a view is attached.
  /// </summary>
  public event EventHandler<ViewAttachedEventArgs> ViewAttached = default!;

  /// <summary>
  /// Called when a view is attached.
  /// </summary>
  protected virtual void OnViewAttached()
  {
  }
  #endregion

  #region Properties -->
  protected FrameworkElement
    _view = null!;

  /// <summary>
  /// Returns 0 until a view is attached; after that it is the rendered height, which is 0 before
  /// layout has run.
  /// </summary>
  public override double Height
  {
    get 
    {
      if (_view == null)
      {
        return 0;
      }
      return _view.ActualHeight;
    }
  }
  #endregion
}
