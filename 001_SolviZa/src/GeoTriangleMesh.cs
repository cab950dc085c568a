/*
 * Exposes a native triangle mesh by returning the base pointer cast to its type.
 */
using InterMAPhics;

namespace SolviZa {
    public class GeoTriangleMesh : GeoArea {
        public unsafe new InterMAPhics.GeoTriangleMesh* getNativeObject()
        {
                return (InterMAPhics.GeoTriangleMesh*)base.getNativeObject();
        }
    }
}
