namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepProcessingView.xaml
/// </summary>
public partial class WizardStepProcessingView : UserControl
{
    public WizardStepProcessingView()
    {
        InitializeComponent();
    }
}
