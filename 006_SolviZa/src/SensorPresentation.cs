using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /**
     * This class provides a default implementation of a SensorPresentation.<br>
     * A sensor typically has a circular visualization which can be displayed.<br>
     * This visualization can be toggled using setSensorVisualizationVisibility().<br>
     * Two look at the visualization the Color and the FillColor of the visualization can be adjusted.<br>
     * The visualization of a SimpleSensorPresentation is centered where the sensor is positioned,
     * which is given by the attached SensorModel.<br>
     * The SimpleSensorPresentation also contains a marker that signals where the sensor's azimuth is pointing towards.
     * The color of the marker can be adjusted using the setRadarSweepMarkerColor()-method.<br>
     * The marker is full circle typically but can be changed using setRadarSweepMarkerSymbol and setRadarSweepMarkerVisibility, plus you have the assosciated set methods.<br>
     * You can also hide the marker using the setRadarSweepMarkerVisibility()-method.<br>
     * <br>
     * Note:<br>
     * This SensorPresentation represents a default implementation and can be edited for a custom style by
     * subclassing this SensorPresentation.<br>
     * Also if you need some advanced features (e.g. hooking canvas, own clipping) you may inherit the SensorPresentation.h directly.
     * <br>
     * <br>
     * It may be usefull to e.g. overwrite the onUpdate/onDestruction-methods to react on changes in the attached ModelObject, override initialize()/cleanUp() when using views, or update().
     * @see Model
     * @see SensorModel
     * @see IModelListener
     * @see BasicPresentation
     * @see SensorPresentation
     */
    public class SensorPresentation : GeoPresentation , IModelListener
    {
        /**  Constructor  */
        public SensorPresentation(SensorModel sensorModel)
        {

            // The sector starts at 0, so the first update whose model sector ID is not 0 moves the
            // sweep marker; a model already at sector 0 keeps the marker where initialize left it
            // until the sector changes.
            m_currentSector = 0;

            m_pSensorModel = sensorModel;

            // initialize reads m_pSensorModel for the circle radius and group position, so the
            // model must be stored before this call.
            initialize();

            // With a null model no listener is registered, so the presentation never updates and
            // cleanUp has nothing to remove.
            if (m_pSensorModel != null) {
                sensorModel.addModelListener(this, onUpdate, onDestruction);
            }
        }
        /**  On update being called whenever the model has changed.<br>
         *  Allows this presentation to react on changes. Can be overwritten to deactivate updates, or react on different events.<br>
         *  The given eventstructure contains event-id, data, and model.
         *  @param eventStructure The eventstructure containing information on the model update, this shows you who was updated in what way.
         */
        public virtual void onUpdate(System.Object subject, UpdateModelEvent e) {
            // The radius is refreshed on every update, but the marker only moves when the sector
            // ID changes.
            if (m_pSensorModel != null) {
                m_sensorCircle.Radius = m_pSensorModel.Range;

                /*
                 * If the model has changed, the radar sweep maker might have to be updated too
                 */
                if (m_currentSector != m_pSensorModel.CurrentSectorID) {

                    // The marker is repositioned before the new sector is stored, so an override
                    // of updateRadarSweepMarkerAzimuth still sees the old value in
                    // m_currentSector.
                    updateRadarSweepMarkerAzimuth();

                    m_currentSector = m_pSensorModel.CurrentSectorID;
                }
            }

            // Keeps this object reachable until the end of the call, so it cannot be finalized
            // while its members are still in use.
            GC.KeepAlive(this);
        }

        /**
         * On destuction being called when the model is destroyed implicitly or explicitly.
         * Should get rid of all pointers to the Model IMMEDIATELY.
         * The given eventstructure contains event-id, data, and model. <br>
         * @param eventStructure Structure describing the event, seel above.
         */
        public virtual void onDestruction(System.Object subject, DestroyModelEvent e) {

        }
        /**
            * Sets the symbol of the RadarSweep Marker.<br>
            * Attention: Setting to 0 (nullptr) results in a marker that only consists of its bounding-box.<br>
            * Skript code as string (see \ref skriptSymbols) are supported, as are file locations and symbol codes.
            */
        public Symbol RadarSweepMarkerSymbol { get { Symbol retVal = m_radarSweepMarker.MarkerSymbol; GC.KeepAlive(this); return retVal; } set { m_radarSweepMarker.MarkerSymbol = value; GC.KeepAlive(this); } }

        /**
         * Sets the symbol size of the RadarMarker.<br>
         * Note: The size of the marker itself is determined by the size of its bounding box, which may be determined by its text-size and text-content, -type and -spacing.<br>
         * Not all combinations of fonts and sizes are supported.
         */
        public uint RadarSweepMarkerSymbolSize { get { uint retVal = m_radarSweepMarker.SymbolSize; GC.KeepAlive(this); return retVal; } set { m_radarSweepMarker.SymbolSize = value; GC.KeepAlive(this); } }

        /** Sets the Color of the radarsweep marker.*/
        public Color RadarSweepMarkerColor { get { Color retVal = m_radarSweepMarker.PrimitiveColor; GC.KeepAlive(this); return retVal; } set { m_radarSweepMarker.PrimitiveColor = value; GC.KeepAlive(this); } }

        /** Sets the Color of the Outline of the visulazation of the sensor. <br>
         *  This visualization is a circle centered on the sensors position and drawn with the sensors range.
         */
        public Color SensorOutlineColor { get { Color retVal = m_sensorCircle.PrimitiveColor; GC.KeepAlive(this); return retVal; } set { m_sensorCircle.PrimitiveColor = value; GC.KeepAlive(this); } }

        /** Sets the Color of the area created by the visulazation of the sensor. <br>
         *  This visualization is a circle centered on the sensors position and drawn according to the sensors range.
         */
        public Color SensorFillColor { get { Color retVal = m_sensorCircle.FillColor; GC.KeepAlive(this); return retVal; } set { m_sensorCircle.FillColor = value; GC.KeepAlive(this); } }

        /**
         * Sets the fillstyle of the sensor. <br>
         * The fill color of the sensor will be drawn according to this style.
         */
        public virtual FillStyle SensorFillStyle { get { FillStyle retVal = m_sensorCircle.Fill; GC.KeepAlive(this); return retVal; } set { m_sensorCircle.Fill = value; GC.KeepAlive(this); } }

        /**
         * Sets the visibility of the sweep-marker, which is the marker which will point toward the current azimuth of the sensor.<br>
         * If set to true this method also reveals the marker in case it is invisible.<br>
         * @param visibility whether marker should be visible or not.
         */
        public virtual bool RadarSweepVisibility { get { bool retVal = m_radarSweepMarker.Visibility; GC.KeepAlive(this); return retVal; } [param: MarshalAs(UnmanagedType.I1)] set { m_radarSweepMarker.Visibility = value; GC.KeepAlive(this); } }

        /**
         * Sets the visibility of the circular visualization of the sensor.<br>
         *@return true if the visualization is visible, false if not.
         */
        public virtual bool SensorVisualizationVisibility { get { bool retVal = m_sensorCircle.Visibility; GC.KeepAlive(this); return retVal; } [param: MarshalAs(UnmanagedType.I1)] set { m_sensorCircle.Visibility = value; GC.KeepAlive(this); } }

        /**
         * This method is updating the position of this presentations radarSweepMarker. <br>
         * The RadarSweepMarker is usually called and adjusted when the respective model is changed. <br>
         */
        public virtual void updateRadarSweepMarkerAzimuth() {
            // Without a model the marker keeps its previous point.
            if (m_pSensorModel != null) {
                GeoPoint position = m_pSensorModel.Position;

                // The marker sits at the sensor's range along the current azimuth, in coordinates
                // relative to the presentation position; for example, azimuth 90 degrees and range
                // 10 km put it 10 km east of the centre. The unused position above plays no part
                // in this.
                var polarPoint = new PolarPoint(m_pSensorModel.CurrentAzimuth, m_pSensorModel.Range);
                m_radarSweepMarker.Point = polarPoint;
            }

            GC.KeepAlive(this);
        }

        /**Returns the attached sensormodel*/
        public SensorModel Model { get => m_pSensorModel; }

        /**Usually called by clone-methods, and update-calls to initialize the presentation before updating it.<br>
            Can be used to imitate a custom constructor with your own presentation variables.*/
        protected virtual void initialize() {

            // Children are created here rather than in the constructor, so the constructor must
            // call initialize before any property or update touches them.
            m_sensorCircle = new WorldCircle();
            m_radarSweepMarker = new WorldMarker();
            m_sensorCenter = new WorldMarker();

            /*
             * Setting up the marker that shows the azimuth pointing.
             * This marker is above the circle that represents the sensor
             */
            m_sensorCenter.SymbolSize = 8;
            // The centre marker is white and the sweep marker red, both at symbol size 8.
            m_sensorCenter.PrimitiveColor = new Color(255,255,255);

            // Children are added centre marker, then sweep marker, then range circle.
            add(m_sensorCenter);

            m_radarSweepMarker.SymbolSize = 8;
            m_radarSweepMarker.PrimitiveColor = new Color(255,0,0);

            /*
             * Setting up the circle-Widget rendering the sensor range
             */

            add(m_radarSweepMarker);

            // The model is not yet stored when initialize runs before the constructor assigns it,
            // so this branch and the position branch below only take effect if the model is
            // already set.
            if (m_pSensorModel != null) {
                m_sensorCircle.Radius = m_pSensorModel.Range;
            }

            add(m_sensorCircle);

            if (m_pSensorModel != null) {
                // Moves the whole presentation to the sensor position, so the circle and markers
                // are drawn relative to it.
                Position = m_pSensorModel.Position;
            }

            GC.KeepAlive(this);
        }

        /**
         * clean-up-method called when cleaning up the presentation. Usually called from override_prepareForDeletion().<br>
         * Can be called by c++ to signal upcoming destruction but also gets called when setting an invalid model.<br>
         * This method closes all ModelListener - if you want to react to this makro-event, disable this method.
         */
        protected override void cleanUp() {
            // Unregisters with the same three arguments used in the constructor, so the model
            // drops this presentation before the base class tears it down.
            if (m_pSensorModel != null) {
                m_pSensorModel.removeModelListener(this, onUpdate, onDestruction);
            }
            base.cleanUp();
        }

        /**
         * currentSector Member for update-management.<br>
         * If the currentSector, for example, changes in update, the azimuth is drawn again.
         */
        /* Current sector of the attached model. */
        protected int m_currentSector;

        /// <summary>
        /// Radius follows the model range on every update.
        /// </summary>
        protected WorldCircle m_sensorCircle;            //!< Circle shape denoting the range of the sensor
        protected WorldMarker m_radarSweepMarker;           //!< Marker denoting where the sensor is currently pointing.
        protected WorldMarker m_sensorCenter;               //!< Marker denoting the sensor's position
        private SensorModel m_pSensorModel;
    }
}
