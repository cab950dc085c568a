using System.Windows;
using P1WindowsFoundation.UiCommon.Enums;

namespace P1WindowsFoundation.UiCommon.Enums
{
    /// <summary>The shape a styled button takes.</summary>
    public enum ButtonType
    {
        Square
    }
}

namespace P1WindowsFoundation.UiCommon
{
    /// <summary>
    /// Attached settings that views put on controls for their styles to read: the button shape
    /// and the corner radius.
    /// </summary>
    public static class UiProperties
    {
        public static readonly DependencyProperty TypeProperty = DependencyProperty.RegisterAttached(
            "Type", typeof(ButtonType), typeof(UiProperties), new FrameworkPropertyMetadata(ButtonType.Square, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(UiProperties), new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsRender));

        public static ButtonType GetType(DependencyObject d) => (ButtonType)d.GetValue(TypeProperty);
        public static void SetType(DependencyObject d, ButtonType value) => d.SetValue(TypeProperty, value);
        public static CornerRadius GetCornerRadius(DependencyObject d) => (CornerRadius)d.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(DependencyObject d, CornerRadius value) => d.SetValue(CornerRadiusProperty, value);
    }
}
