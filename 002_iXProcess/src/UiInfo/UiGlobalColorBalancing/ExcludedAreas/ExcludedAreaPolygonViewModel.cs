/*
 * Wraps one excluded-area record for the UI, giving it a default name when none is set. The owner
 * acts on the area through the Delete, ShowOnMap and Highlight events, and deletion is raised only
 * after the user confirms a yes/no popup. The view model also handles the Enter key in a text box,
 * pushing the typed text to its binding source and moving focus away, and it filters typed
 * characters down to digits.
 */
using Caliburn.Micro;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ExcludedAreas;

class ExcludedAreaPolygonViewModel : PropertyChangedBase
{

    #region Custom Fields

    public event Action<ExcludedAreaPolygonViewModel> Delete;
    public event Action<ExcludedAreaPolygonViewModel> ShowOnMap;
    public event Action<ExcludedAreaPolygonViewModel> Highlight;

    #endregion

    #region Constructor

    public ExcludedAreaPolygonViewModel(Project.ExcludedAreaColorBalancing excludedArea)
    {
        // A null or empty name is replaced on the wrapped record itself, so the default name also
        // ends up in that record.
        if (excludedArea.Name == null || excludedArea.Name == string.Empty)
        {
            excludedArea.Name = "Excluded Area";
        }

        ExcludedArea = excludedArea;
    }

    #endregion

    #region Public Commands

    public void OnDelete()
    {
        // A name such as Roof is shown as "Roof" in quotes. An empty name leaves only a double
        // space in the sentence.
        string areaName = ExcludedArea.Name != "" ? "\"" + ExcludedArea.Name + "\"" : "";
        // Delete is raised only from the confirm callback, so cancelling leaves the area in place.
        PopupMessage.ShowYesNo(15, "Wait", "Are you sure you want to remove the " + areaName + " excluded area?", () => { Delete?.Invoke(this); }, null, null, true);
    }

    public void OnShowOneMap()
    {
        ShowOnMap?.Invoke(this);
    }
    public void OnHighlight()
    {
        Highlight?.Invoke(this);
        // Highlight handlers therefore still read the previous IsHighlighted value.
        IsHighlighted = !IsHighlighted; //must be done after Highlight() is invoked
    }

    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
        if (context.EventArgs is KeyEventArgs keyEventArgs && context.Source is TextBox textBox)
        {
            if (keyEventArgs.Key == Key.Enter)
            {
                var dp = TextBox.TextProperty;

                // The source is updated, and keyboard focus cleared, only when Text has a binding
                // expression.
                if (BindingOperations.GetBindingExpression(textBox, dp) is BindingExpression binding)
                {
                    binding.UpdateSource();
                    Keyboard.ClearFocus();
                }

                
                // The walk starts at the logical parent and then climbs visual parents. The first
                // focusable ancestor takes focus, which moves focus off the text box.
                for (DependencyObject parent = textBox.Parent; parent != null; parent = VisualTreeHelper.GetParent(parent))
                {
                    if (parent is UIElement element && element.Focusable)
                    {
                        element.Focus();
                        break;
                    }
                }
            }
        }
    }

    public void CheckText(object sender, EventArgs e)
    {
        if (e is TextCompositionEventArgs textComposition)
            textComposition.Handled = Regex.IsMatch(textComposition.Text, "[^0-9]+");  //REGEX: NUMBERS ONLY
    }

    #endregion

    #region Data

    public Project.ExcludedAreaColorBalancing ExcludedArea { get; }

    private bool _isHighlighted = false;
    public bool IsHighlighted
    {
        get { return _isHighlighted; }
        set
        {
            // Set raises a property-change notification so that bound views see the new highlight
            // state.
            Set(ref _isHighlighted, value);
        }
    }

    #endregion

}
