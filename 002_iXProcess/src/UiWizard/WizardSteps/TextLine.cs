/*
 * Holds one text string with an integer colour; its setters raise no change notifications.
 */
using Caliburn.Micro;

namespace iXProcess.UiWizard.WizardSteps
{
    class TextLine : PropertyChangedBase
    {
        public TextLine()
        {

        }

        public string TheText { get; set; }

        public int TheColour { get; set; }
    }
}
