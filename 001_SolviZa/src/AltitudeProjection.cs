using InterMAPhicsSharp;

namespace SolviZa
{
    /// <summary>Represents an altitude projection, when supported by the libraries.</summary>
    public class AltitudeProjection : Projection
    {
        ///<summary>This internal field is used to cache the type.</summary>
        internal AltitudeProjectionType _altitudeProjectionType;

        /// <summary>
        /// This enum has only one member, so the cached type is always ProjectionGVNSP unless it is
        /// set to a cast value.
        /// </summary>
        public enum AltitudeProjectionType
        {
            ProjectionGVNSP = 0
        };

        /// <summary>Returns an enumerated value for the projection's type.</summary>
        public virtual AltitudeProjectionType TypeOfAltitudeProjection
        {
            // Returns the cached field without querying the native projection.
            get { return _altitudeProjectionType; }
        }

        public unsafe InterMAPhics.Projection* getNativeObject()
        {
            return (InterMAPhics.Projection*)base.getNativeObject();
        }
    }
}
