/*
 * Wraps a native DTED altitude object in a managed MapSource subclass. A string argument goes in
 * as an ANSI copy on the unmanaged heap, which is freed right after the native call. Native status
 * codes come back in one of two ways: the Status property returns them as the managed StatusCode
 * enum, and setNativeDataPath throws a DTEDAltitudeUtilityException for them. Each native call is
 * followed by GC.KeepAlive(this), so the wrapper stays reachable while its native pointer is in
 * use.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class DTEDAltitudeUtility : MapSource
	{
		public enum StatusCode
		{
			Successful,
			OutOfMemory,
			InvalidNativeDataPath,
			InvalidAreaOfInterest,
			AreaOfInterestIsChanged
		}

		public string NativeDataPath
		{
			get
			{
				unsafe
				{
					// The String(sbyte*) constructor copies the native null-terminated text into a
					// new managed string.
					string result = new String(Module1.GetDtedFileName(getNativeObject()));
					GC.KeepAlive(this);
					return result;
				}
			}
		}

		public StatusCode Status
		{
			get
			{
				unsafe
				{
					// Translates the native status case by case rather than by cast, so the two
					// enums need not share numeric values.
					StatusCode result = getDTEDAltitudeUtilityStatusCode(Module1.GetDtedStatus(getNativeObject()));
					GC.KeepAlive(this);
					return result;
				}
			}
		}

		public unsafe InterMAPhics.DTEDAltitudeUtility* getNativeObject()
		{
			return (InterMAPhics.DTEDAltitudeUtility*)base.getNativeObject();
		}

		public unsafe void setNativeDataPath(string path)
		{
			// StringToHGlobalAnsi allocates a null-terminated ANSI copy on the unmanaged heap for
			// the native loader to read, and it must be released with FreeHGlobal.
			sbyte* static_path = (sbyte*)Marshal.StringToHGlobalAnsi(path).ToPointer();
			InterMAPhics.DTEDAltitudeUtility.StatusCode status = Module1.LoadDtedFile(getNativeObject(), static_path);
			IntPtr path_ptr = new IntPtr(static_path);
			// The buffer is released before status handling because HandleNativeStatusCode may
			// throw, and freeing it afterwards would leave it allocated on failure.
			Marshal.FreeHGlobal(path_ptr);

			DTEDAltitudeUtilityException.HandleNativeStatusCode(status);

			GC.KeepAlive(this);
		}

		private StatusCode getDTEDAltitudeUtilityStatusCode(InterMAPhics.DTEDAltitudeUtility.StatusCode nativeStatus)
		{
			// Starts at Successful, so any native value not listed below is reported as
			// Successful.
			StatusCode managedStatus = StatusCode.Successful;
			switch (nativeStatus)
			{
				case InterMAPhics.DTEDAltitudeUtility.StatusCode.Successful:
					managedStatus = StatusCode.Successful;
					break;
				case InterMAPhics.DTEDAltitudeUtility.StatusCode.OutOfMemory:
					managedStatus = StatusCode.OutOfMemory;
					break;
				case InterMAPhics.DTEDAltitudeUtility.StatusCode.InvalidNativeDataPath:
					managedStatus = StatusCode.InvalidNativeDataPath;
					break;
				case InterMAPhics.DTEDAltitudeUtility.StatusCode.InvalidAreaOfInterest:
					managedStatus = StatusCode.InvalidAreaOfInterest;
					break;
				case InterMAPhics.DTEDAltitudeUtility.StatusCode.AreaOfInterestIsChanged:
					managedStatus = StatusCode.AreaOfInterestIsChanged;
					break;
			}
			return managedStatus;
		}
	}

	/// <summary>
	/// Carries the managed StatusCode of a failed native DTED call in ExceptionCode.
	/// </summary>
	public class DTEDAltitudeUtilityException : Exception
	{
		private DTEDAltitudeUtility.StatusCode exceptionCode;

		public DTEDAltitudeUtility.StatusCode ExceptionCode
		{
			get
			{
				return exceptionCode;
			}
			set
			{
				exceptionCode = value;
			}
		}

		internal static void HandleNativeStatusCode(InterMAPhics.DTEDAltitudeUtility.StatusCode nativeStatusCode)
		{
			// Only a status whose integer value is zero returns normally; any other value throws.
			if ((int)nativeStatusCode != 0)
			{
				DTEDAltitudeUtilityException dTEDAltitudeUtilityException = new DTEDAltitudeUtilityException();
				// A nonzero status missing from this switch still throws, but with exceptionCode
				// left at its default, Successful, the enum's zero member.
				switch (nativeStatusCode)
				{
					case InterMAPhics.DTEDAltitudeUtility.StatusCode.OutOfMemory:
						dTEDAltitudeUtilityException.exceptionCode = DTEDAltitudeUtility.StatusCode.OutOfMemory;
						break;
					case InterMAPhics.DTEDAltitudeUtility.StatusCode.InvalidNativeDataPath:
						dTEDAltitudeUtilityException.exceptionCode = DTEDAltitudeUtility.StatusCode.InvalidNativeDataPath;
						break;
					case InterMAPhics.DTEDAltitudeUtility.StatusCode.InvalidAreaOfInterest:
						dTEDAltitudeUtilityException.exceptionCode = DTEDAltitudeUtility.StatusCode.InvalidAreaOfInterest;
						break;
					case InterMAPhics.DTEDAltitudeUtility.StatusCode.AreaOfInterestIsChanged:
						dTEDAltitudeUtilityException.exceptionCode = DTEDAltitudeUtility.StatusCode.AreaOfInterestIsChanged;
						break;
				}
				throw dTEDAltitudeUtilityException;
			}
		}
	}
}
