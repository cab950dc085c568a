using SolviZa;
using iXProcess.Project;

namespace iXProcess.MapManagement.CapturePoints
{
    /// <summary>
    /// Defines the presentation that displays the span between two capture points
    /// if the capture points are close enough together.
    /// </summary>
    internal class CapturePointSpanPresentation : BasicPresentation
    {
        #region Private members

        private static Color _clrOutlineRgb = new(0, 0, 255);
        private static Color _clrOutlineRgbBlocked = new(192, 0, 0);
        private static Color _clrOutlineNir = new(64, 64, 64);
        private static Color _clrOutlineNirBlocked = new(128, 64, 64);
        private static Color _clrOutlineHighlight = new(255, 0, 255);

        private static Color _clrFillRgb = new(0, 0, 192);
        private static Color _clrFillRgbBlocked = new(192, 0, 0);
        private static Color _clrFillNir = new(96, 96, 96);
        /// <summary>
        /// Blocked NIR fill uses the same red as blocked RGB, so a blocked span reads red in both
        /// bands.
        /// </summary>
        private static Color _clrFillNirBlocked = new(192, 0, 0);

        private static BasicFill _fillLightStipple = new(BasicFill.BasicFillType.LightStipple);
        private static BasicFill _fillForwardDiagonalHatch = new(BasicFill.BasicFillType.FILL_FORWARD_DIAGONAL);

        private PasPanaCapturePointPass _panaCapturePoint1;
        private PasPanaCapturePointPass _panaCapturePoint2;
        private GeoPolygon _polygonRgb;
        private GeoPolygon _polygonNir;

        #endregion
        #region Public methods

        public GeoPolygon Polygon { get { return _polygonRgb; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="panaCapturePoint1">The first capture point.</param>
        /// <param name="panaCapturePoint2">The second capture point.</param>
        /// <param name="rgbSpanPolygon">The RGB span polygon.</param>
        /// <param name="nirSpanPolygon">The NIR span polygon.</param>
        public CapturePointSpanPresentation(PasPanaCapturePointPass panaCapturePoint1, PasPanaCapturePointPass panaCapturePoint2,
            GeoPolygon rgbSpanPolygon, GeoPolygon nirSpanPolygon)
        {
            // The caller's span polygons are styled and added directly rather than copied, so this
            // presentation changes them and, on dispose, disposes them.
            lock (this)
            {
                _panaCapturePoint1 = panaCapturePoint1;
                _panaCapturePoint2 = panaCapturePoint2;

                // Create the presentation
                if (rgbSpanPolygon != null)
                    CreateRgbFootprintPresentation(rgbSpanPolygon, true, IsRgbFootprintBlocked(panaCapturePoint1));

                // Either span may be null; a null RGB span leaves Polygon null, so Equals is false
                // and the hash is 0.
                if (nirSpanPolygon != null)
                    CreateNirFootprintPresentation(nirSpanPolygon, true, IsNirFootprintBlocked(panaCapturePoint1));
            }
        }

        public bool IsIncluded
        {
            // Included only when the first point is fully clear; any blocking of either band
            // excludes the span.
            get { return _panaCapturePoint1.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.Clear; }
        }

        public PasPanaCapturePointPass PanaCapturePoint1 { get { return _panaCapturePoint1; } }

        public PasPanaCapturePointPass PanaCapturePoint2 { get { return _panaCapturePoint2; } }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var copy = (CapturePointSpanPresentation)obj;
            // Unlike the footprint presentation, this does not need an owner viewport; two spans
            // are equal when their RGB extent centres match.
            if (Polygon == null || copy.Polygon == null)
                return false;

            return Polygon.Extent.Center == copy.Polygon.Extent.Center;
        }

        public override int GetHashCode()
        {
            return Polygon?.Extent.Center.GetHashCode() ?? 0;
        }

        /// <summary>
        /// The capture points belong to the caller and are only released here; the span polygons
        /// are disposed even though they came in from outside.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_panaCapturePoint1 != null)
                _panaCapturePoint1 = null;

            if (_panaCapturePoint2 != null)
                _panaCapturePoint2 = null;

            if (_polygonRgb != null)
                _polygonRgb.Dispose();

            if (_polygonNir != null)
                _polygonNir.Dispose();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the presentation for the RGB capture footprint.
        /// </summary>
        /// <param name="polygonRgb">The polygon defining the footprint.</param>
        /// <param name="isVisible">Indicates if the presentation is visible.</param>
        /// <param name="isBlocked">Indicates if the footprint is blocked.</param>
        private void CreateRgbFootprintPresentation(GeoPolygon polygonRgb, bool isVisible, bool isBlocked)
        {
            // Create the presentation
            polygonRgb.EdgeWidth = 1;
            polygonRgb.PrimitiveColor = isBlocked ? _clrOutlineRgbBlocked : _clrOutlineRgb;
            polygonRgb.FillColor = isBlocked ? _clrFillRgbBlocked : _clrFillRgb;
            polygonRgb.Fill = _fillLightStipple;

            // Assign to the presentation
            add(polygonRgb);
            _polygonRgb = polygonRgb;
            _polygonRgb.Visibility = isVisible;
        }

        /// <summary>
        /// Creates the presentation for the NIR capture footprint.
        /// </summary>
        /// <param name="polygonNir">The polygon defining the footprint.</param>
        /// <param name="isVisible">Indicates if the presentation is visible.</param>
        /// <param name="isBlocked">Indicates if the footprint is blocked.</param>
        private void CreateNirFootprintPresentation(GeoPolygon polygonNir, bool isVisible, bool isBlocked)
        {
            polygonNir.EdgeWidth = 1;
            polygonNir.PrimitiveColor = isBlocked ? _clrOutlineNirBlocked : _clrOutlineNir;
            polygonNir.FillColor = isBlocked ? _clrFillNirBlocked : _clrFillNir;
            // NIR spans use the light stipple too; _fillForwardDiagonalHatch is declared but not
            // used here.
            polygonNir.Fill = _fillLightStipple;

            // Assign to the presentation
            base.add(polygonNir);
            // The NIR span is sent to the back so the RGB span, added first, stays on top of it.
            base.sendToBack(polygonNir);
            _polygonNir = polygonNir;
            _polygonNir.Visibility = isVisible;
        }

        /// <summary>
        /// Returns true if the RGB capture footprint associated with this capture point is blocked.
        /// </summary>
        /// <param name="capPoint">The capture point to interrogate.</param>
        private static bool IsRgbFootprintBlocked(PasPanaCapturePointPass capPoint)
        {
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
            if (capPoint.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.NirBlocked ||
                capPoint.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.RgbAndNirBlocked)
                return true;

            return false;
        }

        #endregion
    }
}
