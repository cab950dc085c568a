/*
 * A WPF user control whose code-behind only builds its content from the XAML markup when it is
 * constructed.
 */
namespace iXProcess.UiImageInspector
{
    using Emgu.CV;
    using Emgu.CV.CvEnum;
    using Emgu.CV.Structure;
    using System.Windows;
    using System.Windows.Controls;
    using Point = System.Windows.Point;

    public partial class ImageView : UserControl
    {
        #region Constructors

        public ImageView()
        {
            // Must run first, because the child elements named in XAML stay null until it does.
            this.InitializeComponent();
        }

        #endregion Constructors
    }
}
