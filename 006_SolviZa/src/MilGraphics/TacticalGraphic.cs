/*
 * Wraps a native tactical graphic, a group of primitives and child graphics. The constructor
 * creates the native object and disposes the base if creation throws. Each member passes the
 * native pointer to a NativeMethods call and uses GC.KeepAlive so the wrapper outlives that call.
 * Lookups refresh the child list first, then turn any returned native pointer into its managed
 * wrapper through IACCLIFactory, returning null when the native side returns none.
 */
using System;
using System.Runtime.InteropServices;


namespace SolviZa.MilGraphics
{
	
	public partial class TacticalGraphic : BasicGroup
	{
		
		public enum GraphicMask
		{
			
			All,
			
			Line,
			
			Area,
			
			String,
			
			Frame
		}

		
		public enum GraphicType
		{
			
			EMPTY,
			
			SYMBOL,
			
			LINE,
			
			DUAL_LINE,
			
			ARROW_LINE,
			
			POLYLINE,
			
			RECTANGLE,
			
			TRAPEZOID,
			
			CIRCLE,
			
			POLYGON,
			
			ARC_90_LINE,
			
			ARC_180_LINE,
			
			RANGE
		}

		
		/// <summary>
		/// Converted to and from the native enum by a plain numeric cast in TextBlockOptions, so
		/// these values must match the native numbering, including the explicit 4.
		/// </summary>
		public enum TextBlockAlignment
		{
			
			NONE,
			
			XAXIS,
			
			XAXIS_HORZCENTEREDTEXT,
			
			YAXIS = 4
		}

		
		public TacticalGraphic()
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

		
		public unsafe void clear()
		{
			NativeMethods.TacticalGraphic_clear(this.getNativeObject());
			GC.KeepAlive(this);
		}

		public unsafe void useRhumbLines([MarshalAs(UnmanagedType.U1)] bool bUseRhumbLines)
		{
			NativeMethods.TacticalGraphic_useRhumbLines(this.getNativeObject(), bUseRhumbLines);
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getUseRhumbLines()
		{
			bool result = NativeMethods.TacticalGraphic_getUseRhumbLines(this.getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Kept for older callers; forwards unchanged to useRhumbLines.
		/// </summary>
		[Obsolete("Please use useRhumbLines", false)]
		public void useRumbLines([MarshalAs(UnmanagedType.U1)] bool bUseRumbLines)
		{
			this.useRhumbLines(bUseRumbLines);
		}

		[Obsolete("Please use getUseRhumbLines", false)]
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getUseRumbLines()
		{
			return this.getUseRhumbLines();
		}

		public unsafe TacticalGraphic.GraphicType graphicType()
		{
			// Uses a conversion helper rather than the numeric cast that TextBlockOptions uses.
			TacticalGraphic.GraphicType result = NativeMethods.ToManagedGraphicType(NativeMethods.TacticalGraphic_graphicType(this.getNativeObject()));
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Copies the ID into an ANSI string in unmanaged memory for the native call and frees it
		/// afterwards. A null ID is passed as a null pointer. When pStartAfter is given, its native
		/// pointer is passed so the search starts after that primitive.
		/// </summary>
		public unsafe Primitive getPrimitive(string primitiveID, Primitive pStartAfter)
		{
			sbyte* ptr = null;
			InterMAPhics.Primitive* ptr2;
			Primitive primitive = null;
			this.refreshList();
			if (primitiveID != null)
			{
				ptr = (sbyte*)((void*)Marshal.StringToHGlobalAnsi(primitiveID));
			}
			if (pStartAfter != null)
			{
				ptr2 = NativeMethods.TacticalGraphic_getPrimitive(this.getNativeObject(), ptr, (InterMAPhics.Primitive*)((DisplayObject)pStartAfter).getNativeObject(), true);
			}
			else
			{
				ptr2 = NativeMethods.TacticalGraphic_getPrimitive(this.getNativeObject(), ptr, null, true);
			}
			if (ptr != null)
			{
				IntPtr ptr3 = new IntPtr((void*)ptr);
				Marshal.FreeHGlobal(ptr3);
			}
			if (ptr2 != null)
			{
				primitive = (Primitive)IACCLIFactory.GetCLIDisplayObject((InterMAPhics.DisplayObject*)ptr2);
			}
			GC.KeepAlive(this);
			return primitive;
		}

		/// <summary>
		/// Follows the same steps as getPrimitive but searches geo primitives, and the native call
		/// takes no trailing flag.
		/// </summary>
		public unsafe GeoPrimitive getGeoPrimitive(string primitiveID, GeoPrimitive pStartAfter)
		{
			sbyte* ptr = null;
			InterMAPhics.GeoPrimitive* ptr2;
			GeoPrimitive geoPrimitive = null;
			this.refreshList();
			if (primitiveID != null)
			{
				ptr = (sbyte*)((void*)Marshal.StringToHGlobalAnsi(primitiveID));
			}
			if (pStartAfter != null)
			{
				ptr2 = NativeMethods.TacticalGraphic_getGeoPrimitive(this.getNativeObject(), ptr, (InterMAPhics.GeoPrimitive*)((DisplayObject)pStartAfter).getNativeObject());
			}
			else
			{
				ptr2 = NativeMethods.TacticalGraphic_getGeoPrimitive(this.getNativeObject(), ptr, null);
			}
			if (ptr != null)
			{
				IntPtr ptr3 = new IntPtr((void*)ptr);
				Marshal.FreeHGlobal(ptr3);
			}
			if (ptr2 != null)
			{
				geoPrimitive = (GeoPrimitive)IACCLIFactory.GetCLIDisplayObject((InterMAPhics.DisplayObject*)ptr2);
			}
			GC.KeepAlive(this);
			return geoPrimitive;
		}


		public unsafe TacticalGraphic.TextBlockAlignment TextBlockOptions
		{
			get
			{
				InterMAPhics.MilGraphics.TacticalGraphic.TextBlockAlignment result = NativeMethods.TacticalGraphic_getTextBlockOptions(this.getNativeObject());
				GC.KeepAlive(this);
				// The native value is cast number for number into the managed enum.
				return (TacticalGraphic.TextBlockAlignment)result;
			}
			set
			{
				NativeMethods.TacticalGraphic_setTextBlockOptions(this.getNativeObject(), (InterMAPhics.MilGraphics.TacticalGraphic.TextBlockAlignment)value);
				GC.KeepAlive(this);
			}
		}

		public unsafe uint TextBlockFontHeight
		{
			get
			{
				uint result = NativeMethods.TacticalGraphic_getTextBlockFontHeight(this.getNativeObject());
				GC.KeepAlive(this);
				return result;
			}
			set
			{
				NativeMethods.TacticalGraphic_setTextBlockFontHeight(this.getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getAutoOrientScreenPrimitives()
		{
			bool result = NativeMethods.TacticalGraphic_getAutoOrientScreenPrimitives(this.getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The index goes to the native side unchecked. Null comes back when the native call
		/// returns no child.
		/// </summary>
		public unsafe TacticalGraphic getChildTacticalGraphic(uint nIndex)
		{
			this.refreshList();
			InterMAPhics.MilGraphics.TacticalGraphic* nativeObject = this.getNativeObject();
			uint nChildIndex = nIndex;
			InterMAPhics.MilGraphics.TacticalGraphic* ptr = NativeMethods.TacticalGraphic_getChildTacticalGraphic(nativeObject, nChildIndex);
			TacticalGraphic tacticalGraphic = null;
			if (ptr != null)
			{
				tacticalGraphic = (TacticalGraphic)IACCLIFactory.GetCLIDisplayObject((InterMAPhics.DisplayObject*)ptr);
			}
			GC.KeepAlive(this);
			return tacticalGraphic;
		}



		public unsafe double getChildDivisor()
		{
			double result = NativeMethods.TacticalGraphic_getChildDivisor(this.getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Refreshes the child list, asks the native side to remove the child at this index, and
		/// returns a wrapper for the pointer it hands back. Null comes back when it returns none.
		/// </summary>
		public unsafe TacticalGraphic removeChildTacticalGraphic(uint nIndex)
		{
			this.refreshList();
			InterMAPhics.MilGraphics.TacticalGraphic* nativeObject = this.getNativeObject();
			uint nChildIndex = nIndex;
			InterMAPhics.MilGraphics.TacticalGraphic* ptr = NativeMethods.TacticalGraphic_removeChildTacticalGraphic(nativeObject, nChildIndex);
			TacticalGraphic tacticalGraphic = null;
			if (ptr != null)
			{
				tacticalGraphic = (TacticalGraphic)IACCLIFactory.GetCLIDisplayObject((InterMAPhics.DisplayObject*)ptr);
			}
			GC.KeepAlive(this);
			return tacticalGraphic;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool getTextAlwaysUpright()
		{
			bool result = NativeMethods.TacticalGraphic_getTextAlwaysUpright(this.getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Reinterprets the base class's native pointer as the native tactical graphic type.
		/// </summary>
		protected unsafe InterMAPhics.MilGraphics.TacticalGraphic* getNativeObject()
		{
			return (InterMAPhics.MilGraphics.TacticalGraphic*)base.getNativeObject();
		}
	}
}
