/*
 * Bindable model for a titled, expandable source group that combines its DataViewModel children
 * into one State value. Adding, removing or replacing children raises CollectionChanged, which
 * reruns Update. Each child's State is fixed when the child is built, so that collection event is
 * the only trigger this class sets up.
 */
using System.Collections.Specialized;
using Caliburn.Micro;

namespace iXProcess.UiProject.Info
{
  internal class SourceViewModel : PropertyChangedBase
  {
    public BindableCollection<DataViewModel> DataViews { get; } = [];

    public BindableCollection<DataStatusViewModel> DataStatusViews { get; } = [];

    private string _info = string.Empty;
    private bool _isExpanded = true;
    private int _state;

    public SourceViewModel(string title)
    {
      Title = title;
      // The handler is attached in the constructor, before any items exist, so later list changes
      // keep State current.
      DataViews.CollectionChanged += OnDataViewsChanged;
    }

    private void OnDataViewsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
      Update();
    }

    /// <summary>
    /// Gives 0 for an empty list, -1 if any child is -1, and 1 otherwise; for example, child states
    /// 1, -1, 1 give -1, and the loop stops at the second child.
    /// </summary>
    public void Update()
    {
      if (DataViews.Count == 0)
      {
        State = 0;
        return;
      }

      State = 1;
      foreach (var dataView in DataViews)
      {
        if (dataView.State == -1)
        {
          State = -1;
          break;
        }
      }
    }

    public string Title { get; }

    public string Info
    {
      get => _info;
      set => Set(ref _info, value);
    }

    public bool IsExpanded
    {
      get => _isExpanded;
      set => Set(ref _isExpanded, value);
    }

    public int State
    {
      get => _state;
      set => Set(ref _state, value);
    }

    /// <summary>
    /// True once DataStatusViews has at least one entry; the value is worked out on each read.
    /// </summary>
    public bool ShowSourceHeadline => DataStatusViews.Count > 0;
  }
}
