namespace iXProcess.UiWizard.WizardSteps;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for WizardStepCheckImagesView.xaml
/// </summary>
public partial class WizardStepCheckImagesView : UserControl
{
    /// <summary>Initializes a new instance of the <see cref="WizardStepCheckImagesView" /> class.</summary>
    public WizardStepCheckImagesView()
    {
        // Loads the XAML whose button names Caliburn binds to the check, exclude and include
        // methods.
        InitializeComponent();
    }
}
