namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepAdjustmentsView.xaml
/// </summary>
public partial class WizardStepAdjustmentsView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="WizardStepAdjustmentsView" /> class.</summary>
    public WizardStepAdjustmentsView()
    {
        // Loads the XAML that names the Adjustments button, so Caliburn binds it to the matching
        // method.
        InitializeComponent();
    }
}
