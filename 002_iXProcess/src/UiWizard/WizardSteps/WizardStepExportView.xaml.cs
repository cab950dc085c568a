namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepExportView.xaml
/// </summary>
public partial class WizardStepExportView : UserControl
{
    public WizardStepExportView()
    {
        InitializeComponent();
    }
}
