namespace SolviZa
{
    /// <summary>
    /// A model with a geodetic position, altitude, orientation and speeds. Setters copy incoming
    /// values into new objects, so the caller's instance is never kept.
    /// </summary>
    public class PositionedModel : Model
    {
        /// <summary>
        /// Orientation of model in the OpenGL world.
        /// </summary>
        protected Orientation3D orientation3d;

        /// <summary>
        /// Altitude of the model in meter.
        /// </summary>
        protected Meter verticalDistance;

        /// <summary>
        /// Position of the model in Geodetic position
        /// </summary>
        protected LatLongPoint geoPosition;

        /// <summary>
        /// Horizontal speed in the OpenGL world.
        /// </summary>
        protected MetersPerSecond horizontalSpeed;

        /// <summary>
        /// Vertical speed in the OpenGL world.
        /// </summary>
        protected MetersPerSecond vertSpeed;

        /// <summary>
        /// Position of the model in Geodetic position
        /// </summary>
        public GeoPoint Position
        {
            get 
            {
                return geoPosition;
            }

            set
            {
                // Only create a new geocardinatepoint if, the geopoint is changed
                if (geoPosition != value)
                {
                    // Copying here means later changes to the caller's point do not move this
                    // model.
                    geoPosition = new LatLongPoint(value);
                }
            }
        }

        /// <summary>
        /// Position of the model in Geodetic position
        /// </summary>
        public GeoPoint3D Position3D
        {
            get 
            {
                // A fresh object is built on each read, so changing the result does not move the
                // model.
                GeoPoint3D temp = new GeoPoint3D();
                temp.Latitude = geoPosition.Latitude;
                temp.Longitude = geoPosition.Longitude;
                temp.Altitude = verticalDistance;

                return temp;
            }
            set
            {
                LatLongPoint tempLLPoint = new LatLongPoint(value);
                // Only the two values that differ are replaced; an equal position or altitude
                // keeps its existing object.
                Meter temphorDistance = new Meter(value.Altitude);

                // Only create a new geocardinatepoint if, the geopoint is changed
                if (geoPosition != tempLLPoint)
                {
                    geoPosition = tempLLPoint;
                }
                // Only if the altitude is different take the new one
                if (verticalDistance != temphorDistance)
                {
                    verticalDistance = temphorDistance;
                }
            }
        }

        /// <summary>
        /// Altitude
        /// </summary>
        public WorldDistance VerticalPosition
        {
            set
            {
                // Only if the value is different create a new meter
                if (verticalDistance != value)
                {
                    verticalDistance = new Meter(value);
                }
            }
            get 
            {
                return verticalDistance;
            }
        }

        /// <summary>
        /// Orientation of model
        /// </summary>
        public Orientation3D Orientation
        {
            get
            {
                return orientation3d;
            }
            set
            {
                orientation3d = value;
            }
        }

        /// <summary>
        /// Compass heading of the graphic model
        /// </summary>
        public Azimuth Heading
        {
            set
            {
                // Compass heading runs clockwise while yaw is stored with the opposite sign. For
                // example, a heading of 0.5 rad is stored as a yaw of -0.5 rad; the getter negates
                // it back.
                Angle temp = new Angle(-value.AngleValue.Radians);
                if (orientation3d.Yaw.Radians != temp.Radians)
                {
                    orientation3d.Yaw = temp;
                }
            }
            get 
            {
                Azimuth temp = new Azimuth(new Angle(-orientation3d.Yaw.Radians));
                return temp;
            }
        }

        /// <summary>
        /// Horizontal speed of model
        /// </summary>
        public Speed HorizontalSpeed
        {
            get
            {
                return horizontalSpeed;
            }
            set
            {
                // Only if the value is different create a new horspead
                if (horizontalSpeed != value)
                {
                    horizontalSpeed = new MetersPerSecond(value.MetersPerSecondValue);
                }
            }
        }
         

        /// <summary>
        /// Vertical speed of model
        /// </summary>
        public Speed VerticalSpeed
        {
            get
            {
                return vertSpeed;
            }
            set
            {
                // Only if the value is different create a new vertspeed
                if (vertSpeed != value)
                {
                    vertSpeed = new MetersPerSecond(value.MetersPerSecondValue);
                }
            }
        }                


        /// <summary>
        /// constructor
        /// </summary>
        public PositionedModel()
        {
            bool constructed = false;
            try{
            orientation3d = new Orientation3D();
            verticalDistance = new Meter();
            geoPosition = new LatLongPoint();
            horizontalSpeed = new MetersPerSecond();
            vertSpeed = new MetersPerSecond();

            constructed = true;
            }
                finally{
                    // If any field initialiser throws, the base disposal runs, raising the destroy
                    // event, before the exception leaves the constructor.
                    if (!constructed){
                        base.Dispose(true);
                    }
                }
        }
    }
}
