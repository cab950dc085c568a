using System;
using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// What the overlays set on shapes and read back: outline size, edge width and fill of areas,
	/// line width and points of lines, the place of a marker. Kept on the native object; points as
	/// latitude/longitude pairs in radians, as GeoPolygon keeps them.
	/// </summary>
	public abstract partial class Primitive
	{
		public unsafe uint PrimitiveOutlineSize
		{
			get
			{
				uint size = InterMAPhics.Native.Get<uint>(base.getNativeObject(), "PrimitiveOutlineSize");
				GC.KeepAlive(this);
				return size;
			}
			set
			{
				InterMAPhics.Native.Set(base.getNativeObject(), "PrimitiveOutlineSize", value);
				GC.KeepAlive(this);
			}
		}

		internal static double[] toRadians(List<GeoPoint> points)
		{
			double[] radians = new double[points.Count * 2];
			for (int i = 0; i < points.Count; i++)
			{
				radians[2 * i] = points[i].Latitude.Radians;
				radians[2 * i + 1] = points[i].Longitude.Radians;
			}
			return radians;
		}

		internal static List<GeoPoint> fromRadians(double[] radians)
		{
			List<GeoPoint> points = new List<GeoPoint>();
			for (int i = 0; radians != null && i + 1 < radians.Length; i += 2)
				points.Add(new LatLongPoint(new Angle(radians[i]), new Angle(radians[i + 1])));
			return points;
		}
	}

	public abstract partial class GeoPrimitive
	{
		/// <summary>
		/// The smallest latitude/longitude box round the points of the shape (its first corner the
		/// south-west one); null for a shape with no points.
		/// </summary>
		public unsafe GeoExtent Extent
		{
			get
			{
				double[] radians = InterMAPhics.Native.Get<double[]>(base.getNativeObject(), "Positions") ?? InterMAPhics.Native.Get<double[]>(base.getNativeObject(), "Position");
				GC.KeepAlive(this);
				List<GeoPoint> points = fromRadians(radians);
				if (points.Count == 0)
					return null;
				double south = double.MaxValue, west = double.MaxValue, north = double.MinValue, east = double.MinValue;
				foreach (GeoPoint point in points)
				{
					south = Math.Min(south, point.Latitude.Radians);
					north = Math.Max(north, point.Latitude.Radians);
					west = Math.Min(west, point.Longitude.Radians);
					east = Math.Max(east, point.Longitude.Radians);
				}
				return new GeoExtent(new LatLongPoint(new Angle(south), new Angle(west)), new LatLongPoint(new Angle(north), new Angle(east)));
			}
		}
	}

	public abstract partial class GeoArea
	{
		public unsafe uint EdgeWidth
		{
			get
			{
				uint width = InterMAPhics.Native.Get<uint>(getNativeObject(), "EdgeWidth");
				GC.KeepAlive(this);
				return width;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "EdgeWidth", value);
				GC.KeepAlive(this);
			}
		}

		public unsafe FillStyle Fill
		{
			get
			{
				return _fillStyle;
			}
			set
			{
				_fillStyle = value;
				InterMAPhics.Native.Set(getNativeObject(), "Fill", value == null ? IntPtr.Zero : (IntPtr)value.getNativeObject());
				GC.KeepAlive(this);
			}
		}
	}

	public partial class GeoLine
	{
		public unsafe uint LineWidth
		{
			get
			{
				uint width = InterMAPhics.Native.Get<uint>(getNativeObject(), "LineWidth");
				GC.KeepAlive(this);
				return width;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "LineWidth", value);
				GC.KeepAlive(this);
			}
		}

		public unsafe void setPoints(List<GeoPoint> points)
		{
			InterMAPhics.Native.Set(getNativeObject(), "Positions", toRadians(points));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Adds a point at the end of the line.
		/// </summary>
		public void append(GeoPoint point)
		{
			List<GeoPoint> points = getPoints();
			points.Add(point);
			setPoints(points);
		}

		public unsafe List<GeoPoint> getPoints()
		{
			List<GeoPoint> points = fromRadians(InterMAPhics.Native.Get<double[]>(getNativeObject(), "Positions"));
			GC.KeepAlive(this);
			return points;
		}
	}

	public partial class GeoMarker
	{
		public unsafe GeoPoint Point
		{
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "Position", new double[] { value.Latitude.Radians, value.Longitude.Radians });
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// The places of the marker: its position, if it has one.
		/// </summary>
		public unsafe List<GeoPoint> getPoints()
		{
			List<GeoPoint> points = fromRadians(InterMAPhics.Native.Get<double[]>(getNativeObject(), "Position"));
			GC.KeepAlive(this);
			return points;
		}
	}

	/// <summary>
	/// Where a group of map content stands and how it is turned.
	/// </summary>
	public partial class GeoGroup
	{
		public unsafe GeoPoint Position
		{
			get
			{
				List<GeoPoint> points = Primitive.fromRadians(InterMAPhics.Native.Get<double[]>(getNativeObject(), "Position"));
				GC.KeepAlive(this);
				return points.Count > 0 ? points[0] : null;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "Position", new double[] { value.Latitude.Radians, value.Longitude.Radians });
				GC.KeepAlive(this);
			}
		}

		public unsafe Angle Orientation
		{
			get
			{
				double radians = InterMAPhics.Native.Get<double>(getNativeObject(), "Orientation");
				GC.KeepAlive(this);
				return new Angle(radians);
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "Orientation", value.Radians);
				GC.KeepAlive(this);
			}
		}
	}

	public partial class DisplayObject
	{
		/// <summary>
		/// Whether the object is drawn; a new object is hidden until shown.
		/// </summary>
		public unsafe bool Visibility
		{
			get
			{
				bool visible = InterMAPhics.Native.Get<bool>(base.getNativeObject(), "Visibility");
				GC.KeepAlive(this);
				return visible;
			}
			set
			{
				InterMAPhics.Native.Set(base.getNativeObject(), "Visibility", value);
				GC.KeepAlive(this);
			}
		}
	}

	public partial class ScreenString
	{
		/// <summary>
		/// Where the text stands, in pixels from the place of the group it is in.
		/// </summary>
		public unsafe ScreenPoint Position
		{
			get
			{
				int[] pixels = InterMAPhics.Native.Get<int[]>(getNativeObject(), "Position") ?? new int[2];
				GC.KeepAlive(this);
				return new ScreenPoint(pixels[0], pixels[1]);
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "Position", new int[] { value.X.PixelValue, value.Y.PixelValue });
				GC.KeepAlive(this);
			}
		}
	}
}
