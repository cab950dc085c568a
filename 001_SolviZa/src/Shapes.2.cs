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
}
