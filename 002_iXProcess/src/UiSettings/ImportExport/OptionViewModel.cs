/*
 * Bindable option row with a fixed name and description and a change-notifying enabled flag; the
 * description row is shown unless the description is exactly the empty string.
 */
using Caliburn.Micro;

namespace iXProcess.UiSettings.ImportExport
{
    class OptionViewModel : PropertyChangedBase
    {
        private bool _isEnabled;

        public OptionViewModel(string name, string description, bool value)
        {
            OptionName = name;
            Description = description;
            IsEnabled = value;
        }

        public string OptionName { get; private set; }

        public string Description { get; private set; }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                Set(ref _isEnabled, value, nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Computed on each read and never raises a change notification, because Description cannot
        /// change after construction.
        /// </summary>
        public bool DescriptionRowIsVisible
        {
            get
            {
                return Description != "";
            }
        }

    }
}
