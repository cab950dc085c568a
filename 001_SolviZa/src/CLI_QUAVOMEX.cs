/*
 * Wraps native UTM and MGRS point objects in disposable managed classes. It also adds a managed 3D
 * polar point, plus exception and shutdown-handler types used when a module loads. UTMPoint owns
 * one native object through its native pointer: each constructor allocates a block, hands it to a
 * Module1 routine, and frees the block if that call throws. MGRSPoint reuses the same field; after
 * the base constructor has built a UTM object, it releases it and stores a larger MGRS object
 * instead. PolarPoint3D converts between its x, y, z distances and azimuth, range and elevation.
 * ModuleUninitializer collects event handlers and runs them when the app domain unloads or the
 * process exits.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Threading;
using System.Security;
namespace SolviZa
{
	public partial class UTMPoint : IDisposable
	{
		/// <summary>
		/// Owned native object, null once released. MGRSPoint stores an MGRS object here through a
		/// pointer cast, so the field's declared type does not always match the object it points
		/// to.
		/// </summary>
		internal unsafe global::InterMAPhics.UTMPoint* native;
		internal unsafe UTMPoint(global::InterMAPhics.UTMPoint* nativePoint)
		{
			// Allocates 24 bytes, the same size DestroyNative passes back to delete.
			global::InterMAPhics.UTMPoint* memory = (global::InterMAPhics.UTMPoint*)Module1.@new(24UL);
			bool constructed = false;
			global::InterMAPhics.UTMPoint* created;
			try
			{
				// If the allocation returns null, gsg is not called and created stays null, so
				// every later access through getNativeObject throws.
				created = memory != null ? Module1.gsg(memory, nativePoint) : null;
				constructed = true;
			}
			finally
			{
				// constructed is still false only when gsg threw. The block is freed here while
				// the exception keeps propagating, so a failed construction leaks nothing.
				if (!constructed)
				{
					Module1.delete((void*)memory, 24UL);
				}
			}
			this.native = created;
			// Keeps the wrapper reachable until native has been assigned, so it cannot be
			// finalized halfway through construction.
			GC.KeepAlive(this);
		}
		public unsafe UTMPoint(UTMPoint source)
		{
			global::InterMAPhics.UTMPoint* memory = (global::InterMAPhics.UTMPoint*)Module1.@new(24UL);
			bool constructed = false;
			global::InterMAPhics.UTMPoint* created;
			try
			{
				// If source is already disposed, getNativeObject throws inside this try, so the
				// fresh block is still freed.
				created = memory != null ? Module1.gsg(memory, source.getNativeObject()) : null;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					Module1.delete((void*)memory, 24UL);
				}
			}
			this.native = created;
			GC.KeepAlive(this);
		}
		public unsafe UTMPoint()
		{
			global::InterMAPhics.UTMPoint* memory = (global::InterMAPhics.UTMPoint*)Module1.@new(24UL);
			bool constructed = false;
			global::InterMAPhics.UTMPoint* created;
			try
			{
				created = memory != null ? Module1.gsg(memory) : null;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					Module1.delete((void*)memory, 24UL);
				}
			}
			this.native = created;
			GC.KeepAlive(this);
		}
		public unsafe string UTMZone
		{
			get
			{
				// Builds a managed string from the pointer that gsj returns for this point's
				// native object.
				string value = new string(Module1.gsj(getNativeObject()));
				GC.KeepAlive(this);
				return value;
			}
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool operator ==(UTMPoint first, UTMPoint second)
		{
			// Two null references are equal and one null is unequal. Only two live points reach
			// gss, which compares their native objects.
			if ((object)first == null)
			{
				return (object)second == null;
			}
			return (object)second != null && Module1.gss(first.native, second.native);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator !=(UTMPoint first, UTMPoint second)
		{
			return !(first == second);
		}
		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool op_LessThan(UTMPoint first, UTMPoint second)
		{
			if ((object)first == null)
			{
				return (object)second == null;
			}
			// When both points are non-null, the ordering is decided by gst on their raw native
			// pointers.
			return (object)second != null && Module1.gst(first.native, second.native);
		}
        public struct RadianPoint
        {
            private double lat;
            private double lon;
        }
        /// <summary>
        /// Every native call that uses this method throws once the point has been disposed, because
        /// native is then null.
        /// </summary>
        public unsafe global::InterMAPhics.UTMPoint* getNativeObject()
		{
			global::InterMAPhics.UTMPoint* result = this.native;
			if (result == null)
			{
				throw new Exception("Null pointer exception");
			}
			return result;
		}
		/// <summary>
		/// Runs gsh on the native object, frees its 24-byte block and nulls the field. A second
		/// call therefore finds null and does nothing.
		/// </summary>
		private unsafe void DestroyNative()
		{
			global::InterMAPhics.UTMPoint* ptr = this.native;
			if (ptr != null)
			{
				Module1.gsh(ptr);
				Module1.delete((void*)ptr, 24UL);
				this.native = null;
			}
		}
		private unsafe void FinalizeNative()
		{
			global::InterMAPhics.UTMPoint* ptr = this.native;
			if (ptr != null)
			{
				Module1.gsh(ptr);
				Module1.delete((void*)ptr, 24UL);
				this.native = null;
			}
		}
		/// <summary>
		/// Both branches release the native object in the same way; disposing only selects which
		/// helper runs.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DestroyNative();
			}
			else
			{
				FinalizeNative();
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			// The native object is already released, so a finalizer run would have nothing left to
			// do.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	public partial class MGRSPoint : UTMPoint
	{
		internal unsafe MGRSPoint(global::InterMAPhics.MGRSPoint* nativePoint)
		{
			bool succeeded = false;
			try
			{
				// An MGRS native object takes 64 bytes, against 24 for a UTM one.
				global::InterMAPhics.MGRSPoint* memory = (global::InterMAPhics.MGRSPoint*)Module1.@new(64UL);
				bool constructed = false;
				global::InterMAPhics.MGRSPoint* created;
				try
				{
					created = memory != null ? Module1.grv(memory, nativePoint) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
					{
						Module1.delete((void*)memory, 64UL);
					}
				}
				// By this point the base constructor has already built a 24-byte UTM object.
				// Dispose(true) releases it and nulls native before the MGRS object takes its
				// place.
				base.Dispose(true);
				this.native = (global::InterMAPhics.UTMPoint*)created;
				GC.KeepAlive(this);
				succeeded = true;
			}
			finally
			{
				// Reached when an exception left succeeded false, so whatever native currently
				// holds is released before the exception escapes.
				if (!succeeded)
				{
					base.Dispose(true);
				}
			}
		}
		public unsafe MGRSPoint(string mgrsString)
		{
			bool succeeded = false;
			try
			{
				global::InterMAPhics.MGRSPoint* memory = (global::InterMAPhics.MGRSPoint*)Module1.@new(64UL);
				bool constructed = false;
				global::InterMAPhics.MGRSPoint* created;
				try
				{
					created = memory != null ? Module1.grv(memory) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
					{
						Module1.delete((void*)memory, 64UL);
					}
				}
				base.Dispose(true);
				this.native = (global::InterMAPhics.UTMPoint*)created;
				// The string is applied only after native points at the new MGRS object.
				this.MGRSString = mgrsString;
				succeeded = true;
			}
			finally
			{
				if (!succeeded)
				{
					base.Dispose(true);
				}
			}
		}
		public unsafe MGRSPoint()
		{
			bool succeeded = false;
			try
			{
				global::InterMAPhics.MGRSPoint* memory = (global::InterMAPhics.MGRSPoint*)Module1.@new(64UL);
				bool constructed = false;
				global::InterMAPhics.MGRSPoint* created;
				try
				{
					created = memory != null ? Module1.grv(memory) : null;
					constructed = true;
				}
				finally
				{
					if (!constructed)
					{
						Module1.delete((void*)memory, 64UL);
					}
				}
				base.Dispose(true);
				this.native = (global::InterMAPhics.UTMPoint*)created;
				GC.KeepAlive(this);
				succeeded = true;
			}
			finally
			{
				if (!succeeded)
				{
					base.Dispose(true);
				}
			}
		}
		public unsafe string MGRSString
		{
			get
			{
				// Casts the base pointer back to the MGRS type that the constructors stored.
				string value = new string(Module1.grx((global::InterMAPhics.MGRSPoint*)base.getNativeObject()));
				GC.KeepAlive(this);
				return value;
			}
			set
			{
				setMGRSString(value);
			}
		}
		/// <summary>
		/// Hides the base method with a typed view of the same pointer; it throws in the same way
		/// when native is null.
		/// </summary>
		public unsafe global::InterMAPhics.MGRSPoint* getNativeObject()
		{
			return (global::InterMAPhics.MGRSPoint*)base.getNativeObject();
		}
	}
	public class PolarPoint3D : WorldPoint3D
	{
		public PolarPoint3D(WorldPoint position, Angle elevation)
		{
			setCoordinates(position, elevation);
		}
		public PolarPoint3D(Angle azimuth, WorldDistance range, Angle elevation)
		{
			setCoordinates(azimuth, range, elevation);
		}
		public PolarPoint3D(WorldPoint3D source)
		{
			if ((object)source == null)
			{
				GC.KeepAlive(this);
			}
			else
			{
				// Copies the source's X, Y and Z. A null source leaves the coordinates untouched.
				this._x = source.X;
				this._y = source.Y;
				this._z = source.Z;
				GC.KeepAlive(this);
			}
		}
		public PolarPoint3D(WorldPoint source)
		{
			if ((object)source == null)
			{
				GC.KeepAlive(this);
			}
			else
			{
				// Only X and Y are copied, because a WorldPoint has no Z.
				this._x = source.X;
				this._y = source.Y;
				GC.KeepAlive(this);
			}
		}
		public PolarPoint3D()
		{
			// Each coordinate gets its own distance object, since polarToCartesian writes into
			// these objects in place.
			this._x = new WorldDistance();
			this._y = new WorldDistance();
			this._z = new WorldDistance();
		}
		public void setCoordinates(WorldPoint position, Angle elevation)
		{
			if ((object)position != null && (object)elevation != null)
			{
				// Height is tan(elevation) times the ground range of position. For example, 45° at
				// a ground range of 100 m gives a height of 100 m.
				double groundRange = new PolarPoint(position).Range._meterValue;
				WorldDistance height = new WorldDistance(Math.Tan(elevation.Radians) * groundRange);
				this.WorldPoint2D = position;
				this.Y = height;
			}
			else
			{
				GC.KeepAlive(this);
			}
		}
		public void setCoordinates(Angle azimuth, WorldDistance range, Angle elevation)
		{
			// Writes straight into the _x, _y and _z objects rather than replacing them.
			PolarPoint3D.polarToCartesian(azimuth, range, elevation, this._x, this._y, this._z);
			GC.KeepAlive(this);
		}
        public Angle Azimuth
        {
            get { WorldDistance param_XDistance; WorldDistance param_YDistance; WorldDistance param_ZDistance; Angle param_Azimuth; Angle param_Elevation; WorldDistance param_Range; param_XDistance = X; param_YDistance = Y; param_ZDistance = Z; param_Azimuth = new Angle(); param_Elevation = new Angle(); param_Range = new WorldDistance(); cartesianToPolar(param_XDistance, param_YDistance, param_ZDistance, param_Azimuth, param_Range, param_Elevation); GC.KeepAlive(this); return param_Azimuth; }
            // The setter rotates the point: value is added to the current azimuth while range and
            // elevation are kept.
            set { Angle azimuth; Angle elevation; WorldDistance range; azimuth = new Angle(); elevation = new Angle(); range = new WorldDistance(); cartesianToPolar(_x, _y, _z, azimuth, range, elevation); azimuth = azimuth + value; setCoordinates(azimuth, range, elevation); }
        }
		public Angle Elevation
		{
			get
			{
				Angle azimuth = new Angle();
				Angle elevation = new Angle();
				WorldDistance range = new WorldDistance();
				cartesianToPolar(this.X, this.Y, this.Z, azimuth, range, elevation);
				GC.KeepAlive(this);
				return elevation;
			}
			set
			{
				Angle azimuth = new Angle();
				Angle elevation = new Angle();
				WorldDistance range = new WorldDistance();
				cartesianToPolar(this._x, this._y, this._z, azimuth, range, elevation);
				// Like the azimuth setter, this adds value to the current elevation instead of
				// replacing it.
				elevation = elevation + value;
				setCoordinates(azimuth, range, elevation);
			}
		}
		public WorldDistance Range
		{
			get
			{
				Angle azimuth = new Angle();
				Angle elevation = new Angle();
				WorldDistance range = new WorldDistance();
				cartesianToPolar(this.X, this.Y, this.Z, azimuth, range, elevation);
				GC.KeepAlive(this);
				return range;
			}
			set
			{
				Angle azimuth = new Angle();
				Angle elevation = new Angle();
				WorldDistance range = new WorldDistance();
				cartesianToPolar(this._x, this._y, this._z, azimuth, range, elevation);
				// The setter adds to the current range. For example, a range of 10 m plus a value
				// of 5 m leaves the point at 15 m along the same direction.
				WorldDistance newRange = new WorldDistance(range._meterValue + value._meterValue);
				setCoordinates(azimuth, newRange, elevation);
			}
		}
		private static void polarToCartesian(Angle azimuth, WorldDistance range, Angle elevation, WorldDistance x, WorldDistance y, WorldDistance z)
		{
			// Azimuth is measured from +z toward +x. At azimuth 90°, mathAngle is 0, so the whole
			// horizontal part lands on x and z is 0.
			double mathAngle = Math.PI / 2 - azimuth.Radians;
			double elevationRadians = elevation.Radians;
			// Elevation is clamped to ±90°, so cos stays non-negative and the horizontal factor
			// never flips direction.
			if (elevationRadians > Math.PI / 2)
			{
				elevationRadians = Math.PI / 2;
			}
			else if (elevationRadians < -Math.PI / 2)
			{
				elevationRadians = -Math.PI / 2;
			}
			double meters = range._meterValue;
			// A negative range is treated as 0, which puts the point at the origin.
			if (meters < 0.0)
			{
				meters = 0.0;
			}
			double horizontalFactor = Math.Cos(elevationRadians);
			x._meterValue = Math.Cos(mathAngle) * meters * horizontalFactor;
			z._meterValue = Math.Sin(mathAngle) * meters * horizontalFactor;
			// y is the vertical axis. For example, a range of 10 m at 30° elevation gives y = 5 m
			// and a horizontal length of about 8.66 m.
			y._meterValue = Math.Sin(elevationRadians) * meters;
		}
		private static void cartesianToPolar(WorldDistance x, WorldDistance y, WorldDistance z, Angle azimuth, WorldDistance range, Angle elevation)
		{
			double xMeters = x._meterValue;
			double zMeters = z._meterValue;
			double yMeters = y._meterValue;
			double distance = Math.Sqrt(zMeters * zMeters + xMeters * xMeters + yMeters * yMeters);
			range._meterValue = distance;
			// At the origin the angles are undefined, and asin(y / 0) would fail, so both are set
			// to 0.
			if (distance == 0.0)
			{
				azimuth.Radians = 0.0;
				elevation.Radians = 0.0;
			}
			else
			{
				// This is the inverse of polarToCartesian. For example, x = -1 and z = 0 give
				// atan2 = π, so the raw azimuth is -π/2 and the loop below lifts it to 3π/2
				// (270°).
				double azimuthRadians = Math.PI / 2 - Math.Atan2(zMeters, xMeters);
				// Normalizes the azimuth into [0, 2π).
				while (azimuthRadians < 0.0)
				{
					azimuthRadians += 2 * Math.PI;
				}
				while (azimuthRadians >= 2 * Math.PI)
				{
					azimuthRadians -= 2 * Math.PI;
				}
				azimuth.Radians = azimuthRadians;
				// Because range is at least |y|, the ratio stays within [-1, 1].
				elevation.Radians = Math.Asin(yMeters / range._meterValue);
			}
		}
	}
}
namespace f
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
		public ModuleLoadException(string message) : base(message)
		{
		}
	}
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// The placeholders are {0} for the exception type, {1} for the message, {2} for the
		/// primary exception text and {3} for the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
		private Exception nestedException;
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the value that GetObjectData stores under the same key; the two key strings
			// must match.
			this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
			GC.KeepAlive(this);
		}
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}
		public Exception NestedException
		{
			get
			{
				return this.nestedException;
			}
			set
			{
				this.nestedException = value;
			}
		}
		public override string ToString()
		{
			string inner = this.InnerException != null ? this.InnerException.ToString() : string.Empty;
			string nested = this.NestedException != null ? this.NestedException.ToString() : string.Empty;
			// Each missing part is printed as an empty string, so the formatted text always keeps
			// both section markers.
			string result = string.Format(formatString, new object[]
			{
				this.GetType(),
				(this.Message != null) ? this.Message : string.Empty,
				(inner != null) ? inner : string.Empty,
				(nested != null) ? nested : string.Empty
			});
			GC.KeepAlive(this);
			return result;
		}
		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
			GC.KeepAlive(this);
		}
	}
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;
		internal static ModuleUninitializer _ModuleUninitializer;
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Prepares the handler ahead of time so it can later be invoked inside the
				// constrained region of SingletonDomainUnload.
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the singleton, so it exists before any AddHandler call
			// can take it.
			@lock = new object();
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}
		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(this.SingletonDomainUnload);
			// The same handler is subscribed to both events, which lets the registered handlers
			// run on domain unload as well as on process exit.
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
		[SecurityCritical, PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Stack enumeration yields the most recently added handler first, so handlers run
				// in the reverse order of registration. They are enumerated, not popped, and so
				// stay on the stack.
				IEnumerator enumerator = this.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current)(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
}
