// Stands in for Caliburn.Micro's ViewModelBinder (WPF platform part): sets the view's DataContext and
// action target, hands the view to the view model, and applies the x:Name conventions (a name that
// matches a method attaches that action to the element's default event; a name that matches a
// property binds it).
using System.Reflection;
using System.Windows;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public static class ViewModelBinder
{
    public static void Bind(object viewModel, DependencyObject view, object context)
    {
        if (view is FrameworkElement element)
        {
            element.DataContext = viewModel;
            // The view model is the actions' target for the whole view, item templates included.
            Xaml.Action.SetTargetWithoutContext(element, viewModel);
            var type = viewModel.GetType();
            foreach (var named in NamedElements(element))
            {
                var method = type.GetMethod(named.Name, BindingFlags.Public | BindingFlags.Instance);
                if (method != null && Message.GetAttach(named) == null)
                {
                    Message.SetAttach(named, named.Name);
                    continue;
                }
                var property = type.GetProperty(named.Name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && !HasBinding(named))
                    ConventionManager.BindProperty(named, property);
            }
        }
        if (viewModel is IViewAware aware)
            aware.AttachView(view, context);
    }

    private static bool HasBinding(FrameworkElement element)
    {
        var bindable = ConventionManager.GetBindableProperty(element);
        return bindable != null && (System.Windows.Data.BindingOperations.IsDataBound(element, bindable) || element.ReadLocalValue(bindable) != DependencyProperty.UnsetValue);
    }

    /// <summary>Named elements of the view, not descending into other views (user controls with their own model).</summary>
    public static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
    {
        var queue = new Queue<DependencyObject>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (current is FrameworkElement fe && !ReferenceEquals(fe, root) && !string.IsNullOrEmpty(fe.Name))
                yield return fe;
            if (current is FrameworkElement nested && !ReferenceEquals(nested, root) && View.GetModel(nested) != null)
                continue;
            foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                queue.Enqueue(child);
        }
    }
}
