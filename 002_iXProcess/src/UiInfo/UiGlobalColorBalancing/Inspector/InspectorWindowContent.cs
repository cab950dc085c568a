/*
 * Base content for the inspector window, whose key hook does nothing unless overridden.
 */
using System.Windows.Input;
using Caliburn.Micro;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

internal class InspectorWindowContent : PropertyChangedBase
{
  public virtual void OnPreviewKeyDown(object? sender, KeyEventArgs args)
  {
    // Nothing to be done here
  }
}
