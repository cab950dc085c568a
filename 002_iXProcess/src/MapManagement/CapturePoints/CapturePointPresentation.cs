using System.Collections.Generic;
using System.Linq;
using iXProcess.Project;
using SolviZa;

namespace iXProcess.MapManagement.CapturePoints
{
    /// <summary>
    /// Defines the presentation that displays the image footprints of a capture point
    /// for a single property that selects the footprint mode.
    /// </summary>
    internal class CapturePointPresentation : BasicPresentation
    {
        #region Private data

        private static Color _clrOutlineRgb = new(0, 0, 255);
        private static Color _clrOutlineRgbBlocked = new(255, 0, 0);
        private static Color _clrOutlineNir = new(64, 64, 64);
        private static Color _clrOutlineNirBlocked = new(128, 64, 64);
        private static Color _clrOutlineFocused = new(255, 127, 0);
        /// <summary>
        /// The fourth component is passed as alpha, so the halo under a focused footprint is a
        /// dark, partly see-through line.
        /// </summary>
        private static Color _clrOutlineFocusedBackground = new(32, 32, 0, 192);

        /// <summary>
        /// The fill colours carry low alpha (96 or 64) so overlapping footprints stay readable
        /// through one another.
        /// </summary>
        private static Color _clrFillRgb = new(0, 0, 255, 96);
        private static Color _clrFillRgbBlocked = new(255, 0, 0, 96);
        private static Color _clrFillNir = new(96, 96, 96, 64);
        private static Color _clrFillNirBlocked = new(192, 96, 96, 64);

        /// <summary>
        /// Fills are shared statics, so every instance points at the same BasicFill objects;
        /// changing one of them restyles every footprint.
        /// </summary>
        private static BasicFill _fillLightStipple = new(BasicFill.BasicFillType.LightStipple);
        private static BasicFill _fillNone = new(BasicFill.BasicFillType.None);

        private PasPanaCapturePointPass _panaCapturePoint;
        private GeoPolygon _polygonRgb;
        private GeoPolygon _polygonNir;
        private GeoPolygon _polygonFocus;

        #endregion
        #region Public members

        public enum ImageFootprint
        {
            RgbOnly = 0,
            NirOnly = 1,
            RgbAndNir = 2
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="panaCapturePoint">The capture point this presentation will reference.</param>
        /// <param name="mode">The mode of operation (RGB, NIR or BOTH).</param>
        /// <param name="isFocused">Indicates if the presentation should display the limits and footprint.</param>
        public CapturePointPresentation(PasPanaCapturePointPass panaCapturePoint, ImageFootprint mode, bool isFocused = false)
        {
            // The constructor locks on the instance so the footprint build and the polygons it
            // adds finish as one step; nothing else can see the instance before this returns.
            lock (this)
            {
                // Footprint points are only built here when the RGB list is empty; a point whose
                // RGB list is already filled keeps its NIR list as it is, even if that one is
                // empty.
                if (!panaCapturePoint.AggregatedRgbImageFootprint.Any())
                {
                    // Note that the aggregated image footprint points cannot be calculated on the UI thread when the report is loaded
                    panaCapturePoint.CreateAggregatedImageFootprintPoints(false);
                }
                // The point is stored after the footprint build, so PanaCapturePoint always refers
                // to a point whose RGB footprint has been attempted.
                _panaCapturePoint = panaCapturePoint;

                // Create the RGB footprint presentation
                if (mode == ImageFootprint.RgbOnly)
                {
                    // The constructor ends in three cases, and any value other than RgbOnly or
                    // NirOnly builds both footprints, just as RgbAndNir does.
                    CreateRgbFootprintPresentation(
                        panaCapturePoint.AggregatedRgbImageFootprint,
                        IsRgbFootprintBlocked(panaCapturePoint),
                        isFocused);
                }
                else if (mode == ImageFootprint.NirOnly)
                {
                    // Create the NIR footprint presentation
                    CreateNirFootprintPresentation(
                        panaCapturePoint.AggregatedNirImageFootprint,
                        IsNirFootprintBlocked(panaCapturePoint),
                        isFocused);
                }
                else
                {
                    // Create the RGB footprint presentation
                    CreateRgbFootprintPresentation(
                        panaCapturePoint.AggregatedRgbImageFootprint,
                        IsRgbFootprintBlocked(panaCapturePoint),
                        isFocused);

                    // Create the NIR footprint presentation
                    CreateNirFootprintPresentation(
                        panaCapturePoint.AggregatedNirImageFootprint,
                        IsNirFootprintBlocked(panaCapturePoint),
                        isFocused);
                }
            }
        }

        public bool IsIncluded { get; set; }

        /// <summary>
        /// Polygon is only the RGB footprint, so in NirOnly mode it is null; Equals then returns
        /// false and GetHashCode returns 0.
        /// </summary>
        public GeoPolygon Polygon { get { return _polygonRgb; } }

        public List<string> Id { get; set; }

        public PasPanaCapturePointPass PanaCapturePoint { get { return _panaCapturePoint; } }

        /// <summary>
        /// Two presentations are equal when their RGB footprints have the same extent centre; both
        /// must be attached to a viewport, otherwise the result is false, including when an
        /// instance is compared with itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            if (Polygon == null || Polygon.OwnerViewport == null)
                return false;

            var copy = (CapturePointPresentation)obj;
            if (copy == null || copy.Polygon == null || copy.Polygon.OwnerViewport == null)
                return false;

            return Polygon.Extent.Center == copy.Polygon.Extent.Center;
        }

        public override int GetHashCode()
        {
            // Hashing uses the same extent centre as Equals, so equal instances get equal hashes.
            return Polygon?.Extent.Center.GetHashCode() ?? 0;
        }

        /// <summary>
        /// The polygons are disposed after the base dispose, and the capture point reference is
        /// cleared without being disposed because it belongs to the caller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_panaCapturePoint != null)
                _panaCapturePoint = null;

            if (_polygonRgb != null)
                _polygonRgb.Dispose();

            if (_polygonNir != null)
                _polygonNir.Dispose();

            if (_polygonFocus != null)
                _polygonFocus.Dispose();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the presentation for the RGB capture footprint.
        /// </summary>
        /// <param name="points">The points defining the footprint.</param>
        /// <param name="isBlocked">Indicates if the footprint is blocked.</param>
        /// <param name="isFocused">Indicates if the presentation is the selection focus.</param>
        private void CreateRgbFootprintPresentation(List<GeoPoint> points, bool isBlocked, bool isFocused)
        {
            // Create the presentation
            var polygonRgb = new GeoPolygon(points);

            // Configure the styles
            if (isFocused)
            {
                // The focus halo is a second polygon built from the same points, drawn 3 wide
                // behind the 1-wide orange outline so the selection stands out on any background.
                var polygonFocus = new GeoPolygon(points);
                polygonFocus.EdgeWidth = 3;
                polygonFocus.PrimitiveColor = _clrOutlineFocusedBackground;
                polygonFocus.Fill = _fillNone;
                add(polygonFocus);
                // It is sent to the back so the halo stays under the footprint outline. In
                // RgbAndNir mode the NIR call replaces _polygonFocus, and only the last halo is
                // disposed.
                sendToBack(polygonFocus);
                _polygonFocus = polygonFocus;
                _polygonFocus.Visibility = true;

                polygonRgb.EdgeWidth = 1;
                polygonRgb.PrimitiveColor = _clrOutlineFocused;
                // The fill colour is kept up to date while Fill is none, so switching the fill
                // back on later shows the right blocked or clear colour.
                polygonRgb.FillColor = isBlocked ? _clrFillRgbBlocked : _clrFillRgb;
                polygonRgb.Fill = _fillNone;
            }
            else
            {
                polygonRgb.EdgeWidth = 1;
                polygonRgb.PrimitiveColor = isBlocked ? _clrOutlineRgbBlocked : _clrOutlineRgb;
                polygonRgb.FillColor = isBlocked ? _clrFillRgbBlocked : _clrFillRgb;
                polygonRgb.Fill = _fillLightStipple;
                // Blocked footprints go to the back so clear footprints are drawn on top of them.
                if (isBlocked)
                    sendToBack(polygonRgb);
            }

            // Assign to the presentation
            add(polygonRgb);
            _polygonRgb = polygonRgb;
            // Only focused footprints start out visible; all others are added hidden.
            _polygonRgb.Visibility = isFocused;
        }

        /// <summary>
        /// Creates the presentation for the NIR capture footprint.
        /// </summary>
        /// <param name="points">The points defining the footprint.</param>
        /// <param name="isBlocked">Indicates if the footprint is blocked.</param>
        /// <param name="isFocused">Indicates if the presentation is the selection focus.</param>
        private void CreateNirFootprintPresentation(List<GeoPoint> points, bool isBlocked, bool isFocused)
        {
            // Create the presentation
            var polygonNir = new GeoPolygon(points);

            // Configure the styles
            if (isFocused)
            {
                var polygonFocus = new GeoPolygon(points);
                polygonFocus.EdgeWidth = 3;
                polygonFocus.PrimitiveColor = _clrOutlineFocusedBackground;
                polygonFocus.Fill = _fillNone;
                add(polygonFocus);
                sendToBack(polygonFocus);
                _polygonFocus = polygonFocus;
                _polygonFocus.Visibility = true;

                polygonNir.EdgeWidth = 1;
                polygonNir.PrimitiveColor = _clrOutlineFocused;
                polygonNir.Fill = _fillNone;
            }
            else
            {
                polygonNir.EdgeWidth = 1;
                polygonNir.PrimitiveColor = isBlocked ? _clrOutlineNirBlocked : _clrOutlineNir;
                polygonNir.FillColor = isBlocked ? _clrFillNirBlocked : _clrFillNir;
                // This fill is a new object each time rather than a shared static, unlike the RGB
                // stipple.
                polygonNir.Fill = new BasicFill(BasicFill.BasicFillType.FILL_FORWARD_DIAGONAL);  // Pos diagonal
                if (isBlocked)
                    sendToBack(polygonNir);
            }

            // Assign to the presentation
            base.add(polygonNir);
            _polygonNir = polygonNir;
            // Visibility follows focus, as it does for the RGB footprint.
            _polygonNir.Visibility = isFocused;
        }

        /// <summary>
        /// Returns true if the RGB capture footprint associated with this capture point is blocked.
        /// </summary>
        /// <param name="capPoint">The capture point to interrogate.</param>
        private static bool IsRgbFootprintBlocked(PasPanaCapturePointPass capPoint)
        {
            // A point counts as RGB blocked for RgbBlocked or RgbAndNirBlocked; every other state,
            // including NirBlocked, is clear.
            if (capPoint.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.RgbBlocked ||
                capPoint.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.RgbAndNirBlocked)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if the NIR capture footprint associated with this capture point is blocked.
        /// </summary>
        /// <param name="capPoint">The capture point to interrogate.</param>
        private static bool IsNirFootprintBlocked(PasPanaCapturePointPass capPoint)
        {
            // A point counts as NIR blocked for NirBlocked or RgbAndNirBlocked only.
            if (capPoint.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.NirBlocked ||
                capPoint.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.RgbAndNirBlocked)
                return true;

            return false;
        }

        #endregion
    }
}
