/*
 * Exposes the color table of a native S-57 chart layer as a managed property, translating between
 * the nested ColorType enum and the native InterMAPhics.S57MapLayer.ColorType, and reaching the
 * native layer through a typed cast of the base MapLayer pointer.
 */
using System;
using SolviZa;

namespace SolviZa
{
    /// <summary>
    /// S-57 vector chart and ENC layer
    /// </summary>
    public class S57MapLayer : MapLayer
    {
        /// <summary>
        /// Color types
        /// </summary>
        public enum ColorType
        {
            /// <summary>
            /// Only DAY, NIGHT and DUSK are translated by ColorTable; CUSTOM has no mapping in
            /// either direction.
            /// </summary>
            DAY = 0, ///< day color table
            NIGHT = 1, ///< night color table
            DUSK = 2, ///< dusk color table
            CUSTOM = 3, ///< custom color table
        };
        /// <summary>
        /// Typed as System.Enum, so values arrive boxed. The setter matches with Equals, which
        /// needs the same enum type and value, so CUSTOM or a value of another enum type leaves the
        /// native table unchanged.
        /// </summary>
        public System.Enum ColorTable
        {
            get
            {
                unsafe
                {
                    switch (InterMAPhics.Interop.S57MapLayer.S57MapLayer_getColorTable(this.getNativeObject()))
                    {
                        case InterMAPhics.S57MapLayer.ColorType.DAY:
                           
                            GC.KeepAlive(this);
                            return ColorType.DAY;

                        case InterMAPhics.S57MapLayer.ColorType.NIGHT:
                            GC.KeepAlive(this);
                            return ColorType.NIGHT;

                        case InterMAPhics.S57MapLayer.ColorType.DUSK:
                            GC.KeepAlive(this);
                            return ColorType.DUSK;

                        // Any native value other than the three above is reported as DAY.
                        default:
                            return ColorType.DAY;

                    }
                }

                
            }
            set
            {
                unsafe
                {
                    if (ColorType.DAY.Equals(value))
                    {
                        InterMAPhics.Interop.S57MapLayer.S57MapLayer_setColorTable(this.getNativeObject(), InterMAPhics.S57MapLayer.ColorType.DAY);
                    }
                    else if (ColorType.NIGHT.Equals(value))
                    {
                        InterMAPhics.Interop.S57MapLayer.S57MapLayer_setColorTable(this.getNativeObject(), InterMAPhics.S57MapLayer.ColorType.NIGHT);
                    }
                    else if (ColorType.DUSK.Equals(value))
                    {
                        InterMAPhics.Interop.S57MapLayer.S57MapLayer_setColorTable(this.getNativeObject(), InterMAPhics.S57MapLayer.ColorType.DUSK);
                    }
                }
                GC.KeepAlive(this);
            }

        }
        /// <summary>
        /// Casts the base layer pointer to the native S-57 type; the cast is unchecked, so the
        /// layer must have been created natively as an S57MapLayer.
        /// </summary>
        public unsafe InterMAPhics.S57MapLayer *getNativeObject()
        {
            InterMAPhics.S57MapLayer *myObject = (InterMAPhics.S57MapLayer *)base.getNativeObject();
            return myObject;
        }

    }
}
