/*
 * Wraps a native geoid model: the constructor attaches the pointer through the base, the equality
 * operators hand non-null comparisons to the native isEqual, and Type reads the native model kind
 * as a managed enum.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class GeoidModel : BaseObject
	{
		internal unsafe GeoidModel(InterMAPhics.GeoidModel* nativeGeoidModel)
		{
			bool signalSuccess = false;

			try
			{
				base.setNativeObject((InterMAPhics.Object*)nativeGeoidModel);
				signalSuccess = true;
			}
			finally
			{
				// If attaching the pointer throws, the half-built wrapper is disposed before the
				// exception leaves the constructor.
				if (!signalSuccess)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Two nulls are equal and a null never equals a model; other pairs are compared by the
		/// engine.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator ==(GeoidModel first, GeoidModel second)
		{
			if (first is null || second is null)
				return first is null && second is null;
			unsafe
			{
				var firstObject = first.getNativeObject();
				var secondObject = second.getNativeObject();
				return InterMAPhics.GeoidModel.isEqual((InterMAPhics.GeoidModel*)firstObject,
				                                    (InterMAPhics.GeoidModel*)secondObject);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator !=(GeoidModel first, GeoidModel second)
		{
			// Exact negation of ==: true when only one side is null, false when both are.
			if (first is null || second is null)
				return !(first is null && second is null);
			unsafe
			{
				var firstObject = first.getNativeObject();
				var secondObject = second.getNativeObject();
				return !InterMAPhics.GeoidModel.isEqual((InterMAPhics.GeoidModel*)firstObject,
				                                     (InterMAPhics.GeoidModel*)secondObject);
			}
		}

		public enum GeoidModelType
		{
			GeoidModelNone = 0,
			GeoidModelEGM96 = 1
		}

		public GeoidModelType Type
		{
			get
			{
				unsafe
				{
					var type = InterMAPhics.GeoidModel.getType((InterMAPhics.GeoidModel*)(this.getNativeObject()));
				    GC.KeepAlive(this);
				    // 0 maps to GeoidModelNone and 1 to GeoidModelEGM96; any other native value
				    // passes through the cast unchecked.
				    return (GeoidModelType)type;
				}
			}
		}

		public unsafe InterMAPhics.GeoidModel* getNativeObject()
		{
			return (InterMAPhics.GeoidModel*)base.getNativeObject();
		}
	}
}
