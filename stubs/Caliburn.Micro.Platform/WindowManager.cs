// Stands in for Caliburn.Micro's IWindowManager/WindowManager (WPF platform part):
// finds the view of a view model, wraps it in a Window when needed, binds and activates it.
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro;

public interface IWindowManager
{
    Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
}

public class WindowManager : IWindowManager
{
    public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, false, context, settings);
        window.Show();
    }

    public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, true, context, settings);
        return window.ShowDialog();
    }

    protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
    {
        var view = ViewLocator.LocateForModel(rootModel, null, context);
        var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
        // The window is what the view model sees as its view (OnViewAttached gets the Window).
        ViewModelBinder.Bind(rootModel, window, context);
        if (window.Title == string.Empty && rootModel is IHaveDisplayName named && BindingOperations.GetBindingExpression(window, Window.TitleProperty) == null)
            window.Title = named.DisplayName;
        // As in Caliburn, a view that is itself a Window gets the active window as owner only when
        // shown as a dialog; an owned window closes with its owner (the welcome screen closes after
        // showing the main window).
        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        if (owner != null && !ReferenceEquals(owner, window) && (isDialog || view is not Window))
            window.Owner = owner;
        if (settings != null)
            foreach (var pair in settings)
                window.GetType().GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance)?.SetValue(window, pair.Value);

        if (rootModel is IActivate activate)
            await activate.ActivateAsync();
        // As in Caliburn, a view model deactivated with close closes its window, past the guard and
        // without a second deactivation; whichever side starts the close sets closing first.
        var closing = false;
        if (rootModel is IDeactivate deactivate)
        {
            window.Closed += async (_, _) =>
            {
                if (closing) return;
                closing = true;
                await deactivate.DeactivateAsync(true);
            };
            deactivate.Deactivated += (_, e) =>
            {
                if (e.WasClosed && !closing)
                {
                    closing = true;
                    window.Close();
                }
                return Task.CompletedTask;
            };
        }
        if (rootModel is IGuardClose guard)
        {
            // The close is held back until the view model's guard agrees, then done again once the
            // Closing event has unwound (WPF refuses a Close during Closing). As in Caliburn, a dialog
            // closes again with the result it was closing with, which the cancelled close cleared.
            var approved = false;
            window.Closing += async (_, e) =>
            {
                if (approved || closing) return;
                var dialogResult = window.DialogResult;
                e.Cancel = true;
                await Task.Yield();
                if (!await guard.CanCloseAsync()) return;
                approved = true;
                if (dialogResult == null) window.Close();
                else window.DialogResult = dialogResult;
            };
        }
        return window;
    }
}
