// Stands in for Caliburn.Micro's Message.Attach, Action.TargetWithoutContext and ActionExecutionContext
// (WPF platform part). Parses "[Event E] = [Action M(args)]; ..." or the short form "M(args)" (default
// event), and calls the public method M on the target: as in Caliburn, the first
// Action.TargetWithoutContext up the tree (a bound view's root carries its view model) that has M
// with that many parameters, else the DataContext.
// Arguments: $source, $eventArgs, $executionContext, $dataContext, $this, or a literal.
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Caliburn.Micro
{
public class ActionExecutionContext
{
    public FrameworkElement Source { get; set; }
    public object EventArgs { get; set; }
    public object Target { get; set; }
    public MethodInfo Method { get; set; }
    public DependencyObject View { get; set; }
}

}

// The attached properties live in their own namespace (mapped to the same XAML URIs), so that C#
// files importing Caliburn.Micro keep System.Action unambiguous.
namespace Caliburn.Micro.Xaml
{
public static class Action
{
    public static readonly DependencyProperty TargetWithoutContextProperty = DependencyProperty.RegisterAttached(
        "TargetWithoutContext", typeof(object), typeof(Action), new PropertyMetadata(null));

    public static void SetTargetWithoutContext(DependencyObject d, object target) => d.SetValue(TargetWithoutContextProperty, target);
    public static object GetTargetWithoutContext(DependencyObject d) => d.GetValue(TargetWithoutContextProperty);
}

public static class Message
{
    private static readonly Regex Full = new(@"\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+([^\]]+)\]");

    public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
        "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

    public static void SetAttach(DependencyObject d, string text) => d.SetValue(AttachProperty, text);
    public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

    private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not string text || d is not FrameworkElement element) return;
        foreach (var part in text.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            var match = Full.Match(part);
            var eventName = match.Success ? match.Groups[1].Value : DefaultEvent(element);
            var action = (match.Success ? match.Groups[2].Value : part).Trim();
            var eventInfo = element.GetType().GetEvent(eventName);
            if (eventInfo == null) continue;
            var handler = new Handler(element, action);
            var invoke = typeof(Handler).GetMethod(nameof(Handler.OnEvent));
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType!, handler, invoke!));
        }
    }

    private static string DefaultEvent(FrameworkElement element) => element switch
    {
        ButtonBase => "Click",
        MenuItem => "Click",
        TextBox => "TextChanged",
        Selector => "SelectionChanged",
        _ => "MouseLeftButtonUp"
    };

    private sealed class Handler(FrameworkElement source, string action)
    {
        public void OnEvent(object sender, EventArgs eventArgs)
        {
            var open = action.IndexOf('(');
            var name = open < 0 ? action : action.Substring(0, open).Trim();
            var args = open < 0 ? Array.Empty<string>()
                : action.Substring(open + 1, action.LastIndexOf(')') - open - 1).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var target = FindTarget(source, name, args.Length);
            var method = Method(target, name, args.Length);
            if (method == null) return;

            var context = new ActionExecutionContext { Source = source, EventArgs = eventArgs, Target = target, Method = method, View = source };
            var parameters = method.GetParameters();
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = Resolve(args[i], context, parameters[i].ParameterType);
            var guard = target.GetType().GetProperty("Can" + name);
            if (guard?.GetValue(target) is false) return;
            method.Invoke(target, values);
        }

        private static MethodInfo Method(object target, string name, int arity) => target?.GetType()
            .GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arity);

        /// <summary>Walks up the visual tree (the logical one where it ends, as out of a popup); a context
        /// menu goes on at its placement target.</summary>
        private static object FindTarget(FrameworkElement element, string name, int arity)
        {
            for (DependencyObject d = element; d != null; d = d is ContextMenu menu ? menu.PlacementTarget
                     : (d is Visual ? VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d))
                if (Action.GetTargetWithoutContext(d) is { } target && Method(target, name, arity) != null)
                    return target;
            return element.DataContext;
        }

        private static object Resolve(string arg, ActionExecutionContext context, Type type)
        {
            switch (arg.ToLowerInvariant())
            {
                case "$source": return context.Source;
                case "$eventargs": return context.EventArgs;
                case "$executioncontext": return context;
                case "$datacontext": return context.Source.DataContext;
                case "$this": return context.Source;
            }
            var literal = arg.Trim('\'', '"');
            if (type == typeof(string) || type == typeof(object)) return literal;
            return Convert.ChangeType(literal, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
}
