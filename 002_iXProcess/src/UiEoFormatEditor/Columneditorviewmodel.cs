/*
 * Declares an empty Caliburn.Micro view model with no state or behavior of its own.
 */
using Caliburn.Micro;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using System.Windows.Ink;

namespace iXProcess.UiEoFormatEditor
{
    internal class ColumnEditorViewModel : PropertyChangedBase
    {
        public ColumnEditorViewModel()
        {

        }
    }

}
