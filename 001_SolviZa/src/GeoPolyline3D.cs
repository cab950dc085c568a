using InterMAPhics;

namespace SolviZa
{
    /// \ingroup CLI_Geometry
    /// <summary>
//! <a href="http://localhost:1313/LookAtInterMAPhics/help/doc/developer_guide/IVC_Geometry_API.html#3-D_Polyline">IVC 3-D Polyline Geometry</A>
    /// </summary>
    public class GeoPolyline3D : GeoLine3D
    {
        /// <summary>
        /// Hides the base accessor with a pointer typed as a 3-D polyline.
        /// </summary>
        public unsafe new InterMAPhics.GeoPolyline3D *getNativeObject()
        {
                return (InterMAPhics.GeoPolyline3D *)base.getNativeObject();
        }
    }

}
