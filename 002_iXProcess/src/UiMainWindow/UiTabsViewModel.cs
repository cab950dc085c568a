/*
 * Tab conductor that adds no behaviour to its ConductorEx base.
 */
using Caliburn.Micro;

using P1WindowsFoundation;
using P1WindowsFoundation.Window;
using P1License;

using iXProcess.UiInfo;

namespace iXProcess.UiMainWindow
{
	internal class UiTabsViewModel : ConductorEx<PropertyChangedBase>
	{
		public UiTabsViewModel()
		{
		}
	}
}
