namespace SolviZa
{
    /// <summary>
    /// Result of a closest-point-of-approach calculation: the time until it is reached, the
    /// separation at that moment and where each of the two models is then. Values are fixed at
    /// construction.
    /// </summary>
    public class CPAData
    {
        #region fields

        // Time to CPA (in seconds)
        private long time;

        // distance when closest point in time is reached	
        private WorldDistance distance;

        // CPA's position of the first model
        private GeoPoint3D closestPointOfApproachFirstModel;

        // CPA's position of the second model
        private GeoPoint3D closestPointOfApproachSecondModel;

        #endregion

        /// <summary>
        /// time is whole seconds from the moment of the calculation; zero is used both when the
        /// models are already at their closest and when no approach occurs.
        /// </summary>
        public CPAData(WorldDistance distance, long time, GeoPoint3D cpaFirst, GeoPoint3D cpaSecond)
        {
            this.time = time;
            this.distance = distance;
            closestPointOfApproachFirstModel = cpaFirst;
            closestPointOfApproachSecondModel = cpaSecond;
        }

        /// <summary>
        /// Gets the timeOfCPA.
        /// </summary>
        public long getTime()
        {
            return time;
        }

        /// <summary>
        /// Gets the distanceOfCPA.
        /// </summary>
        public WorldDistance getDistance()
        {
            return distance;
        }

        /// <summary>
        /// Gets the closestPointOfApproachFirstModel.
        /// </summary>
        public GeoPoint3D getFirstModelCPA()
        {
            return closestPointOfApproachFirstModel;
        }

        /// <summary>
        /// Gets the closestPointOfApproachSecondModel.
        /// </summary>
        public GeoPoint3D getSecondModelCPA()
        {
            return closestPointOfApproachSecondModel;
        }
    }
}
