namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepEliminateImagesView.xaml
/// </summary>
public partial class WizardStepEliminateImagesView : UserControl
{
    public WizardStepEliminateImagesView()
    {
        InitializeComponent();
    }
}
