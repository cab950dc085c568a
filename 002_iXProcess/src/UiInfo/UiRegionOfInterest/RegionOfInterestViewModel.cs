/*
 * Wraps one area-of-interest polygon for display in a list. It builds a fixed info line from the
 * polygon, tracks two highlight flags and raises Delete, ShowOnMap and Highlighted events so an
 * owning list model can act on the map. The owner decides the final highlight: this item only
 * toggles IsHighlighted and reports it, while the Highlight flag, set from outside, switches the
 * brush.
 */
using Caliburn.Micro;
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using SolviZa;

namespace iXProcess.UiInfo.UiRegionOfInterest
{
    internal class RegionOfInterestViewModel : PropertyChangedBase
    {
        private bool _isHighlighted = false;
        private bool _highlight = false;
        private string _title = "";

        private Brush _currentBrush;

        private static readonly Brush _highlightBrush;
        private static readonly Brush _normalBrush;
        /// <summary>
        /// Brushes are read from application resources once per type, so Application.Current must
        /// hold both keys before the first instance is built; a resource that is not a
        /// SolidColorBrush gives null.
        /// </summary>
        static RegionOfInterestViewModel()
        {
            _highlightBrush = Application.Current.FindResource("SelectionBrush") as SolidColorBrush;
            _normalBrush = Application.Current.FindResource("FrameBrush") as SolidColorBrush;
        }

        public event Action<RegionOfInterestViewModel> Delete;
        public event Action<RegionOfInterestViewModel> Highlighted;
        public event Action<RegionOfInterestViewModel> ShowOnMap;
        

        public RegionOfInterestViewModel(GeoPolygon polygon)
        {
            double latValue = polygon.Extent.Center.Latitude.Degrees;
            double lonValue = polygon.Extent.Center.Longitude.Degrees;

            Title = $"Area of Interest";

            Polygon = polygon;

            StringBuilder sb = new();
            // Example: a center at 47.12345, 8.5 with five points gives "Center: 47.123, 8.500
            // Corners: 5".
            sb.Append($"Center: {latValue:F3}, {lonValue:F3}");
            sb.Append($"   Corners: {polygon.getPoints().Count}");
            Info = sb.ToString();

            CurrentBrush = _normalBrush;
        }

        public void OnDelete()
        {
            Delete?.Invoke(this);
        }

        public void OnShowOnMap()
        {
            ShowOnMap?.Invoke(this);
        }

        public void OnHighlight()
        {
            // The flag is flipped before the event is raised so handlers read the new state.
            IsHighlighted = !IsHighlighted;
            Highlighted?.Invoke(this);
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set => Set(ref _isHighlighted, value, nameof(IsHighlighted));
        }

        public bool Highlight
        {
            get => _highlight;
            set
            {
                // Set returns true only when the value changed, so the brush swaps only on a real
                // change.
                if (Set(ref _highlight, value, nameof(Highlight)))
                {
                    CurrentBrush = value ? _highlightBrush : _normalBrush;
                }
            }
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value, nameof(Title));
        }

        public string Info { get; }

        public GeoPolygon Polygon { get; }

        public Brush CurrentBrush
        {
            get => _currentBrush;
            set => Set(ref _currentBrush, value, nameof(CurrentBrush));
        }
    }
}
