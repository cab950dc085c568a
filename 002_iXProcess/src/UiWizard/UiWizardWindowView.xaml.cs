/*
 * Code-behind for the wizard window; its constructor only builds the XAML-declared element tree.
 */
using P1WindowsFoundation.UiCommon;
using RestoreWindowPlace;
using System.Windows;

namespace iXProcess.UiWizard
{
    public partial class UiWizardWindowView : Window
    {
        public UiWizardWindowView()
        {
            InitializeComponent();
        }
    }
}
