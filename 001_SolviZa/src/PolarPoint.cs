
namespace SolviZa
{
    public class PolarPoint : WorldPoint
    {
        /// <summary>
        /// A wrapper around the WorldPoint class that describes a point in a
        /// polar coordinate system.
        /// </summary>
        public PolarPoint(Angle azimuth, WorldDistance range)
        {
            // The conversion writes into _x and _y, so those fields must already hold objects
            // before this call.
            polarToCartesian(azimuth, range, this._x, this._y);
            GC.KeepAlive(this);
        }

        public PolarPoint(WorldPoint3D source)
        {
            this._x = source.X;
            // The source's Z component becomes the y coordinate here, so the point is taken from
            // the x-z plane of the 3-D source and its Y is dropped. This matches the x-z plane
            // named in the Azimuth and Range summaries.
            this._y = source.Z;
            GC.KeepAlive(this);
        }

		public PolarPoint( WorldPoint source)
		{
			this._x = source.X;
			this._y = source.Y;
            GC.KeepAlive(this);
		}

		/// <summary>
		/// Both coordinates are created before anything else so that Azimuth, Range and
		/// setCoordinates have objects to read from and write into.
		/// </summary>
		public PolarPoint()
		{
            // need to initialize x- and y-coordinates, otherwise, they are null and throw exceptions.
			_x = new WorldDistance();
			_y = new WorldDistance();
		}

        /// <summary>
        /// set both azimuth and distance to convert them to x- and y-coordinate.
        /// </summary>
        public void setCoordinates(Angle azimuth, WorldDistance range)
        {
            polarToCartesian(azimuth, range, this._x, this._y);
            GC.KeepAlive(this);
        }

        
		/// <summary>
        /// Azimuth from the origin to this point in the Cartesian x-z plane
        /// </summary>
        public Angle Azimuth
        {
            get
            {
                Angle azimuth = new Angle();
                WorldDistance range = new WorldDistance();
                cartesianToPolar(this._x, this._y, azimuth, range);
                GC.KeepAlive(this);
                return azimuth;
            }

            // The value given is added to the current bearing rather than replacing it, and the
            // range is kept. Setting 10° on a point at 30° leaves it at 40°.
            set
            {
                Angle azimuth = new Angle();
                WorldDistance range = new WorldDistance();
                cartesianToPolar(this._x, this._y, azimuth, range);
                Angle azmth = azimuth + value;
                polarToCartesian( azmth, range, this._x, this._y);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Range (linear distance) from the origin to this point in the Cartesian x-z plane
        /// </summary>
        public WorldDistance Range
        {
            get
            {
                WorldDistance result;
                Angle azimuth = new Angle();
                result = new WorldDistance();
                cartesianToPolar(this._x, this._y, azimuth, result);
                GC.KeepAlive(this);
                return result;
            }

            // The value given is added to the current range rather than replacing it, and the
            // bearing is kept. If the sum is negative, polarToCartesian clamps it and the point
            // moves to the origin.
            set
            {
                WorldDistance range;
                Angle azimuth = new Angle();
                range = new WorldDistance();
                cartesianToPolar(this._x, this._y, azimuth, range);
                // This works on raw metre values, so the result does not depend on the unit
                // subclass of value.
                WorldDistance r = new WorldDistance(range._meterValue + value._meterValue);
                polarToCartesian( azimuth, r, this._x, this._y);
                GC.KeepAlive(this);
            }
        }


        #region Conversions
        /// <summary>
        /// Converts azimuth/distance into x- and y-coordinates
        /// </summary>
        static internal void polarToCartesian(Angle azimuth, WorldDistance range, WorldDistance x, WorldDistance y)
        {
            // Azimuth is a compass bearing: zero points along +y and it grows clockwise. This
            // turns it into a maths angle measured anticlockwise from +x. For example, azimuth 90°
            // gives rAngle 0, so the point lies on +x; azimuth 0 gives rAngle π/2, so the point
            // lies on +y.
            double rAngle = Math.PI / 2.0 - azimuth.Radians;
			double rDistance = range._meterValue;
            // A negative range is clamped to zero, so the point collapses onto the origin and the
            // sign is lost. A later range read back through cartesianToPolar is therefore never
            // negative.
            if (rDistance < 0) {
                rDistance = 0;
            }
            // The result is written into the x and y objects that the caller passes in, so callers
            // must pass objects already allocated. With range 10 m and azimuth 90°, x becomes 10
            // and y becomes about 0.
            x._meterValue = Math.Cos(rAngle) * rDistance;
            y._meterValue = Math.Sin(rAngle) * rDistance;
        }


        /// <summary>
        /// Converts x- and y-coordinates into azimuth/distance
        /// </summary>
        static internal void cartesianToPolar(WorldDistance x, WorldDistance y, Angle azimuth, WorldDistance range)
        {
			double xValue = x._meterValue;
			double yValue = y._meterValue;
			// calculate the hypontenus
			double rangeValue = Math.Sqrt(yValue * yValue + xValue * xValue);

			// calc the angle relative to the true north, bottom to top, going clockwise
			double angleValue;
			// At the origin the bearing has no direction, so it is fixed at zero rather than taken
			// from Atan2.
			if (rangeValue == 0)
				azimuth.Radians = 0;
			else
			{
				// Atan2 returns a maths angle in the range (-π, π]. Subtracting it from π/2 turns
				// it back into a bearing measured clockwise from +y. For example, the point (x=0,
				// y=-5) gives π/2 - (-π/2) = π, which is 180°.
				angleValue = Math.PI/2.0 - Math.Atan2( yValue, xValue);

				// need to wrap numbers into range of 0-360.
				while (angleValue < 0)
					angleValue += Math.PI * 2;
				// After the loops the azimuth always lies in [0, 2π). A bearing of -π/2 becomes
				// 3π/2, which is 270°.
				while (angleValue >= Math.PI * 2)
					angleValue -= Math.PI * 2.0;
				azimuth.Radians = angleValue;
			}
			// Range is the Euclidean length and is never negative. For example, (3, 4) gives 5.
			range._meterValue = rangeValue;
        }

        #endregion
    };
}
