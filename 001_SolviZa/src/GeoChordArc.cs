using InterMAPhics;

namespace SolviZa
{

    /// <summary>
//! <a href="http://localhost:1313/LookAtInterMAPhics/help/doc/developer_guide/IVC_Geometry_API.html#Chord_Arc">IVC Chord Arc Geometry</A>
    /// </summary>
    /// \ingroup CLI_Geometry
    public class GeoChordArc : GeoArea
    {
        /// <summary>
        /// Hides the base accessor and casts its pointer to the chord arc type.
        /// </summary>
        public unsafe new InterMAPhics.GeoChordArc *getNativeObject()
        {
                return (InterMAPhics.GeoChordArc *)base.getNativeObject();
        }
    }

}
