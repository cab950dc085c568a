/*
 * Sets how a native image map set is placed on the earth: the projection override mode, a zone
 * number, an ID value, UTM corner bounds, resolution and position, and a map info file. Explicit
 * switches translate the managed ProjectionType enum to and from the native Projection values,
 * with NoOverride as the fallback in both directions. Corner and coordinate values go straight to
 * native setters, and clearOverrides passes the native object to DisposeImageMapSet.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class NativeImageMapSet : NativeMapSet
	{
		public enum ProjectionType
		{
			NoOverride,
			Geographic,
			UTM
		}

		public int utmZone
		{
			get
			{
				unsafe
				{
					int result = Module1.GetImageMapWidth(getNativeObject());
					GC.KeepAlive(this);
					return result;
				}
			}
			set
			{
				unsafe
				{
					// Only zones 1 through 60 reach the native setter. For example, 33 is passed
					// on, while 0 or 61 is dropped with no error.
					if (value >= 1 && value <= 60)
					{
						Module1.SetImageMapLevel(getNativeObject(), value);
					}
					GC.KeepAlive(this);
				}
			}
		}

		public ProjectionType Projection
		{
			get
			{
				unsafe
				{
					ProjectionType result;
					// Native projection values not matched below fall to the default case and read
					// as NoOverride.
					switch (Module1.GetImageMapProjection(getNativeObject()))
					{
						case InterMAPhics.NativeImageMapSet.Projection.PROJ_OVERRIDE_FALSE:
							result = ProjectionType.NoOverride;
							break;
						case InterMAPhics.NativeImageMapSet.Projection.PROJ_OVERRIDE_TRUE:
							result = ProjectionType.Geographic;
							break;
						case InterMAPhics.NativeImageMapSet.Projection.PROJ_OVERRIDE_UTM:
							result = ProjectionType.UTM;
							break;
						default:
							result = ProjectionType.NoOverride;
							break;
					}
					GC.KeepAlive(this);
					return result;
				}
			}
			set
			{
				unsafe
				{
					// Starts at PROJ_OVERRIDE_FALSE, so NoOverride and any value outside the enum
					// both write the no-override native setting.
					InterMAPhics.NativeImageMapSet.Projection native_value = InterMAPhics.NativeImageMapSet.Projection.PROJ_OVERRIDE_FALSE;
					if (value == ProjectionType.Geographic)
					{
						native_value = InterMAPhics.NativeImageMapSet.Projection.PROJ_OVERRIDE_TRUE;
					}
					else if (value == ProjectionType.UTM)
					{
						native_value = InterMAPhics.NativeImageMapSet.Projection.PROJ_OVERRIDE_UTM;
					}
					Module1.SetImageMapProjection(getNativeObject(), native_value);
					GC.KeepAlive(this);
				}
			}
		}

		public int ProjectionID
		{
			get
			{
				unsafe
				{
					int result = Module1.GetImageMapLayerCount(getNativeObject());
					GC.KeepAlive(this);
					return result;
				}
			}
			set
			{
				unsafe
				{
					// The value is passed through with no validation.
					Module1.IsImageMapLayerVisible(getNativeObject(), value);
					GC.KeepAlive(this);
				}
			}
		}

		public unsafe InterMAPhics.NativeImageMapSet* getNativeObject()
		{
			return (InterMAPhics.NativeImageMapSet*)base.getNativeObject();
		}

		/// <summary>
		/// Arguments go in northing then easting order, bottom-left corner first and top-right
		/// corner second.
		/// </summary>
		public unsafe void setUTMCorners(double bottomLeftNorthing, double bottomLeftEasting, double topRightNorthing, double topRightEasting)
		{
			Module1.SetImageMapBounds(getNativeObject(), bottomLeftNorthing, bottomLeftEasting, topRightNorthing, topRightEasting);
			GC.KeepAlive(this);
		}

		public unsafe void setWorldCoords(double resolutionX, double resolutionY, double positionX, double positionY)
		{
			Module1.SetImageMapExtent(getNativeObject(), resolutionX, resolutionY, positionX, positionY);
			GC.KeepAlive(this);
		}

		public unsafe void clearOverrides()
		{
			Module1.DisposeImageMapSet(getNativeObject());
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool loadMapInfoFile(string file)
		{
			// Returns the native success flag for opening the file; the path buffer is freed
			// whether or not the open succeeded.
			sbyte* static_file = (sbyte*)Marshal.StringToHGlobalAnsi(file).ToPointer();
			bool result = Module1.OpenImageMapSet(getNativeObject(), static_file);
			IntPtr file_ptr = new IntPtr(static_file);
			Marshal.FreeHGlobal(file_ptr);

			GC.KeepAlive(this);
			return result;
		}
	}
}
