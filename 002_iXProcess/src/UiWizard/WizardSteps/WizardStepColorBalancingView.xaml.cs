namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepColorBalancingView.xaml
/// </summary>
public partial class WizardStepColorBalancingView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="WizardStepColorBalancingView" /> class.</summary>
    public WizardStepColorBalancingView()
    {
        // Loads the XAML that names the Color Balancing button for Caliburn binding.
        InitializeComponent();
    }
}
