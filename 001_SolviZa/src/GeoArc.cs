using InterMAPhics;

namespace SolviZa
{
    /// \ingroup CLI_Geometry
    /// <summary>
//! <a href="http://localhost:1313/LookAtInterMAPhics/help/doc/developer_guide/IVC_Geometry_API.html#Arc">IVC Arc Geometry</A>
    /// </summary>
    public class GeoArc : GeoLine
    {
        /// <summary>
        /// Hides the base accessor and casts its pointer to the arc type.
        /// </summary>
        public unsafe new InterMAPhics.GeoArc *getNativeObject()
        {
                return (InterMAPhics.GeoArc *)base.getNativeObject();
        }
    }

}
