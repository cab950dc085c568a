/*
 * Exposes a native sector arc: getNativeObject hides the base method and returns its pointer cast
 * to the sector arc type.
 */
using InterMAPhics;


namespace SolviZa
{
    /** <a href="http://localhost:1313/LookAtSolviZa/doc/html/IVC_Geometry_API.html#Sector_Arc">IVC Sector Arc Geometry</A>
    * \ingroup CLI_Geometry
    */
    public class GeoSectorArc : GeoArea
    {
        public unsafe new InterMAPhics.GeoSectorArc *getNativeObject()
        {
                return (InterMAPhics.GeoSectorArc *)base.getNativeObject();
        }
    }

}
