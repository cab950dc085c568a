using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    /// The NetCDFMapSource class provides a means of loading and rendering information from a NetCDF source.
    /// </summary>
    public class NetCDFMapSource : TiledMapSource
    {
		/// <summary>
		/// Select the color mode of the NetCDF/AML map
		/// </summary>
		unsafe public ColorMode NetCDFColorMode
		{
			get
			{
				// Grayscale is the fallback for any native mode other than grayscale or color.
				ColorMode mode = ColorMode.colorModegrayscale;
				// This does not check for a null native object first, unlike the S-57 wrappers.
				InterMAPhics.ColorMode nativeMode = InterMAPhicsCPP.NetCDFMapSource_NetCDFMapSource_NetCDFColorMode((InterMAPhics.NetCDFMapSource*)(getNativeObject()));
				if (nativeMode ==  InterMAPhics.ColorMode.colorModegrayscale)
					mode = ColorMode.colorModegrayscale;
				else if (nativeMode ==  InterMAPhics.ColorMode.colorModeColor)
					mode = ColorMode.colorModeColor;

				GC.KeepAlive(this);
				return mode;
			}
		}

		/// <summary>
		/// Derived sources override this, as AMLMapSource does.
		/// </summary>
		public override MapType TypeOfMap
		{
			get { return MapType.NetCDFMap; }
		}

		/// <summary>
		/// Returns the current weighting value for the NetCDF map source.  
		/// </summary>
		/// <remarks>
		/// The value returned will be between 0 and 100, inclusive.  The value controls the amount of 'mushiness' in the 
		/// NetCDF map.  A value of 0 makes the map very blurry, while a value of 100 is very crisp.  This value is only valid
		/// for bi-linear images.  A value of 50 is used for bi-linear images by default.  The Intensity is not valid for near-neighbor
		/// images and will always return 50.
		/// </remarks>
		/// <returns>A confidence value between 0 and 100 based on surrounding tile images.</returns>
		unsafe public int Intensity
        {
            get{ 
				int intensity = InterMAPhicsCPP.NetCDFMapSource_NetCDFMapSource_Intensity((InterMAPhics.NetCDFMapSource*)getNativeObject());

				GC.KeepAlive(this);
				return intensity;
            }
        }

		/// <summary>
		/// Use to specify a user-defined no-data value to the map source.
		/// </summary>
		/// <remarks> 
		/// In the case where a no-data value is not specified in the map source or a user needs to override the existing
		/// no-data value, this function will enable a user to specify a no-data value.
		/// <para>
		/// This function can fail if the map source is not a symbol map source, if enable is false, or if the associated netCDF
		/// file has data types that are not unsigned char, signed char, short, int, or float.
		/// </para>
		/// <para>
		/// Since: version 1.3.8
		/// </para>
		/// </remarks>
		/// <param name="enable">True to override the existing no-data value.</param>
		/// <param name="value">The value that should be used as the no-data value.</param>
		unsafe public void setNoDataValue([MarshalAs(UnmanagedType.U1)]bool enable, double value)
        {
			// As its remarks say, this call can fail for sources that are not symbol sources, or
			// when enable is false.
			InterMAPhicsCPP.NetCDFMapSource_NetCDFMapSource_setNoDataValue((InterMAPhics.NetCDFMapSource*)getNativeObject(), enable, value);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Check if a no-data value is associated with the source.
		/// </summary>
		/// <remarks>
		/// This function will return true if a no-data value is associated with this map source either from the map file itself or if a user
		/// has defined a no-data value using the setNoDataValue function above.
		/// <para>
		/// This function will initialize the metadata for the file. For more information on metadata, see the Metadata documentation.
		/// </para>
		/// <para>
		/// Since: version 1.3.8
		/// </para>
		/// </remarks>
		/// <returns>Returns true if a no-data value is associated with the map source.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool hasNoDataValue()
		{
			bool hasValue = InterMAPhicsCPP.NetCDFMapSource_NetCDFMapSource_hasNoDataValue((InterMAPhics.NetCDFMapSource*)getNativeObject());
			GC.KeepAlive(this);
			return hasValue;
		}

		/// <summary>
		/// Return the no-data value associated with this map source.
		/// </summary>
		/// <remarks>
		/// This function will return the no-data value associated with the map source. If there is no no-data value associated with the map source this
		/// function will raise an exception if the SimpleError class is included.
		/// <para>
		/// Since: version 1.3.8
		/// </para>
		/// </remarks>
		/// <returns>The no-data value.</returns>
		unsafe public double getNoDataValue()
		{
			// Check hasNoDataValue first. When there is no such value, the outcome depends on the
			// native error handling.
			double value = InterMAPhicsCPP.NetCDFMapSource_NetCDFMapSource_getNoDataValue((InterMAPhics.NetCDFMapSource*)getNativeObject());
			GC.KeepAlive(this);
			return value;
		}

		/// <summary>
		/// Hides the base accessor with a typed pointer, so callers do not have to cast.
		/// </summary>
		unsafe public new InterMAPhics.NetCDFMapSource* getNativeObject()
		{
			return (InterMAPhics.NetCDFMapSource*)base.getNativeObject();
		}
    }
}
