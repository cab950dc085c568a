              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatWorldArea">	
    /// Represents a InterMAPhics Category Object #IVC.WORLD_POLYGON.
    /// </summary>
    public abstract class WorldArea : WorldPrimitive
    {
        /// <summary>	
        /// Values.
        /// </summary>
        public enum EdgeAlignment
        {
            /// <summary>	
            /// For no inset, the value is EdgeCentered.
            /// </summary>
            EdgeCentered,
            /// <summary>	
            /// For an inset, the value is EdgeOutside.
            /// </summary>
            EdgeOutside,
        };


    private LineStyle _lineStyle;
    private FillStyle _fillStyle;
    /// <summary>
    /// When set, this takes precedence over the native fill colour in FillColor.
    /// </summary>
    private DynamicColor _dynamicFillColor;

                /// <summary cref="IVC.CatWorldArea::getFillColor()">
                /// Gets the color of the fill color for polygons (inside for rings).
                /// </summary>
                /// <returns>
                /// An RGBA color value to compute the fill 
                /// color of polygons, or the inside color for rings.
                /// </returns>
                /// <remarks>When you support a blend fill color you can override this method to return the desired color.</remarks>
        public virtual unsafe Color FillColor
        {
            get
            {
                // A dynamic colour is returned as it is, without asking the engine, so the native
                // fill is ignored while it is set.
                if (_dynamicFillColor != null)
                {
                    GC.KeepAlive(this);
                    return _dynamicFillColor;
                }
                // Otherwise the native fill is read as RGBA and wrapped in a new Color each time.
                uint result = InterMAPhics.WorldArea.wareaGetFillColor(getNativeObject(),InterMAPhics.Color.ColorFormat.cf_RGBA);
                GC.KeepAlive(this);
                return new Color(result);
            }
        
        }

        /// <summary>
        /// Shared by subclasses, which cast the result further to their own native types.
        /// </summary>
        public unsafe InterMAPhics.WorldArea* getNativeObject()
        {
            return (InterMAPhics.WorldArea*)base.getNativeObject();
        }

    }

}
