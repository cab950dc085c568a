namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepDuplicatesView.xaml
/// </summary>
public partial class WizardStepDuplicatesView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="WizardStepDuplicatesView" /> class.</summary>
    public WizardStepDuplicatesView()
    {
        // Loads the XAML naming the Requirements, Duplicates and Lines buttons for Caliburn
        // binding.
        InitializeComponent();
    }
}
