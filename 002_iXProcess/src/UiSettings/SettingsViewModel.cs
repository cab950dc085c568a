using System.Windows;
using Caliburn.Micro;
using P1WindowsFoundation.Window;


namespace iXProcess.UiSettings;

/// <summary>
/// Base class for settings view models
 /// </summary>
internal class SettingsViewBase : ClosableViewModel
{
  public BindableCollection<PropertyChangedBase> ButtonItems { get; set; } = [];

  public virtual string Title { get; protected set; } = "";

  public SettingsViewBase() :
    base("Close")
    {}

}

/// <summary>
/// This class is used as a view model for a settings view made of sections
/// </summary>
internal class SettingsViewModel : SettingsViewBase
{
  public BindableCollection<SettingsSectionViewModel> Sections { get; set; } = [];
  private bool _showAdvancedSettings;


  private UiBusyCursor? 
    _busyCursor;

  public SettingsViewModel(string name)
  {
    Title = name;   // ViewModel title

    // Runs in the constructor while Sections is still empty, so the real setup happens again in
    // OnViewLoaded.
    SetupNoOfColumns();
  }

  protected override void OnViewReady(object view)
  {
    base.OnViewReady(view);
  }

  protected override void OnViewAttached(object view, object? context)
  {
    base.OnViewAttached(view, context);
  }

  protected override void OnViewLoaded(object view)
  {
    base.OnViewLoaded(view);

    // Runs again here, because sections added after construction need their column count set.
    SetupNoOfColumns();
  }

  public void AddSection(SettingsSectionViewModel section)
  {
    Sections.Add(section);
  }

  private void SetupNoOfColumns()
  {
    // Every group in every section is reset to one column.
    int initialNoOfColumns   = 1;

    foreach (var section in Sections)
    {
      foreach (var group in section.GroupList)
      {
        group.NoOfColumns = initialNoOfColumns;
      }
    }
  }


  protected override Task OnActivateAsync(CancellationToken cancellationToken)
  {
    _busyCursor?.Dispose();
    // The busy cursor stays until the dispatcher reaches ApplicationIdle, which means the view has
    // been loaded and rendered; any previous cursor is disposed first.
    _busyCursor = new UiBusyCursor();

    // BeginInvoke at ApplicationIdle priority queues the removal without blocking; it runs after activation.
    Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
    {
      _busyCursor?.Dispose();
      _busyCursor = null;
    }));
    return base.OnActivateAsync(cancellationToken);
  }

  public bool ShowAdvancedSettings
  {
    get => _showAdvancedSettings; 

    set  // Note! Recursive - Propagates value to all child elements
    {
      // The new value is pushed down the tree in the order items, then group, then section, so
      // each parent evaluates IsVisible after its children are updated.
      Set(ref _showAdvancedSettings, value);

      foreach (var section in Sections)
      {
        foreach (var group in section.GroupList)
        {
          foreach (var settingsItem in group.SettingList)
          {
            settingsItem.ShowAdvancedSettings = _showAdvancedSettings; // Note! Recursive - Propagates value to all child elements
          }

          group.ShowAdvancedSettings = _showAdvancedSettings;   // Note! Recursive - Propagates value to all child elements
        }

        section.ShowAdvancedSettings = _showAdvancedSettings;   // Note! Recursive - Propagates value to all child elements
      }
    }
  }
}
