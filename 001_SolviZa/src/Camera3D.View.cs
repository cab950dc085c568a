using System;

namespace SolviZa
{
	/// <summary>
	/// A 3D camera's place, field of view and orientation, kept on the native camera.
	/// </summary>
	public partial class Camera3D
	{
		public unsafe Camera3D()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}

		public unsafe GeoPoint3D ViewPosition
		{
			get
			{
				GeoPoint3D position = InterMAPhics.Native.Get<GeoPoint3D>(getNativeObject(), "ViewPosition");
				GC.KeepAlive(this);
				return position;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "ViewPosition", value);
				GC.KeepAlive(this);
			}
		}

		public unsafe Angle FieldOfViewX
		{
			get
			{
				Angle angle = InterMAPhics.Native.Get<Angle>(getNativeObject(), "FieldOfViewX");
				GC.KeepAlive(this);
				return angle;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "FieldOfViewX", value);
				GC.KeepAlive(this);
			}
		}

		public unsafe Angle FieldOfViewY
		{
			get
			{
				Angle angle = InterMAPhics.Native.Get<Angle>(getNativeObject(), "FieldOfViewY");
				GC.KeepAlive(this);
				return angle;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "FieldOfViewY", value);
				GC.KeepAlive(this);
			}
		}

		public unsafe Orientation3D Orientation
		{
			get
			{
				Orientation3D orientation = InterMAPhics.Native.Get<Orientation3D>(getNativeObject(), "Orientation");
				GC.KeepAlive(this);
				return orientation;
			}
			set
			{
				InterMAPhics.Native.Set(getNativeObject(), "Orientation", value);
				GC.KeepAlive(this);
			}
		}
	}

	public partial class Viewport3D
	{
		/// <summary>
		/// The point on the ground (the WGS84 ellipsoid; the stand-in has no terrain data) seen at
		/// the screen point; where the ray through it misses the earth, a point at -1 radians
		/// latitude and longitude, the mark of an unresolved point that the footprint check reads.
		/// </summary>
		public unsafe GeoPoint3D getGeoPointAtTerrain(ScreenPoint point)
		{
			Camera3D camera = Camera;
			InterMAPhics.Viewport* native = (InterMAPhics.Viewport*)getNativeObject();
			if (camera == null || camera.ViewPosition is null || camera.Orientation is null)
				return null;
			GeoPoint3D position = camera.ViewPosition;
			Orientation3D orientation = camera.Orientation;
			double latitude, longitude;
			bool hit = InterMAPhics.Ellipsoid.groundPointOfRay(position.Latitude.Radians, position.Longitude.Radians, position.Altitude.MeterValue,
				orientation.Yaw.Radians, orientation.Pitch.Radians, orientation.Roll.Radians,
				camera.FieldOfViewX.Radians, camera.FieldOfViewY.Radians, native->getWidth(), native->getHeight(),
				point.X.PixelValue, point.Y.PixelValue, &latitude, &longitude);
			GC.KeepAlive(this);
			return hit ? new GeoPoint3D(new Angle(latitude), new Angle(longitude), new Meter(0)) : new GeoPoint3D(new Angle(-1), new Angle(-1), new Meter(0));
		}
	}
}
