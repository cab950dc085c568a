/*
 * Bindable model for a titled, expandable info panel that holds a list of SourceViewModel entries
 * and editable text. Its setters raise change notifications through Caliburn.Micro's Set, so bound
 * views refresh when a value changes.
 */
using Caliburn.Micro;

namespace iXProcess.UiProject.Info
{
  internal class InfoViewModel : PropertyChangedBase
  {
    public BindableCollection<SourceViewModel> DataViews { get; } = [];

    private bool _isExpanded = true;
    private string _infoText = string.Empty;

    public InfoViewModel(string title)
    {
      Title = title;
    }

    public bool IsExpanded
    {
      get => _isExpanded;
      set => Set(ref _isExpanded, value);
    }

    public string Title { get; }

    public string InfoText
    {
      get => _infoText;
      set => Set(ref _infoText, value);
    }
  }
}
