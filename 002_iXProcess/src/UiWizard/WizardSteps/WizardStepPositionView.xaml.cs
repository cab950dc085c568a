namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepPositionView.xaml
/// </summary>
public partial class WizardStepPositionView : UserControl
{
    public WizardStepPositionView()
    {
        InitializeComponent();
    }
}
