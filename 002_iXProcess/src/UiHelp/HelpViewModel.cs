/*
 * Holds help text for binding; the setter uses Caliburn.Micro's Set, which announces a change only
 * when the value differs.
 */
using Caliburn.Micro;

namespace iXProcess.UiHelp
{
    internal class HelpViewModel : PropertyChangedBase
    {
        string _helpText;

        public HelpViewModel(string helpText)
        {
            _helpText = helpText;
        }

        public string HelpText
        {
            get { return _helpText; }
            set { Set(ref _helpText, value); }
        }
    }
}
