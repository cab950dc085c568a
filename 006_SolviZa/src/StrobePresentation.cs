using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /**
     * This class provides a default implementation of a BasicPresentation for a StrobePresentation.
     * <br>
     * Note:<br>
     * This Presentation is for operations with default style. For more changes,
     * subclass this basic presentation or use this presentation as reference for your own.<br>
     * The advanced documentation provides different solutions and methods suitable for different levels of
     * control over the created presentation.<br>
     * You may use WorldPrimitives which allow a less detailed but quicker presentation, or use
     * individual building blocks to create the presentation with more control over the
     * individual visual components.<br>
     * <br>
     * Strobes can be displayed as straight lines, cones or parts of great circles. The initial use of straight
     * lines is intended to ensure good performance, but depending on the individual implementation, presentations
     * as a whole can represent Strobes as parts of great circles.
     * @see Model
     * @see StrobeModel
     * @see IModelListener
     * @see BasicPresentation
     * @see StrobePresentation
     */
    public class StrobePresentation : BasicPresentation, IModelListener
    {

        /**  Constructor  */
        public StrobePresentation(StrobeModel strobeModel, List<Color> ageColors)
        {

            // The model is stored before initialize, which reads it to place the strobe group.
            m_pStrobeModel = strobeModel;
            m_displayCurvedStrobes = false;

            initialize();

            if (m_pStrobeModel != null) {
                strobeModel.addModelListener(this, onUpdate, onDestruction);
                // Range, azimuth and width are captured once here; onUpdate only changes colours,
                // so a later change in the model's geometry is not drawn.
                m_range = m_pStrobeModel.MaximumRange;
                m_azimuth = m_pStrobeModel.Azimuth;
                m_width = m_pStrobeModel.StrobeWidth;
            }else{
                m_range = new WorldDistance();
                m_azimuth = new Angle();
                m_width = new Angle();
            }

            // A null colour list becomes an empty list, so setting Age leaves the default colours
            // in place.
            if(ageColors != null) {
                m_ageColors = ageColors;
            }else{
                m_ageColors = new List<Color>();
            }

            // Picks line, great circle or sector from the captured width and sets the geometry
            // once.
            updateAzimuth();

            // Age 0 applies the first age colour, if the list has one.
            Age = 0;
        }

        /**
         * Called when the holded StrobeModel is updated.
         */ 
        public virtual void onUpdate( Object @object, UpdateModelEvent e)
        {
            StrobeModel p = m_pStrobeModel;
            // Ignores events whose sender is not the attached model.
            if( p!=null && @object == p ) 
            {
                Age = p.Age;
            }
            GC.KeepAlive(this);
        }

        /**
         * Called when the model is destroyed to ensure that no calls to the model are being done.
         */ 
        public virtual void onDestruction( Object @object, DestroyModelEvent e)
        {
            // Copies the field to a local so the null check and the removal use the same
            // reference.
            StrobeModel p = m_pStrobeModel;
            if( p != null )
            {
                p.removeModelListener(this, onUpdate, onDestruction);
            }
            // Once cleared, later updates and cleanUp leave the destroyed model alone.
            m_pStrobeModel = null;
        }


        public virtual uint Age { 
            set
            {
                // An age beyond the list leaves the colours as they are; for example, with 3
                // colours an age of 3 or more changes nothing. The outline, fill and both
                // polylines all take the same colour.
                if( m_ageColors.Count > value && (Color)m_ageColors[(int) value] != null ) 
                {
                    m_arcOutline.PrimitiveColor = m_ageColors[(int)value];
                    m_arcOutline.FillColor = m_ageColors[(int)value];
                    m_greatCirclePolyline.PrimitiveColor = m_ageColors[(int)value];
                    m_polyline.PrimitiveColor = m_ageColors[(int)value];
                }
                GC.KeepAlive(this);
            }
        }

        public void displayProjectedStrobes( [MarshalAs(UnmanagedType.I1)] bool display)
        {
            // Switching modes redraws at once, toggling which primitive is visible.
            m_displayCurvedStrobes = display;
            updateAzimuth();
        }
        [return: MarshalAs(UnmanagedType.I1)]
        public bool isStrobesProjected() { return m_displayCurvedStrobes; }

        protected void updateAzimuth()
        {
            /*
             * If the strobewidth is 0, this is no arcsector
             */
            if( m_width.Degrees == 0.0 ){

                /*
                 * If the strobes are supposed to be curved,...
                 */ 
                if( m_displayCurvedStrobes ){

                    // Exactly one of the three primitives is visible in each branch.
                    m_greatCirclePolyline.Visibility = true;
                    m_arcOutline.Visibility = false;
                    m_polyline.Visibility = false;

                    /*
                     * ... make the necessary calculations and draw them via the geopolyline.
                     */
                    StrobeModel model = m_pStrobeModel;
                    // Without a model the great-circle polyline stays visible but keeps its old
                    // points.
                    if(model != null)
                    {
                        /*
                         * get startpoint of the strobe
                         */
                        GeoPoint3D startPoint = model.Position3D;
                        /*
                         * get endpoint of the strobe
                         */ 
                        PolarPoint offset = new PolarPoint(m_azimuth, m_range);
                        // The endpoint is found along a great circle from the model's 3D position,
                        // at the captured azimuth and range.
                        GeoPoint3D endPoint = Navigation.getOffset( startPoint, offset , Navigation.TravelPath.GreatCircle);

                        /**
                         * Calculate the intermediate points of the greatcircle
                         */ 
                        List<GeoPoint3D> greatCirclePath = Navigation.getGeographicPath(startPoint, endPoint, Navigation.TravelPath.GreatCircle, 100);

                        /**
                         * Convert the 3D Points into 2D Points
                         * par@ plot.setPoints has to be 2D points, since there is no 3D support for plots yet.
                         */
                        List<GeoPoint> plot = new List<GeoPoint>();
                        // Altitude is dropped because the polyline takes 2D points only.
                        foreach(GeoPoint3D point in greatCirclePath)
                        {
                            plot.Add(point.GeoPoint2D);
                        }

                        /**
                         * set the plot points of the greatCirclePolyline to these calculated points.
                         */ 
                        m_greatCirclePolyline.setPoints(plot);
                    }

            
                /*
                 * ... else just display the polyline
                 */
                }else{

                    m_polyline.Visibility = true;
                    m_arcOutline.Visibility = false;
                    m_greatCirclePolyline.Visibility = false;

                    /*
                     * Set points in local CS, 0 is startpoint, azimuth is endpoint.
                     */
                    List<WorldPoint> plot = new List<WorldPoint>();
                    // Points are local to the strobe group, which sits at the model position, so
                    // the origin is the strobe start.
                    plot.Add((WorldPoint)new CartesianPoint());
                    var offset = new PolarPoint(m_azimuth, m_range);
                    plot.Add((WorldPoint)offset);
                    m_polyline.setPoints(plot);
                }

            /**
             * If the strobewidth is not 0, draw a sensorsector and do not display the polyline.
             */ 
            }else{

                m_polyline.Visibility = false;
	            m_arcOutline.Visibility = true;
                m_greatCirclePolyline.Visibility = false;
	            
                /*
                 * Set parameters
                 */
	            m_arcOutline.StartAngle = m_azimuth;
	            // The sector opens from the azimuth through the width; for example, azimuth 30
	            // degrees and width 10 degrees cover 30 to 40 degrees.
	            m_arcOutline.DeltaAngle = m_width;
	            m_arcOutline.Radius = m_range;

                /*
                 * set center in local CS
                 */
                m_arcOutline.Center = (WorldPoint)new CartesianPoint();
            }



            GC.KeepAlive(this);

        }

        /**Usually called by clone-methods, and update-calls to initialize the presentation before updating it.<br>
            Can be used to imitate a custom constructor with your own presentation variables.*/
        protected virtual void initialize() {

            // The arc and straight line go in a group positioned at the model, while the
            // great-circle polyline is added directly because it uses geographic points.
            m_strobeGroup = new GeoGroup();
            m_arcOutline = new WorldSectorArc();
            m_polyline = new WorldPolyline();
            m_worldStartPoint = new WorldPoint();
            m_greatCirclePolyline = new GeoPolyline();

            add(m_strobeGroup);

            StrobeModel p = m_pStrobeModel;
            if( p != null ) 
            {
                /*
                 * Set group position
                 */
                m_strobeGroup.Position = p.Position;
            }


            /* 
             * Set Edges for the Arc
             */
            var lstyle = new BasicLine();
            // The sector is drawn with a 1-pixel edge and a solid fill; Age sets both edge and
            // fill to the same colour.
            m_arcOutline.EdgeStyle = lstyle;
            m_arcOutline.EdgeWidth = 1;

            /*
             * Set Inside Fill
             */
            var fst = new BasicFill(BasicFill.BasicFillType.Solid);
            m_arcOutline.Fill = fst;

            /*
             * Add both to the group
             */
            m_strobeGroup.@add(m_arcOutline);
            m_strobeGroup.@add(m_polyline);

            /**
             * Add the greatCirclePolyline to the GeoPrimitives
             */ 
            add(m_greatCirclePolyline);

            /**
             * Make sure the objects are pickable.
             */ 
            this.Pickability = true;

        }

        /**
         * clean-up-method called when cleaning up the presentation. Usually called from override_prepareForDeletion().<br>
         * Can be called by c++ to signal upcoming destruction but also gets called when setting an invalid model.<br>
         * This method closes all ModelListener - if you want to react to this makro-event, disable this method.
         */
        protected override void cleanUp()
        {
            // Skipped when onDestruction has already cleared the model, so the listener is never
            // removed twice.
            if (m_pStrobeModel != null) {
                m_pStrobeModel.removeModelListener(this, onUpdate, onDestruction);
            }

            base.cleanUp();
        }

        private StrobeModel m_pStrobeModel;

        private GeoGroup m_strobeGroup; //!< group denoting the whole strobePresentation
        private WorldSectorArc m_arcOutline;    //!< the actual arc
        private WorldPolyline m_polyline;   //!< polyline alternative
        private WorldPoint m_worldStartPoint;   //!< startpoint of the worldarea
        private WorldDistance m_range;  //!< max range
        private GeoPolyline m_greatCirclePolyline;  /* Plot rendered along a great circle if selected */
        private Angle m_azimuth;        //!< azimuth the strobe is pointing towards
        private Angle m_width;          //!< width of the sector beam
        private bool m_displayCurvedStrobes; //!< true if the strobes are to be displayed as curved strobes
        private List<Color> m_ageColors;

    }
}
