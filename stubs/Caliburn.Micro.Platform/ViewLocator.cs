// Stands in for Caliburn.Micro's ViewLocator (WPF platform part): "...ViewModel" type names map to "...View".
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public static class ViewLocator
{
    public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
    {
        if (modelType == null) return null;
        var name = modelType.FullName ?? modelType.Name;
        var tick = name.IndexOf('`');
        if (tick >= 0) name = name.Substring(0, tick);
        if (!name.EndsWith("ViewModel")) return null;
        var viewName = name.Substring(0, name.Length - "ViewModel".Length) + "View";
        // With context "Detail", "App.ShellViewModel" maps here to "App.ShellView.Detail", while
        // Caliburn replaces the View suffix and gives "App.Shell.Detail".
        if (context != null) viewName += "." + context;
        foreach (var assembly in AssemblySource.Instance.Concat(new[] { modelType.Assembly }).Distinct())
        {
            var found = assembly.GetType(viewName, false, true);
            if (found != null) return found;
        }
        return null;
    };

    public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
    {
        if (model is IViewAware aware && aware.GetView(context) is FrameworkElement existing && existing is not Window && existing.Parent == null)
            return existing;
        var viewType = LocateTypeForModelType(model.GetType(), displayLocation, context);
        if (viewType == null)
            return new TextBlock { Text = "Cannot find view for " + model.GetType() };
        return (UIElement)Activator.CreateInstance(viewType);
    }
}
