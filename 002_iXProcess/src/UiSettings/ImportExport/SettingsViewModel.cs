/*
 * Tri-state parent checkbox over a list of settings groups. Setting the parent to true or false
 * pushes that value into every group, and any change to a group recomputes the parent as true,
 * false, or null when the groups are mixed. Two flags keep the two directions from feeding back
 * into each other while one update is running. Groups must be added through Add so that their
 * changes are observed.
 */
using Caliburn.Micro;
using System.ComponentModel;
using System.Linq;

namespace iXProcess.UiSettings.ImportExport
{
    class SettingsViewModel : PropertyChangedBase
    {
        public BindableCollection<SettingsGroupViewModel> Groups {  get; }
            = new BindableCollection<SettingsGroupViewModel>();

        private bool _isUpdatingFromSetting;

        private bool _isUpdatingFromGroups;

        private bool? _isSelected = true;

        public SettingsViewModel(string description)
        {
            Description = description;
        }

        public void Add(SettingsGroupViewModel group)
        {
            Groups.Add(group);
            // Without this subscription, changing a group would leave the parent state stale.
            group.PropertyChanged += OnGroupPropertyChanged;
        }

        private void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isUpdatingFromSetting
                || e.PropertyName != nameof(SettingsGroupViewModel.IsSelected))
            {
                return;
            }

            UpdateGroupSelectionFromGroups();
        }

        private void UpdateGroupSelectionFromGroups()
        {
            _isUpdatingFromGroups = true;

            // An empty group list counts as unchecked.
            if (Groups.Count == 0 || Groups.All(item => !item.IsSelected))
            {
                IsSelected = false;
            }
            else if (Groups.All(item => item.IsSelected))
            {
                IsSelected = true;
            }
            else
            {
                IsSelected = null;
            }

            _isUpdatingFromGroups = false;
        }

        public string Description { get; }

        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                var targetValue = value;

                // A null set from outside, such as a three-state checkbox moving to its third
                // state, becomes the opposite of the current value with null treated as false:
                // mixed or false gives true, and true gives false. Only the groups-driven path
                // stores null.
                if (!_isUpdatingFromGroups && value == null)
                {
                    targetValue = !_isSelected.GetValueOrDefault();
                }

                // Stops when nothing changed or when the change came from the groups, so that a
                // recomputed parent does not write back into the groups.
                if (!Set(ref _isSelected, targetValue, nameof(IsSelected)) || _isUpdatingFromGroups)
                {
                    return;
                }

                if (targetValue == null)
                {
                    return;
                }

                var selectionValue = targetValue.Value;

                // Without this flag, each group change inside the loop would recompute the parent
                // and could set it to null after the first group.
                _isUpdatingFromSetting = true;
                foreach (var group in Groups)
                {
                    group.IsSelected = selectionValue;
                }
                _isUpdatingFromSetting = false;
            }
        }
    }
}
