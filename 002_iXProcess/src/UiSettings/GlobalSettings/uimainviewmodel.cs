/*
 * Empty view model; all behaviour comes from its ConductorEx base.
 */
using Caliburn.Micro;
using P1WindowsFoundation.Window;


namespace iXProcess.UiSettings.GlobalSettings
{
    class UiMainViewModel : ConductorEx<PropertyChangedBase>
    {
        public UiMainViewModel()
        {}
    }
}
