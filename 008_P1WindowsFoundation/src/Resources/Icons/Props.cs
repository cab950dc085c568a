using System.Windows.Controls;
using System.Windows.Media;

namespace P1WindowsFoundation.Resources.Icons
{
    /// <summary>
    /// Recolours vector icons: an Image gets a clone of its drawing whose shapes take the brushes of
    /// a BrushCollection in turn (first shape the first brush, and so on), so the shared source stays unchanged.
    /// </summary>
    public static class Props
    {
        public static void SetBrushesToClonedImageSource(Image image, ImageSource source, BrushCollection brushes)
        {
            if (source is not DrawingImage drawingImage || brushes == null)
            {
                image.Source = source;
                return;
            }

            var clone = drawingImage.CloneCurrentValue();
            int index = 0;
            ApplyBrushes(clone.Drawing, brushes, ref index);
            image.Source = clone;
        }

        private static void ApplyBrushes(Drawing drawing, BrushCollection brushes, ref int index)
        {
            switch (drawing)
            {
                case DrawingGroup group:
                    foreach (var child in group.Children)
                        ApplyBrushes(child, brushes, ref index);
                    break;
                case GeometryDrawing geometry when index < brushes.Count:
                    geometry.Brush = brushes[index++];
                    break;
            }
        }
    }
}
