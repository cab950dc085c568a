/*
 * Builds one checkable TagItem for each name in the TagList data of the UiConfigurationEventGroup,
 * and rebuilds or renames those items whenever a tag-list event arrives through the
 * DataEventDispatcher. Every change to a TagItem's check state calls back into FilterViewModel.
 * The view model then recomputes the comma-separated FilterInfo text and whether the enable switch
 * may be used, and raises OnApplyTagFilter with the checked names. The names are passed on only
 * while EnableFilter is true; otherwise listeners receive an empty list. ShowTagsFilter toggles
 * the visibility of the tag panel together with its button caption.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Caliburn.Micro;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using P1WindowsFoundation.Window;

namespace iXProcess.UiImageTree
{
    /// <summary>
    /// Interaction logic for FilterView.xaml
    /// </summary>
    public partial class FilterView : UserControl
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public FilterView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// A single selectable tag whose callback lets the owning view model react to every check
    /// toggle.
    /// </summary>
    internal class TagItem : PropertyChangedBase
    {
        private bool _isChecked;
        private string _name;
        private Action _onIsCheckedChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="onIsCheckedChanged"></param>
        public TagItem(int id, string name, Action onIsCheckedChanged)
        {
            // Id is the tag's position in the tag list at the time the item was created.
            Id = id;
            _isChecked = false;
            _name = name;
            _onIsCheckedChanged = onIsCheckedChanged;
        }

        /// <summary>
        /// Tag id
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// True if tag is checked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                Set(ref _isChecked, value);
                // The callback runs after Set, so the view model reads the new value while walking
                // Tags. It runs even when the assigned value equals the old one, because the
                // result of Set is not checked.
                _onIsCheckedChanged.Invoke();
            }
        }

        /// <summary>
        /// Tag name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                Set(ref _name, value);
            }
        }
    }

    internal class FilterViewModel : PropertyChangedBase, IDataEventHandler
    {
        private enum EventId
        {
            kTagListEvent = 0,
        };
        /// <summary>
        /// Tags keeps the order of the TagList data, so Tags[i] corresponds to tagList[i].
        /// </summary>
        public ObservableCollection<TagItem> Tags { get; } = new ObservableCollection<TagItem>();

        private string _filterInfo = "No filter";
        private bool _showTagsFilter;
        private bool _enableFilter;
        private bool _isEnableFilterEnabled;

        private EventGroups.UiConfigurationEventGroup _uiConfigurationEventGroup;
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Receives the checked tag names, or an empty list when nothing is checked or EnableFilter
        /// is false.
        /// </summary>
        public event Action<List<string>>? OnApplyTagFilter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uiConfigurationEventGroup"></param>
        public FilterViewModel(EventGroups.UiConfigurationEventGroup uiConfigurationEventGroup)
        {
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _dataEventDispatcher = new DataEventDispatcher(this);
            // The subscription is made before the first build, so later list changes arrive as
            // kTagListEvent. The initial build reads the current Data directly.
            _uiConfigurationEventGroup.TagList.Subscribe(_dataEventDispatcher, (int)EventId.kTagListEvent);
            SetupTags();
        }

        private void SetupTags()
        {
            List<string> tagList = _uiConfigurationEventGroup.TagList.Data;
            // If the count differs, all items are recreated unchecked. If the count is equal, the
            // items are renamed in place and keep their check state by position. Example: [A, B]
            // with B checked becoming [A, C] leaves C checked, whereas becoming [A, B, C] rebuilds
            // all three unchecked.
            if (Tags.Count != tagList.Count)
                Tags.Clear();

            if (Tags.Count == 0)
            {
                int i = 0;
                foreach (string s in tagList)
                {
                    Tags.Add(new TagItem(i, s, OnIsTagsCheckedChange));
                    i++;
                }
            }
            else
            {
                for (int i = 0; i < Tags.Count; i++)
                {
                    Tags[i].Name = tagList[i];
                }
            }
        }

        /// <summary>
        /// Example: with A and C checked, filterString is [A, C], FilterInfo is "A, C" and
        /// IsEnableFilterEnabled is true. If EnableFilter is false, the listeners get [] instead.
        /// </summary>
        private void OnIsTagsCheckedChange()
        {
            List<string> filterString = new List<string>();
            StringBuilder builder = new StringBuilder();
            foreach (TagItem tagItem in Tags)
            {
                if (tagItem.IsChecked)
                {
                    filterString.Add(tagItem.Name);
                    if (builder.Length != 0)
                        builder.Append(", ");

                    builder.Append(tagItem.Name);
                }
            }
            if (filterString.Count == 0)
            {
                // The builder is still empty here because no name was appended.
                builder.Append("No filter");
                IsEnableFilterEnabled = false;
            }
            else
                IsEnableFilterEnabled = true;
            FilterInfo = builder.ToString();

            // The list is cleared only after FilterInfo is set, so the text still shows the
            // selection while the filter is switched off.
            if (!_enableFilter)
                filterString.Clear();

            OnApplyTagFilter?.Invoke(filterString);
        }

        /// <summary>
        /// Apply Tag filter
        /// </summary>
        public void ApplyFilter()
        {
            OnIsTagsCheckedChange();
        }

        /// <summary>
        /// EventDispatcher owner
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="dataEvent"></param>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kTagListEvent:
                    // Renames or a rebuild can change the checked names, so the filter is
                    // recomputed and raised again.
                    SetupTags();
                    OnIsTagsCheckedChange();
                    break;
            }
        }

        /// <summary>
        /// Show tags options
        /// </summary>
        public void OnShowTags()
        {
            ShowTagsFilter = !ShowTagsFilter;
        }

        /// <summary>
        /// Enable Filter
        /// </summary>
        public bool EnableFilter
        {
            get
            {
                return _enableFilter;
            }
            set
            {
                Set(ref _enableFilter, value);
                // Toggling the switch immediately re-raises OnApplyTagFilter with either the
                // checked names or an empty list.
                OnIsTagsCheckedChange();
            }
        }

        /// <summary>
        /// True if the enable filter is enabled, filter must be active
        /// </summary>
        public bool IsEnableFilterEnabled
        {
            get
            {
                return _isEnableFilterEnabled;
            }
            set
            {
                Set(ref _isEnableFilterEnabled, value);
            }
        }

        /// <summary>
        /// Show/Hide button text
        /// </summary>
        public string ShowTagsButtonText
        {
            get
            {
                if (_showTagsFilter)
                    return "Hide Tags Filter";
                else
                    return "Show Tags Filter";
            }
        }

        /// <summary>
        /// True if tags filter is visible
        /// </summary>
        public bool ShowTagsFilter
        {
            get
            {
                return _showTagsFilter;
            }
            set
            {
                Set(ref _showTagsFilter, value);
                // ShowTagsButtonText has no setter and is derived from _showTagsFilter, so it has
                // to be notified explicitly.
                NotifyOfPropertyChange(nameof(ShowTagsButtonText));
            }
        }

        /// <summary>
        /// Text info with current filter
        /// </summary>
        public string FilterInfo
        {
            get
            {
                return _filterInfo;
            }
            set
            {
                Set(ref _filterInfo, value);
            }
        }
    }
}
