// Stands in for Caliburn.Micro's XamlPlatformProvider (WPF platform part): UI-thread calls go to the
// dispatcher, and a view model's TryCloseAsync closes the window that shows it.
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro;

public class XamlPlatformProvider : IPlatformProvider
{
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    public bool InDesignMode => false;

    public bool PropertyChangeNotificationsOnUIThread => true;

    public void BeginOnUIThread(System.Action action) => _dispatcher.BeginInvoke(action);

    public Task OnUIThreadAsync(Func<Task> action) => _dispatcher.InvokeAsync(action).Task.Unwrap();

    public void OnUIThread(System.Action action)
    {
        if (_dispatcher.CheckAccess()) action();
        else _dispatcher.Invoke(action);
    }

    public object GetFirstNonGeneratedView(object view) => view;

    public void ExecuteOnFirstLoad(object view, Action<object> handler)
    {
        if (view is not FrameworkElement element) return;
        if (element.IsLoaded) handler(view);
        else element.Loaded += (_, _) => handler(view);
    }

    public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
    {
        if (view is FrameworkElement element)
            element.LayoutUpdated += (_, _) => handler(view);
    }

    public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) => _ =>
    {
        foreach (var view in views)
        {
            var window = view as Window ?? (view as DependencyObject is { } d ? Window.GetWindow(d) : null);
            if (window == null) continue;
            try
            {
                // Setting the result closes a window shown as a dialog; other windows throw here.
                if (dialogResult == null) throw new InvalidOperationException();
                window.DialogResult = dialogResult;
            }
            catch (InvalidOperationException)
            {
                window.Close();
            }
            break;
        }
        return Task.CompletedTask;
    };
}
