// Stands in for Caliburn.Micro's IWindowManager/WindowManager (WPF platform part):
// finds the view of a view model, wraps it in a Window when needed, binds and activates it.
using System.Reflection;
using System.Windows;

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
        ViewModelBinder.Bind(rootModel, view, context);
        var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight, DataContext = rootModel };
        if (window.Title == string.Empty && rootModel is IHaveDisplayName named)
            window.Title = named.DisplayName;
        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        if (owner != null && !ReferenceEquals(owner, window))
            window.Owner = owner;
        if (settings != null)
            foreach (var pair in settings)
                window.GetType().GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance)?.SetValue(window, pair.Value);

        if (rootModel is IActivate activate)
            await activate.ActivateAsync();
        if (rootModel is IDeactivate deactivate)
            window.Closed += async (_, _) => await deactivate.DeactivateAsync(true);
        if (rootModel is IGuardClose guard)
            window.Closing += (_, e) =>
            {
                if (window.Tag is "closing-approved") return;
                e.Cancel = true;
                guard.CanCloseAsync().ContinueWith(t =>
                {
                    if (!t.Result) return;
                    window.Tag = "closing-approved";
                    window.Close();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            };
        return window;
    }
}
