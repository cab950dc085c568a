              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatGeoLine3D">	
    /// Represents a InterMAPhics Category Object #IVC::GEO_LINE_3D.
    /// </summary>
    public class GeoLine3D : GeoPrimitive3D
    {
        /// <summary>
        /// Holds the managed style so it stays reachable while the native line uses it; the remarks
        /// say a LineStyle must not be shared among objects.
        /// </summary>
        private LineStyle _lineStyle;
        /// <summary cref="IVC.CatGeoLine3D::setLineStyle()">	
        /// Sets the line styling.
        /// </summary>
        /// <param name="style">The line style. Also sets the fill style if a fill type is used.</param>
        /// <remarks>
        /// This method sets the stroke color, dash pattern, line width, and 
        /// line style type, as well as the fill style for the area.
        ///<p>Because line rendering is client specific (implementation specific) some of the
        ///styles may not be applicable (e.g., feathering). Setting the line
        ///style is not necessary and will default to a couple of settings.</p>
        ///<p>If the style requested is fsFill or fsFillAndOutline, the
        ///properties of the LineStyle #fillProperties are used for the two style types 
        ///(respectively), but if another fill style is required, only the fillStyle
        ///#fillStyle#"&nbsp;"#fillProperties field may be updated (and the field is optional
        ///when filling with a solid color).</p>
        ///<p>A LineStyle may not be shared among IvcObjects.</p>
        /// </remarks>
        /// <summary cref="IVC.CatGeoLine3D::getLineStyle()">	
        /// Gets the styles applied to a path when rendering.
        /// </summary>
        /// <returns>Returns the line style.</returns>
        public virtual unsafe LineStyle Style
        {
            set
            {
                // A null style is ignored and the current native style is kept.
                if (value != null)
                {
                    _lineStyle=value;
                    InterMAPhics.GeoLine3D.gline3dSetStyle(getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }
            get
            {
                // Rebuilds the wrapper from the native style on every read, so it may not be the
                // same instance that was set.
                InterMAPhics.LineStyle* nativeLineStyle = InterMAPhics.GeoLine3D.gline3dGetStyle(getNativeObject());
                if (nativeLineStyle != null)
                {
                    _lineStyle = LineStyle.getLineStyle(nativeLineStyle);
                }
                else
                {
                    _lineStyle = null;
                }
                return _lineStyle;
            }
        }
        /// <summary cref="IVC.CatGeoLine3D::setLineWidth()">	
        /// Sets the width of the line (in pixels).
        /// </summary>
        /// <param name="lineWidth">The width of the line.</param>
        /// <summary cref="IVC.CatGeoLine3D::getLineWidth()">	
        /// Gets the width of the line(in pixels).
        /// </summary>
        /// <returns>Returns the width of the line. </returns>
        public virtual unsafe UInt32 LineWidth
        {
            get
            {
                uint retVal=InterMAPhics.GeoLine3D.gline3dGetLineWidth(getNativeObject());
                GC.KeepAlive(this);
                return retVal;
            }
            set
            {
                // The width is in pixels and is passed on without checks.
                InterMAPhics.GeoLine3D.gline3dSetLineWidth(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Reinterprets the base pointer as a GeoLine3D without a type check.
        /// </summary>
        public unsafe InterMAPhics.GeoLine3D* getNativeObject()
        {
            return (InterMAPhics.GeoLine3D*)base.getNativeObject();
        }
    };
}
