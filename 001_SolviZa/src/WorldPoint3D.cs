/*
 * Holds a 3D world position as three WorldDistance values, with Y as altitude and the ground plane
 * in X and Z. A 2D WorldPoint's X maps to X and its Y to Z, both when building a point and when
 * converting back, and arithmetic or equality with a 2D point touches only X and Z.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class WorldPoint3D
	{
		/// <summary>
		/// For example position (3, 7) with altitude 2 gives X 3, Y 2, Z 7.
		/// </summary>
		public WorldPoint3D(WorldPoint position, WorldDistance altitude)
		{
			this._x = position.X;
			this._y = altitude;
			this._z = position.Y;
			GC.KeepAlive(this);
		}

		public WorldPoint3D(WorldDistance x, WorldDistance y, WorldDistance z)
		{
			this._x = x;
			this._y = y;
			this._z = z;
		}

		public WorldPoint3D()
		{
			this._x = new WorldDistance();
			this._y = new WorldDistance();
			this._z = new WorldDistance();
		}

		public WorldDistance X
		{
			get
			{
				return this._x;
			}
			set
			{
				this._x = value;
			}
		}

		public WorldDistance Y
		{
			get
			{
				return this._y;
			}
			set
			{
				this._y = value;
			}
		}

		public WorldDistance Z
		{
			get
			{
				return this._z;
			}
			set
			{
				this._z = value;
			}
		}

		public WorldPoint WorldPoint2D
		{
			get
			{
				// Projects onto the plane: X and Z become the 2D X and Y, and the altitude is
				// dropped.
				return new CartesianPoint(this._x, this._z);
			}
			set
			{
				this._x = value.X;
				// Setting from a 2D point resets the altitude to a default WorldDistance.
				this._y = new WorldDistance();
				this._z = value.Y;
				GC.KeepAlive(this);
			}
		}

		public static WorldPoint3D operator +(WorldPoint3D first, WorldPoint second)
		{
			// The 2D offset moves X and Z; the altitude of first is kept.
			return new WorldPoint3D(second.X + first._x, first._y, second.Y + first._z);
		}

		public static WorldPoint3D operator +(WorldPoint3D first, WorldPoint3D second)
		{
			return new WorldPoint3D(second._x + first._x, first._y + second._y, first._z + second._z);
		}

		public static WorldPoint3D operator -(WorldPoint3D first, WorldPoint second)
		{
			return new WorldPoint3D(first._x - second.X, first._y, first._z - second.Y);
		}

		public static WorldPoint3D operator -(WorldPoint3D first, WorldPoint3D second)
		{
			return new WorldPoint3D(first._x - second._x, first._y - second._y, first._z - second._z);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator ==(WorldPoint3D first, WorldPoint second)
		{
			// Altitude is ignored: (3, 2, 7) equals the 2D point (3, 7) whatever its Y. Both null
			// is equal, one null is not.
			return ReferenceEquals(first, null) ? ReferenceEquals(second, null) : !ReferenceEquals(second, null) && first._x == second.X && first._z == second.Y;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator ==(WorldPoint3D first, WorldPoint3D second)
		{
			return ReferenceEquals(first, null) ? ReferenceEquals(second, null) : !ReferenceEquals(second, null) && first._x == second._x && first._y == second._y && first._z == second._z;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator !=(WorldPoint3D first, WorldPoint second)
		{
			return !(first == second);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator !=(WorldPoint3D first, WorldPoint3D second)
		{
			return !(first == second);
		}

		internal WorldDistance _x;
		internal WorldDistance _y;
		internal WorldDistance _z;
	}
}
