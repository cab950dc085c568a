// Stands in for Caliburn.Micro's ConventionManager (WPF platform part): the property that an
// x:Name-bound element shows by default, the hook that sets a binding's update trigger, and the
// default item template (each item shown through its own view).
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public static class ConventionManager
{
    public static Action<DependencyProperty, DependencyObject, Binding, PropertyInfo> ApplyUpdateSourceTrigger =
        (bindableProperty, element, binding, info) => binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

    /// <summary>The default bound property of an element type, most specific type first.</summary>
    public static DependencyProperty GetBindableProperty(DependencyObject element) => element switch
    {
        TextBox => TextBox.TextProperty,
        PasswordBox => null,
        TextBlock => TextBlock.TextProperty,
        ToggleButton => ToggleButton.IsCheckedProperty,
        ButtonBase => null,
        Selector => ItemsControl.ItemsSourceProperty,
        ItemsControl => ItemsControl.ItemsSourceProperty,
        RangeBase => RangeBase.ValueProperty,
        Image => Image.SourceProperty,
        ContentControl => View.ModelProperty,
        FrameworkElement => UIElement.VisibilityProperty,
        _ => null
    };

    /// <summary>Items without a template of their own are shown through their located views, except strings and values.</summary>
    public static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
    {
        if (itemsControl.ItemTemplate != null || itemsControl.ItemTemplateSelector != null || !string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            return;
        var itemType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : null;
        if (itemType != null && (itemType.IsValueType || itemType == typeof(string)))
            return;
        var host = new FrameworkElementFactory(typeof(ContentControl));
        host.SetBinding(View.ModelProperty, new Binding());
        host.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        // This stub uses this template for every ItemsControl, while Caliburn gives a TabControl
        // its own convention, with each item's view as the tab content and its DisplayName as the
        // header.
        itemsControl.ItemTemplate = new DataTemplate { VisualTree = host };
    }

    public static void BindProperty(FrameworkElement element, PropertyInfo property)
    {
        var bindable = GetBindableProperty(element);
        if (bindable == null) return;
        if (bindable == View.ModelProperty && (property.PropertyType == typeof(string) || property.PropertyType.IsValueType))
            bindable = ContentControl.ContentProperty;
        var binding = new Binding(property.Name)
        {
            Mode = property.CanWrite && property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay
        };
        if (bindable == UIElement.VisibilityProperty)
        {
            // This stub leaves a non-bool property unbound, while Caliburn binds it to Visibility
            // anyway and adds the converter only for bool.
            if (property.PropertyType != typeof(bool)) return;
            binding.Converter = new BooleanToVisibilityConverter();
            binding.Mode = BindingMode.OneWay;
        }
        ApplyUpdateSourceTrigger(bindable, element, binding, property);
        BindingOperations.SetBinding(element, bindable, binding);
        if (element is ItemsControl itemsControl && bindable == ItemsControl.ItemsSourceProperty)
            ApplyItemTemplate(itemsControl, property);

        if (element is Selector selector)
        {
            // "Items" pairs with "SelectedItem" or "ActiveItem" on the same view model.
            var owner = property.DeclaringType;
            var single = property.Name.EndsWith("ies") ? property.Name[..^3] + "y" : property.Name.TrimEnd('s');
            foreach (var candidate in new[] { "Selected" + single, "Active" + single, "Current" + single })
            {
                if (owner?.GetProperty(candidate) == null) continue;
                var selected = new Binding(candidate) { Mode = BindingMode.TwoWay };
                ApplyUpdateSourceTrigger(Selector.SelectedItemProperty, element, selected, owner.GetProperty(candidate));
                BindingOperations.SetBinding(element, Selector.SelectedItemProperty, selected);
                break;
            }
        }
    }
}
