/*
 * Holds the state shared by all overlap presentations: the overlap's id, the centre of its
 * from-image footprint, lists for the footprint and overlap polygons, and the shared colours and
 * fills. Subclasses fill the polygon fields.
 */
using System.Collections.Generic;
using SolviZa;
using iXProcess.Project;
using Color = SolviZa.Color;
using static SolviZa.BasicFill;

namespace iXProcess.MapManagement.Overlaps
{
    /// <summary>
    /// OverlapPresentationBase implements a basic overlap presentation, visualizing the overlap's two images, without "relevant images".
    /// </summary>
    class OverlapPresentationBase : BasicPresentation
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public OverlapPresentationBase(Overlap overlap)
        {
            OverlapId = overlap.UniqueId;
            _polygonsTo = new List<GeoPolygon>();
            _polygonsCorners = new List<GeoPolygon>();
            // Center is the from-image footprint centre, not the centre of the overlap polygon.
            Center = overlap.FromImage.FootprintCenter;
        }

        public int OverlapId { get; protected set; }

        #endregion

        /// <summary>
        /// Returns the first overlap polygon added, or null when none was drawn.
        /// </summary>
        public GeoPolygon PolygonCorners => _polygonsCorners.Count > 0 ? _polygonsCorners[0] : null;

        public GeoPolygon PolygonFrom => _polygonFrom;

        public GeoPoint Center { get; protected set; }

        #region Protected members


        protected static SolviZa.Color _fromBorderColor = new SolviZa.Color(0, 170, 0);
        protected static SolviZa.Color _toBorderColor = new SolviZa.Color(255, 0, 0);
        protected static SolviZa.Color _overlapBorderColor = new SolviZa.Color(0, 0, 255);

        /// <summary>
        /// The fill colours use a fourth component: 60 for both footprints and 175 for the overlap.
        /// </summary>
        protected static SolviZa.Color _fromFillColor = new SolviZa.Color(0, 220, 0, 60);
        protected static SolviZa.Color _toFillColor = new SolviZa.Color(255, 0, 0, 60);
        protected static SolviZa.Color _overlapFillColor = new SolviZa.Color(0, 0, 255, 175);

        protected SolviZa.GeoPolygon _polygonFrom;
        protected List<GeoPolygon> _polygonsTo;
        protected List<GeoPolygon> _polygonsCorners; // overlap corners
        protected static BasicFill _solidFill = new BasicFill(BasicFillType.Solid);
        protected static BasicFill _lightStippleFill = new BasicFill(BasicFillType.LightStipple);

        #endregion
    }
}
