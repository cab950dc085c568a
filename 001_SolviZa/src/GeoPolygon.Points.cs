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
				InterMAPhics.Native.Set(getNativeObject(), "Positions", toRadians(value));
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// The corner points, in the order they were given.
		/// </summary>
		public unsafe List<GeoPoint> getPoints()
		{
			List<GeoPoint> points = fromRadians(InterMAPhics.Native.Get<double[]>(getNativeObject(), "Positions"));
			GC.KeepAlive(this);
			return points;
		}
	}
}
