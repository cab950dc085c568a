/*
 * Exposes a native screen arc: getNativeObject returns the base pointer cast to the screen arc
 * type.
 */
using InterMAPhics;

namespace SolviZa
{

    // InterMAPhics arc.
    /// \ingroup CLI_Geometry
    public class ScreenArc : ScreenLine
    {
        public unsafe new InterMAPhics.ScreenArc *getNativeObject()
        {
                return (InterMAPhics.ScreenArc *)base.getNativeObject();
        }
    }

}
