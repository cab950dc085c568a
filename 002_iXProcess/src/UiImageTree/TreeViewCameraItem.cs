/*
 * A bindable camera row in the image tree. Its colours, stroke, names and visibility flag are
 * plain auto-properties that raise no change events when assigned. Callers set them and then call
 * NotifyAll for the appearance properties, or NotifyName or NotifyGeographicalName for the labels,
 * to refresh the bound view.
 */
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using VelvaTo.CameraSystem;

namespace iXProcess.UiImageTree
{
    internal class TreeViewCameraItem : PropertyChangedBase
    {
        public SolidColorBrush BackgroundColor { get; set; }
        public SolidColorBrush StrokeColor { get; set; }
        public SolidColorBrush TextColor { get; set; }
        public string Name { get; set; }
        public string GeographicalName { get; set; }
        public bool ShowCamera { get; set; }
        public Thickness StrokeThickness { get; set; } = new Thickness(1);
        public CameraConfiguration CameraConfiguration { get; set; }
        public void NotifyAll()
        {
            NotifyOfPropertyChange(() => StrokeColor);
            NotifyOfPropertyChange(() => BackgroundColor);
            NotifyOfPropertyChange(() => ShowCamera);
            NotifyOfPropertyChange(() => StrokeThickness);
            NotifyOfPropertyChange(() => TextColor);
        }
        public void NotifyName()
        {
            NotifyOfPropertyChange(() => Name);
        }
        public void NotifyGeographicalName()
        {
            NotifyOfPropertyChange(() => GeographicalName);
        }
    }
}
