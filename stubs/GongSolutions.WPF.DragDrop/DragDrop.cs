// Stands in for GongSolutions.Wpf.DragDrop (gong-wpf-dragdrop): drag an item out of an items control
// marked IsDragSource, drop it on an element marked IsDropTarget; the DropHandler decides (DragOver) and acts (Drop).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop;

public interface IDropTarget
{
    void DragOver(IDropInfo dropInfo);
    void Drop(IDropInfo dropInfo);
}

public interface IDropInfo
{
    object Data { get; }
    object TargetItem { get; }
    UIElement VisualTarget { get; }
    DragDropEffects Effects { get; set; }
    Type DropTargetAdorner { get; set; }
}

public static class DropTargetAdorners
{
    public static Type Highlight => typeof(object);
    public static Type Insert => typeof(DropTargetAdorners);
}

public class DropInfo : IDropInfo
{
    public object Data { get; init; }
    public object TargetItem { get; init; }
    public UIElement VisualTarget { get; init; }
    public DragDropEffects Effects { get; set; } = DragDropEffects.None;
    public Type DropTargetAdorner { get; set; }
}

public static class DragDrop
{
    private const string Format = "GongSolutions.Wpf.DragDrop";

    public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
        "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
    public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
        "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
    public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
        "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

    public static bool GetIsDragSource(DependencyObject d) => (bool)d.GetValue(IsDragSourceProperty);
    public static void SetIsDragSource(DependencyObject d, bool value) => d.SetValue(IsDragSourceProperty, value);
    public static bool GetIsDropTarget(DependencyObject d) => (bool)d.GetValue(IsDropTargetProperty);
    public static void SetIsDropTarget(DependencyObject d, bool value) => d.SetValue(IsDropTargetProperty, value);
    public static IDropTarget GetDropHandler(DependencyObject d) => (IDropTarget)d.GetValue(DropHandlerProperty);
    public static void SetDropHandler(DependencyObject d, IDropTarget value) => d.SetValue(DropHandlerProperty, value);

    private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Handlers are never removed, so setting IsDragSource back to false keeps dragging on,
        // unlike the library, which unregisters them.
        if (d is UIElement element && (bool)e.NewValue)
            element.PreviewMouseMove += (sender, args) =>
            {
                // Any move with the left button down starts a drag at once; the library first
                // waits until the pointer has passed the system drag distance.
                if (args.LeftButton != MouseButtonState.Pressed) return;
                var item = ItemUnder(element, args.OriginalSource as DependencyObject);
                if (item != null)
                    System.Windows.DragDrop.DoDragDrop(element, new DataObject(Format, item), DragDropEffects.Move | DragDropEffects.Copy);
            };
    }

    private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element || !(bool)e.NewValue) return;
        element.AllowDrop = true;
        element.PreviewDragOver += (_, args) =>
        {
            args.Effects = Handle(element, args, drop: false);
            args.Handled = true;
        };
        element.PreviewDrop += (_, args) =>
        {
            Handle(element, args, drop: true);
            args.Handled = true;
        };
    }

    private static DragDropEffects Handle(UIElement element, DragEventArgs args, bool drop)
    {
        // Without a DropHandler this stub tries a DataContext that implements IDropTarget and
        // otherwise refuses the drop; the library uses its default drop handler instead.
        var handler = GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget;
        if (handler == null) return DragDropEffects.None;
        var info = new DropInfo
        {
            Data = args.Data.GetDataPresent(Format) ? args.Data.GetData(Format) : args.Data,
            TargetItem = ItemUnder(element, args.OriginalSource as DependencyObject),
            VisualTarget = element
        };
        handler.DragOver(info);
        if (drop && info.Effects != DragDropEffects.None)
            handler.Drop(info);
        return info.Effects;
    }

    /// <summary>The data of the item container under the given element, inside the items control.</summary>
    private static object ItemUnder(UIElement owner, DependencyObject hit)
    {
        if (owner is not ItemsControl items) return null;
        for (var d = hit; d != null && !ReferenceEquals(d, owner); d = d is Visual ? VisualTreeHelper.GetParent(d) : null)
        {
            var item = items.ItemContainerGenerator.ItemFromContainer(d);
            if (item != DependencyProperty.UnsetValue) return item;
        }
        return null;
    }
}
