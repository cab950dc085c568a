using System;
using SolviZa;

namespace SolviZa
{
    /// <summary>
    /// Class for adding S-57 soundings to a map layer.
    /// </summary>
    /// <remarks> This class is used for adding S-57 leaders where S-57 style soundings are necessary.</remarks>
    public class S57Soundings : GeoPrimitive
    {
        /// <summary>
        /// Get or set the sounding's unit of measure (feet or meters).
        /// </summary>
        /// <remarks>
        /// If "BaseObject::UnitsOfMeasureFeet" is choosed then the sounding value entered is
        /// converted from feet to meters and stored internally as s57Units.  Adding the sounding
        /// into the base source qualifies and normalizes the S-57 formatted data.  A normalized 
        /// value is stored in the s-57 attribute VALSOU.  
        /// </remarks>
        unsafe public BaseObject.UnitsOfMeasure SoundingUnits
        {
			get{ 
				// The units enum is cast straight between its managed and native forms, so the
				// numbers must match.
				InterMAPhics.Object.UnitsOfMeasure uom = InterMAPhicsCPP.S57Soundings_S57Soundings_soundingUnits ((InterMAPhics.S57Soundings*)(getNativeObject()));
				GC.KeepAlive(this);
				return (BaseObject.UnitsOfMeasure)uom;
			}
			
			set
			{
				// Per the remarks, choosing feet makes the native side convert entered values to
				// meters.
				InterMAPhicsCPP.S57Soundings_S57Soundings_setSoundingUnits ((InterMAPhics.S57Soundings*)(getNativeObject()), (InterMAPhics.Object.UnitsOfMeasure)value);
				GC.KeepAlive(this);
			}
		}

		unsafe public new InterMAPhics.S57Soundings *getNativeObject()
		{
			return (InterMAPhics.S57Soundings*)base.getNativeObject ();
		}
    }
}
