/*
 * Code-behind for the images-at-point dialog; its constructor only loads the XAML content.
 */
namespace iXProcess.UiMap.Dialogs
{
    public partial class ImagesOfPointView
    {
        public ImagesOfPointView()
        {
            InitializeComponent();
        }
    }
}
