              /*
               * Wraps a native world polygon, inheriting WorldArea's fill-color behaviour and
               * exposing the wrapped native pointer typed as a polygon.
               */
              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatWorldPolygon">	
    /// Represents a InterMAPhics Category Object #IVC.WORLD_POLYGON.
    /// </summary>
    public class WorldPolygon : WorldArea
    {
        public unsafe InterMAPhics.WorldPolygon* getNativeObject()
        {
            return (InterMAPhics.WorldPolygon*)base.getNativeObject();
        }
    };
}
