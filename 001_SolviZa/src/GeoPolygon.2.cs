using System;
using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// Making a polygon from its corner points and reading them back. The points are kept on the
	/// native object as latitude/longitude pairs in radians, where the engine's intersection tests
	/// read them.
	/// </summary>
	public partial class GeoPolygon
	{
		private WorldDistance _resolution = new WorldDistance();

		public GeoPolygon()
			: this(new List<GeoPoint>())
		{
		}

		public GeoPolygon(List<GeoPoint> positions)
			: this(positions, new WorldDistance())
		{
		}

		public unsafe GeoPolygon(List<GeoPoint> positions, WorldDistance resolution)
		{
			setNativeObject(InterMAPhics.Native.Create());
			_resolution = resolution;
			Positions = positions;
		}

		/// <summary>
		/// The largest length of an edge before it is split along the earth's surface; zero keeps
		/// the edges as given.
		/// </summary>
		public WorldDistance Resolution
		{
			get
			{
				return _resolution;
			}
		}

		public unsafe List<GeoPoint> Positions
		{
			get
			{
				return getPoints();
			}
			set
			{
				double[] radians = new double[value.Count * 2];
				for (int i = 0; i < value.Count; i++)
				{
					radians[2 * i] = value[i].Latitude.Radians;
					radians[2 * i + 1] = value[i].Longitude.Radians;
				}
				InterMAPhics.Native.Set(getNativeObject(), "Positions", radians);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// The corner points, in the order they were given.
		/// </summary>
		public unsafe List<GeoPoint> getPoints()
		{
			double[] radians = InterMAPhics.Native.Get<double[]>(getNativeObject(), "Positions") ?? new double[0];
			List<GeoPoint> points = new List<GeoPoint>(radians.Length / 2);
			for (int i = 0; i + 1 < radians.Length; i += 2)
				points.Add(new LatLongPoint(new Angle(radians[i]), new Angle(radians[i + 1])));
			GC.KeepAlive(this);
			return points;
		}
	}
}
