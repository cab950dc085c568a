/*
 * Exposes a native ellipse to managed code: getNativeObject hides the base version and returns the
 * base native pointer cast to the ellipse type.
 */
using InterMAPhics;

namespace SolviZa
{
    /// <summary>
//! <a href="http://localhost:1313/LookAtInterMAPhics/help/doc/developer_guide/IVC_Geometry_API.html#Ellipse">IVC Ellipse Geometry</A>
    /// </summary>
    /// \ingroup CLI_Geometry
    public class GeoEllipse : GeoArea
    {
        public unsafe new InterMAPhics.GeoEllipse *getNativeObject()
        {
                return (InterMAPhics.GeoEllipse *)base.getNativeObject();
        }
    }

}
