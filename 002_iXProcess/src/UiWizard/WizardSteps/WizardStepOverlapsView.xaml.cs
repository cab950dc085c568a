namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepOverlapsView.xaml
/// </summary>
public partial class WizardStepOverlapsView : UserControl
{
    public WizardStepOverlapsView()
    {
        InitializeComponent();
    }
}
