/*
 * One selectable settings group, identified by its description; SettingsViewModel listens to its
 * IsSelected notifications to keep the parent checkbox in step.
 */
using Caliburn.Micro;

namespace iXProcess.UiSettings.ImportExport
{
    class SettingsGroupViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Always replaced by the constructor argument, which goes through the notifying setter.
        /// </summary>
        private bool _isSelected = true;

        public SettingsGroupViewModel(string description, bool isSelected)
        {
            Description = description;
            IsSelected = isSelected;
        }

        public string Description { get; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set(ref _isSelected, value, nameof(IsSelected));
            }
        }
    }
}
