/*
 * Plain holder pairing a header text with a closable view model as its content and a checked flag,
 * deriving from PropertyChangedBase.
 */
using Caliburn.Micro;
using P1WindowsFoundation.Window;

namespace iXProcess.UiMainWindow
{
    internal class settingItem: PropertyChangedBase
    {
        public settingItem() 
        {
        }
        public string Header { get; set; }
        public ClosableViewModel Content { get; set; }
        public bool isChecked { get; set; }
    }
}
