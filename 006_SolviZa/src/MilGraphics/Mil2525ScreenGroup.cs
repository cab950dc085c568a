/*
 * Wraps a native screen group that carries a headquarters/staff flag and a size. Each constructor
 * creates the native object; if creation throws, the finally block disposes the base, so no
 * half-built wrapper keeps native resources. Accessors pass the native pointer to NativeMethods
 * and then keep the wrapper reachable until the call returns. The SIDC code is held only on the
 * managed side and is never passed to the native object here.
 */
using System;
using System.Runtime.InteropServices;


namespace SolviZa.MilGraphics
{
	
	public partial class Mil2525ScreenGroup : ScreenGroup
	{
		
		public enum GraphicMask
		{
			
			All,
			
			Line,
			
			Area,
			
			String,
			
			Frame
		}

		public Mil2525ScreenGroup(Mil2525SIDCCode mil2525SIDCCode)
		{
			bool flag = false;
			try
			{
				this._Mil2525SIDCCode = mil2525SIDCCode;
				this.createNativeObject();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public Mil2525ScreenGroup()
		{
			bool flag = false;
			try
			{
				this.createNativeObject();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setHeadquartersStaff([MarshalAs(UnmanagedType.U1)] bool bVisible)
		{
			bool result = NativeMethods.Mil2525ScreenGroup_setHeadquartersStaff(this.getNativeObject(), bVisible);
			// Refreshes the managed child list after the native change. This call also keeps the
			// wrapper alive past the native call, in place of GC.KeepAlive.
			base.refreshList();
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getHeadquartersStaff()
		{
			bool result = NativeMethods.Mil2525ScreenGroup_getHeadquartersStaff(this.getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		public Mil2525SIDCCode getSIDC()
		{
			return this._Mil2525SIDCCode;
		}

		public unsafe int getSize()
		{
			int result = NativeMethods.Mil2525ScreenGroup_getSize(this.getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Reinterprets the base class's native pointer as this group's native type.
		/// </summary>
		protected unsafe InterMAPhics.MilGraphics.Mil2525ScreenGroup* getNativeObject()
		{
			return (InterMAPhics.MilGraphics.Mil2525ScreenGroup*)base.getNativeObject();
		}

		protected Mil2525SIDCCode _Mil2525SIDCCode;
	}
}
