namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepRequirementView.xaml
/// </summary>
public partial class WizardStepRequirementView : UserControl
{
    public WizardStepRequirementView()
    {
        InitializeComponent();
    }
}
