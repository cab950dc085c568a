// Stands in for Caliburn.Micro's View.Model attached property (WPF platform part): locates the view of
// the model, binds it and shows it as the content of the host.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro.Xaml;

public static class View
{
    public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
        "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

    public static void SetModel(DependencyObject d, object model) => d.SetValue(ModelProperty, model);
    public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

    private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ContentControl host) return;
        if (e.NewValue == null)
        {
            host.Content = null;
            return;
        }
        var view = ViewLocator.LocateForModel(e.NewValue, host, null);
        ViewModelBinder.Bind(e.NewValue, view, null);
        host.Content = view;
    }
}
