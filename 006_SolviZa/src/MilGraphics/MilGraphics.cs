/*
 * Managed wrappers over native military-graphics objects, where each member gets its native handle
 * from getNativeObject, calls the matching NativeMilMethods function, then calls
 * GC.KeepAlive(this) so the wrapper stays reachable until the native call has returned. Each class
 * hides the base getNativeObject with a `new` version that casts the stored handle to its own
 * native type. Mil2525SIDCCode holds a symbol code and its drawing settings, and can hand back a
 * TacticalGraphic subclass chosen from the code's graphic type. AirCorridor, AirSegment and
 * RangeGraphic reach their children through native calls and turn the returned handles back into
 * managed wrappers through IACCLIFactory, after first calling refreshList. Strings cross the
 * boundary as ANSI text, and outgoing strings are copied into unmanaged buffers that are freed
 * once the call returns.
 */
using System;
using System.Runtime.InteropServices;

using InterMAPhics;

namespace SolviZa.MilGraphics
{
public partial class Mil2525SIDCCode : BaseObject
	{
	/// <summary>
	/// Passed to native code by a plain integer cast (members are implicitly 0 to 3), so reordering
	/// members changes which native option is selected.
	/// </summary>
	public enum EchelonOptions
		{
		eEchelonOptions_UseUnicode,
		eEchelonOptions_UseASCII,
		eEchelonOptions_UseBitmaps,
		eEchelonOptions_AllUseBitmaps
		}
	/// <summary>
	/// Each member is a separate bit, so members can be OR-ed together, e.g. TextOutline |
	/// TextBackground = 0x5, and the combined integer is cast to the native enum unchanged.
	/// </summary>
	public enum TextOutlining
		{
		eTextOutlining_AllOff = 0x0,
		eTextOutlining_TextOutline = 0x1,
		eTextOutlining_UnfilledOnly_TextOutline = 0x2,
		eTextOutlining_TextBackground = 0x4,
		eTextOutlining_UnfilledOnly_TextBackground = 0x8
		}
	/// <summary>
	/// Builds a new native object from rhs; if createNativeObject throws, bOk stays false and the
	/// finally block disposes whatever was created before the exception propagates.
	/// </summary>
	public Mil2525SIDCCode(Mil2525SIDCCode rhs)
		{
		bool bOk = false;
		try
			{
			createNativeObject(rhs);
			bOk = true;
			}
		finally
			{
			if(!bOk)
				Dispose(true);
			}
		}
	/// <summary>
	/// The SIDC string can only be applied once the native object exists, so the order matters; if
	/// either step throws, the partly built object is disposed.
	/// </summary>
	public Mil2525SIDCCode(string strSIDC)
		{
		bool bOk = false;
		try
			{
			createNativeObject();
			setSIDC(strSIDC);
			bOk = true;
			}
		finally
			{
			if(!bOk)
				Dispose(true);
			}
		}
	/// <summary>
	/// Same guarded construction as the other constructors, leaving a code with no SIDC applied.
	/// </summary>
	public Mil2525SIDCCode()
		{
		bool bOk = false;
		try
			{
			createNativeObject();
			bOk = true;
			}
		finally
			{
			if(!bOk)
				Dispose(true);
			}
		}
	/// <summary>
	/// The native call returns a pointer to ANSI text, which is copied into a managed string; a
	/// zero pointer gives null.
	/// </summary>
	public string graphicsBaseDirectory()
		{
		IntPtr ptrRet = NativeMilMethods.Mil2525SIDCCode_graphicsBaseDirectory(getNativeObject());
		if(ptrRet != IntPtr.Zero)
			{
			GC.KeepAlive(this);
			return Marshal.PtrToStringAnsi(ptrRet);
			}
		return null;
		}
	/// <summary>
	/// The path is copied into an unmanaged ANSI buffer that is freed after the call, and a null
	/// path is passed as a zero pointer.
	/// </summary>
	public void graphicsBaseDirectory(string strDirPath)
		{
		IntPtr ptrStrDirPath = IntPtr.Zero;
		if(strDirPath != null)
			ptrStrDirPath = Marshal.StringToHGlobalAnsi(strDirPath);
		NativeMilMethods.Mil2525SIDCCode_graphicsBaseDirectory(getNativeObject(), ptrStrDirPath);
		if(ptrStrDirPath != IntPtr.Zero)
			Marshal.FreeHGlobal(ptrStrDirPath);
		GC.KeepAlive(this);
		}
	public bool allowFallDown()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_allowFallDown(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public void allowFallDown(bool bAllowFallDown)
		{
		NativeMilMethods.Mil2525SIDCCode_allowFallDown(getNativeObject(), bAllowFallDown);
		GC.KeepAlive(this);
		}
	/// <summary>
	/// PtrToStringAnsi returns null when the native getter returns a zero pointer, so the getter
	/// can yield null; the setter uses the same allocate, call, free sequence as
	/// graphicsBaseDirectory(string).
	/// </summary>
	public string ColorScheme
		{
		get
			{
			string result = Marshal.PtrToStringAnsi(NativeMilMethods.MilGraphicCode_ColorScheme_Get(getNativeObject()));
			GC.KeepAlive(this);
			return result;
			}
		set
			{
			IntPtr ptrValue = IntPtr.Zero;
			if(value != null)
				ptrValue = Marshal.StringToHGlobalAnsi(value);
			NativeMilMethods.MilGraphicCode_ColorScheme_Set(getNativeObject(), ptrValue);
			if(ptrValue != IntPtr.Zero)
				Marshal.FreeHGlobal(ptrValue);
			GC.KeepAlive(this);
			}
		}
	public int symbolSize()
		{
		int nRet = NativeMilMethods.Mil2525SIDCCode_symbolSize(getNativeObject());
		GC.KeepAlive(this);
		return nRet;
		}
	public void symbolSize(int nSymbolSize)
		{
		NativeMilMethods.Mil2525SIDCCode_symbolSize(getNativeObject(), nSymbolSize);
		GC.KeepAlive(this);
		}
	public int LineSizePatternSize
		{
		get
			{
			int nRet = NativeMilMethods.MilGraphicCode_LineSizePatternSize_Get(getNativeObject());
			GC.KeepAlive(this);
			return nRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_LineSizePatternSize_Set(getNativeObject(), value);
			GC.KeepAlive(this);
			}
		}
	[Obsolete("property UseBitmappedStrings is deprecated")]
	public bool UseBitmappedStrings
		{
		get
			{
			bool bRet = NativeMilMethods.MilGraphicCode_UseBitmappedStrings_Get(getNativeObject());
			GC.KeepAlive(this);
			return bRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_UseBitmappedStrings_Set(getNativeObject(), value);
			GC.KeepAlive(this);
			}
		}
	public bool GeoBasedTacticalSymbols
		{
		get
			{
			bool bRet = NativeMilMethods.MilGraphicCode_GeoBasedTacticalSymbols_Get(getNativeObject());
			GC.KeepAlive(this);
			return bRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_GeoBasedTacticalSymbols_Set(getNativeObject(), value);
			GC.KeepAlive(this);
			}
		}
	/// <summary>
	/// Converted by integer cast in both directions between this enum and the native
	/// MilGraphicCodeEchelonOptions.
	/// </summary>
	public EchelonOptions EchelonDrawOption
		{
		get
			{
			EchelonOptions eRet =
				(EchelonOptions)NativeMilMethods.MilGraphicCode_EchelonDrawOption_Get(getNativeObject());
			GC.KeepAlive(this);
			return eRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_EchelonDrawOption_Set(getNativeObject(),
				(NativeMilMethods.MilGraphicCodeEchelonOptions)value);
			GC.KeepAlive(this);
			}
		}
	[Obsolete("Please use setEchelonDrawOption", false)]
	public bool EchelonUseASCIIChars
		{
		get
			{
			bool bRet = NativeMilMethods.MilGraphicCode_EchelonUseASCIIChars_Get(getNativeObject());
			GC.KeepAlive(this);
			return bRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_EchelonUseASCIIChars_Set(getNativeObject(), value);
			GC.KeepAlive(this);
			}
		}
	/// <summary>
	/// Combined flag values survive the cast both ways, so the getter can return a value that is
	/// not a single named member.
	/// </summary>
	public Mil2525SIDCCode.TextOutlining TextOutlineOptions
		{
		get
			{
			Mil2525SIDCCode.TextOutlining eRet =
				(TextOutlining)NativeMilMethods.MilGraphicCode_TextOutlineOptions_Get(getNativeObject());
			GC.KeepAlive(this);
			return eRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_TextOutlineOptions_Set(getNativeObject(),
				(NativeMilMethods.MilGraphicCodeTextOutlining)value);
			GC.KeepAlive(this);
			}
		}
	/// <summary>
	/// Write-only; a null value skips the native call and leaves the current native font unchanged.
	/// </summary>
	public FontStyle DefaultFont
		{
		set
			{
			if(value != null)
				NativeMilMethods.MilGraphicCode_DefaultFont_Set(getNativeObject(), value.getNativeObject());
			GC.KeepAlive(this);
			}
		}
	/// <summary>
	/// Stored and read back as a double through the native getter and setter.
	/// </summary>
	public double FontScaling
		{
		get
			{
			double dRet = NativeMilMethods.MilGraphicCode_FontScaling_Get(getNativeObject());
			GC.KeepAlive(this);
			return dRet;
			}
		set
			{
			NativeMilMethods.MilGraphicCode_FontScaling_Set(getNativeObject(), value);
			GC.KeepAlive(this);
			}
		}
	public uint fillColour()
		{
		uint nRet = NativeMilMethods.Mil2525SIDCCode_fillColour(getNativeObject());
		GC.KeepAlive(this);
		return nRet;
		}
	public uint strokeColour()
		{
		uint nRet = NativeMilMethods.Mil2525SIDCCode_strokeColour(getNativeObject());
		GC.KeepAlive(this);
		return nRet;
		}
	/// <summary>
	/// Read and written directly through the native getter and setter.
	/// </summary>
	public bool UseAlternateStatusSymbols
		{
		get
			{
			bool bRet = NativeMilMethods.Mil2525SIDCCode_UseAlternateStatusSymbols_get(getNativeObject());
			GC.KeepAlive(this);
			return bRet;
			}
		set
			{
			NativeMilMethods.Mil2525SIDCCode_UseAlternateStatusSymbols_set(getNativeObject(), value);
			GC.KeepAlive(this);
			}
		}
	/// <summary>
	/// The native setter takes both civilian-colour flags in one call, so this setter reads the
	/// current hostile/suspect flag and passes it back unchanged; e.g. setting true while that flag
	/// is true sends (true, true).
	/// </summary>
	public bool UseCivilianColors
		{
		set
			{
			NativeMilMethods.Mil2525SIDCCode_UseCivilianColors_set(getNativeObject(), value,
				NativeMilMethods.Mil2525SIDCCode_ApplyCivilianColorsToHostileSuspect_get(getNativeObject()));
			GC.KeepAlive(this);
			}
		get
			{
			bool bRet = NativeMilMethods.Mil2525SIDCCode_UseCivilianColors_get(getNativeObject());
			GC.KeepAlive(this);
			return bRet;
			}
		}
	/// <summary>
	/// Mirror of UseCivilianColors: the current civilian-colour flag is read and resent with the
	/// new value, so setting false while civilian colours are on sends (true, false).
	/// </summary>
	public bool ApplyCivilianColorsToHostileSuspect
		{
		set
			{
			NativeMilMethods.Mil2525SIDCCode_UseCivilianColors_set(getNativeObject(),
				NativeMilMethods.Mil2525SIDCCode_UseCivilianColors_get(getNativeObject()), value);
			GC.KeepAlive(this);
			}
		get
			{
			bool bRet = NativeMilMethods.Mil2525SIDCCode_ApplyCivilianColorsToHostileSuspect_get(getNativeObject());
			GC.KeepAlive(this);
			return bRet;
			}
		}
	/// <summary>
	/// Delegates to getSymbol(bool) with true.
	/// </summary>
	public ScreenGroupSymbol getSymbol()
		{
		return getSymbol(true);
		}
	/// <summary>
	/// Every screen-group overload ends in getMil2525ScreenGroup(bool); the parameterless ones pass
	/// false, which leaves the sized polygon out.
	/// </summary>
	public ScreenGroup getScreenGroup(bool bIncludeSizedPolygon)
		{
		return getMil2525ScreenGroup(bIncludeSizedPolygon);
		}
	public ScreenGroup getScreenGroup()
		{
		return getMil2525ScreenGroup(false);
		}
	public Mil2525ScreenGroup getMil2525ScreenGroup()
		{
		return getMil2525ScreenGroup(false);
		}
	/// <summary>
	/// The native graphic type is translated to the managed TacticalGraphic.GraphicType by
	/// MilMethodsCLI.TacticalGraphicTypeFrom.
	/// </summary>
	public TacticalGraphic.GraphicType graphicType()
		{
		TacticalGraphic.GraphicType grType =
			MilMethodsCLI.TacticalGraphicTypeFrom(NativeMilMethods.Mil2525SIDCCode_graphicType(getNativeObject()));
		GC.KeepAlive(this);
		return grType;
		}
	/// <summary>
	/// The switch only chooses which managed wrapper class to create, so callers can cast the
	/// result, e.g. LINE gives a LineGraphic. The native graphic handle is then attached with
	/// setNativeObject. Any type not listed falls back to a plain TacticalGraphic.
	/// </summary>
	public TacticalGraphic getTacticalGraphic()
		{
		TacticalGraphic graphic;
		switch(graphicType())
			{
			case TacticalGraphic.GraphicType.LINE:
				graphic = new LineGraphic();
				break;
			case TacticalGraphic.GraphicType.DUAL_LINE:
				graphic = new DualLineGraphic();
				break;
			case TacticalGraphic.GraphicType.ARROW_LINE:
				graphic = new ArrowLineGraphic();
				break;
			case TacticalGraphic.GraphicType.POLYLINE:
				graphic = new PolyLineGraphic();
				break;
			case TacticalGraphic.GraphicType.RECTANGLE:
				graphic = new RectangleGraphic();
				break;
			case TacticalGraphic.GraphicType.TRAPEZOID:
				graphic = new TrapezoidGraphic();
				break;
			case TacticalGraphic.GraphicType.CIRCLE:
				graphic = new CircleGraphic();
				break;
			case TacticalGraphic.GraphicType.POLYGON:
				graphic = new PolygonGraphic();
				break;
			case TacticalGraphic.GraphicType.ARC_90_LINE:
				graphic = new Arc90LineGraphic();
				break;
			case TacticalGraphic.GraphicType.ARC_180_LINE:
				graphic = new Arc180LineGraphic();
				break;
			case TacticalGraphic.GraphicType.RANGE:
				graphic = new RangeGraphic();
				break;
			case TacticalGraphic.GraphicType.SYMBOL:
				graphic = new SymbolGraphic();
				break;
			default:
				graphic = new TacticalGraphic();
				break;
			}
		IntPtr nativeObj = NativeMilMethods.Mil2525SIDCCode_getTacticalGraphic(getNativeObject());
		graphic.setNativeObject(nativeObj);
		GC.KeepAlive(this);
		return graphic;
		}
	/// <summary>
	/// Returns the native verification result as an int, with no interpretation on the managed
	/// side.
	/// </summary>
	public int verifyGraphicCode()
		{
		int nRet = NativeMilMethods.Mil2525SIDCCode_verifyGraphicCode(getNativeObject());
		GC.KeepAlive(this);
		return nRet;
		}
	/// <summary>
	/// Each is...Empty or isStatusReserved method asks the native code about one field of the
	/// current code and returns its answer unchanged.
	/// </summary>
	public bool isSchemaEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isSchemaEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isAffiliationEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isAffiliationEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isDimension_CategoryEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isDimension_CategoryEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isStaticDynamicEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isStaticDynamicEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isStatusEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isStatusEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isStatusReserved()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isStatusReserved(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isFunctionIDEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isFunctionIDEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isSymbolModifierEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isSymbolModifierEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isGraphicTypeEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isGraphicTypeEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isCountryCodeEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isCountryCodeEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public bool isOrderOfBattleEmpty()
		{
		bool bRet = NativeMilMethods.Mil2525SIDCCode_isOrderOfBattleEmpty(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	/// <summary>
	/// Both overloads pass the option through as a raw int in either direction.
	/// </summary>
	public int graphicOption()
		{
		int nRet = NativeMilMethods.Mil2525SIDCCode_graphicOption(getNativeObject());
		GC.KeepAlive(this);
		return nRet;
		}
	public void graphicOption(int nGraphicOption)
		{
		NativeMilMethods.Mil2525SIDCCode_graphicOption(getNativeObject(), nGraphicOption);
		GC.KeepAlive(this);
		}
	/// <summary>
	/// The schema comes back as a single signed 8-bit value.
	/// </summary>
	public sbyte getSchema()
		{
		sbyte nRet = NativeMilMethods.Mil2525SIDCCode_getSchema(getNativeObject());
		GC.KeepAlive(this);
		return nRet;
		}
	/// <summary>
	/// Builds the symbol ID string on the native side; a zero pointer gives null, otherwise the
	/// ANSI text is copied into a managed string.
	/// </summary>
	public string createSymbolID(bool bIncludeSizedPolygon)
		{
		IntPtr ptrRet = NativeMilMethods.Mil2525SIDCCode_createSymbolID(getNativeObject(), bIncludeSizedPolygon);
		if(ptrRet != IntPtr.Zero)
			{
			GC.KeepAlive(this);
			return Marshal.PtrToStringAnsi(ptrRet);
			}
		return null;
		}
	/// <summary>
	/// Calls the native reset for this object; no managed state is touched.
	/// </summary>
	public void resetFactory()
		{
		NativeMilMethods.Mil2525SIDCCode_resetFactory(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.Mil2525SIDCCode getNativeObject()
		{
		// The cast throws InvalidCastException if the base object holds a native object of another
		// type.
		return (NativeMilMethods.Mil2525SIDCCode)base.getNativeObject();
		}
	}

/// <summary>
/// Groups air segments under one native corridor, with rhumb-line and auto-orientation settings and
/// an optional Mil2525SIDCCode.
/// </summary>
public class AirCorridor : BasicGroup
	{
	/// <summary>
	/// Holds the wrapper passed to setMil2525SIDCCode, so getMil2525SIDCCode returns that same
	/// instance and the wrapper stays reachable for as long as the corridor is.
	/// </summary>
	protected Mil2525SIDCCode _Mil2525SIDCCode;
	public void setUseRhumbLines(bool bUseRhumbLines)
		{
		NativeMilMethods.AirCorridor_setUseRhumbLines(getNativeObject(), bUseRhumbLines);
		GC.KeepAlive(this);
		}
	public bool getUseRhumbLines()
		{
		bool bRet = NativeMilMethods.AirCorridor_getUseRhumbLines(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public void setAutoOrientScreenPrimitives(bool bAutoOrient)
		{
		NativeMilMethods.AirCorridor_setAutoOrientScreenPrimitives(getNativeObject(), bAutoOrient);
		GC.KeepAlive(this);
		}
	public bool getAutoOrientScreenPrimitives()
		{
		bool bRet = NativeMilMethods.AirCorridor_getAutoOrientScreenPrimitives(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	/// <summary>
	/// A null argument passes a null native code, and the cached field is set to null as well.
	/// </summary>
	public void setMil2525SIDCCode(Mil2525SIDCCode pMil2525SIDCCode)
		{
		NativeMilMethods.Mil2525SIDCCode pNativeSIDC = null;
		if(pMil2525SIDCCode != null)
			pNativeSIDC = (NativeMilMethods.Mil2525SIDCCode)pMil2525SIDCCode.getNativeObject();
		NativeMilMethods.AirCorridor_setMil2525SIDCCode(getNativeObject(), pNativeSIDC);
		_Mil2525SIDCCode = pMil2525SIDCCode;
		}
	/// <summary>
	/// Returns the cached wrapper without asking native code, so it is null until
	/// setMil2525SIDCCode is called.
	/// </summary>
	public Mil2525SIDCCode getMil2525SIDCCode()
		{
		return _Mil2525SIDCCode;
		}
	/// <summary>
	/// refreshList runs first so the managed child list matches the native group before the lookup;
	/// a zero handle gives null, otherwise the factory's wrapper is cast to AirSegment.
	/// </summary>
	public AirSegment getAirSegment(uint nIndex)
		{
		AirSegment pSegment = null;
		refreshList();
		IntPtr nativeObj = NativeMilMethods.AirCorridor_getAirSegment(getNativeObject(), nIndex);
		if(nativeObj != IntPtr.Zero)
			pSegment = (AirSegment)IACCLIFactory.GetCLIDisplayObject(nativeObj);
		GC.KeepAlive(this);
		return pSegment;
		}
	/// <summary>
	/// Removal goes through the same handle-to-wrapper mapping, and the wrapper of the removed
	/// segment is returned, or null for a zero handle.
	/// </summary>
	public AirSegment removeAirSegment(uint nIndex)
		{
		AirSegment pSegment = null;
		refreshList();
		IntPtr nativeObj = NativeMilMethods.AirCorridor_removeAirSegment(getNativeObject(), nIndex);
		if(nativeObj != IntPtr.Zero)
			pSegment = (AirSegment)IACCLIFactory.GetCLIDisplayObject(nativeObj);
		GC.KeepAlive(this);
		return pSegment;
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.AirCorridor getNativeObject()
		{
		return (NativeMilMethods.AirCorridor)base.getNativeObject();
		}
	}

/// <summary>
/// The two fields hold the last graphics returned by getControlPointGraphic and getSegmentGraphic.
/// </summary>
public class AirSegment : BasicGroup
	{
	protected TacticalGraphic _controlPointGraphic;
	protected TacticalGraphic _segmentGraphic;
	public void setUseRhumbLines(bool bUseRhumbLines)
		{
		NativeMilMethods.AirRoute_setUseRhumbLines(getNativeObject(), bUseRhumbLines);
		GC.KeepAlive(this);
		}
	public bool getUseRhumbLines()
		{
		bool bRet = NativeMilMethods.AirRoute_getUseRhumbLines(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	public void setAutoOrientScreenPrimitives(bool bAutoOrient)
		{
		NativeMilMethods.AirRoute_setAutoOrientScreenPrimitives(getNativeObject(), bAutoOrient);
		GC.KeepAlive(this);
		}
	public bool getAutoOrientScreenPrimitives()
		{
		bool bRet = NativeMilMethods.AirRoute_getAutoOrientScreenPrimitives(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	/// <summary>
	/// The result, including null for a zero handle, overwrites _controlPointGraphic each time this
	/// is called.
	/// </summary>
	public TacticalGraphic getControlPointGraphic()
		{
		refreshList();
		IntPtr nativeObj = NativeMilMethods.AirRoute_getControlPointGraphic(getNativeObject());
		TacticalGraphic retVal = null;
		if(nativeObj != IntPtr.Zero)
			retVal = (TacticalGraphic)IACCLIFactory.GetCLIDisplayObject(nativeObj);
		_controlPointGraphic = retVal;
		return retVal;
		}
	/// <summary>
	/// Same as getControlPointGraphic, but stores into _segmentGraphic.
	/// </summary>
	public TacticalGraphic getSegmentGraphic()
		{
		refreshList();
		IntPtr nativeObj = NativeMilMethods.AirRoute_getSegmentGraphic(getNativeObject());
		TacticalGraphic retVal = null;
		if(nativeObj != IntPtr.Zero)
			retVal = (TacticalGraphic)IACCLIFactory.GetCLIDisplayObject(nativeObj);
		_segmentGraphic = retVal;
		return retVal;
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.AirSegment getNativeObject()
		{
		return (NativeMilMethods.AirSegment)base.getNativeObject();
		}
	}

public partial class Arc180LineGraphic : TacticalGraphic
	{
	/// <summary>
	/// Same guarded construction as Mil2525SIDCCode: if createNativeObject throws, the object is
	/// disposed before the exception propagates.
	/// </summary>
	public Arc180LineGraphic()
		{
		bool bOk = false;
		try
			{
			createNativeObject();
			bOk = true;
			}
		finally
			{
			if(!bOk)
				Dispose(true);
			}
		}
	/// <summary>
	/// Each graphic class's clear calls the native clear function for its own native type.
	/// </summary>
	public void clear()
		{
		NativeMilMethods.Arc180LineGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.Arc180LineGraphic getNativeObject()
		{
		// Narrows the base handle to the native Arc180LineGraphic; a different native type throws
		// InvalidCastException.
		return (NativeMilMethods.Arc180LineGraphic)base.getNativeObject();
		}
	}

public partial class Arc90LineGraphic : TacticalGraphic
	{
	/// <summary>
	/// Guarded construction, identical to Arc180LineGraphic.
	/// </summary>
	public Arc90LineGraphic()
		{
		bool bOk = false;
		try
			{
			createNativeObject();
			bOk = true;
			}
		finally
			{
			if(!bOk)
				Dispose(true);
			}
		}
	public void clear()
		{
		NativeMilMethods.Arc90LineGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.Arc90LineGraphic getNativeObject()
		{
		return (NativeMilMethods.Arc90LineGraphic)base.getNativeObject();
		}
	}

public class ArrowLineGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.ArrowLineGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.ArrowLineGraphic getNativeObject()
		{
		return (NativeMilMethods.ArrowLineGraphic)base.getNativeObject();
		}
	}

public class CircleGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.CircleGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.CircleGraphic getNativeObject()
		{
		return (NativeMilMethods.CircleGraphic)base.getNativeObject();
		}
	}

public class DualLineGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.DualLineGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.DualLineGraphic getNativeObject()
		{
		return (NativeMilMethods.DualLineGraphic)base.getNativeObject();
		}
	}

public class LineGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.LineGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.LineGraphic getNativeObject()
		{
		return (NativeMilMethods.LineGraphic)base.getNativeObject();
		}
	}

/// <summary>
/// Derives from LineGraphic, but its clear and getNativeObject work on the native PolyLineGraphic
/// type.
/// </summary>
public class PolyLineGraphic : LineGraphic
	{
	public void clear()
		{
		NativeMilMethods.PolyLineGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.PolyLineGraphic getNativeObject()
		{
		return (NativeMilMethods.PolyLineGraphic)base.getNativeObject();
		}
	}

public class RectangleGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.RectangleGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.RectangleGraphic getNativeObject()
		{
		return (NativeMilMethods.RectangleGraphic)base.getNativeObject();
		}
	}

/// <summary>
/// Derives from DualLineGraphic, with clear and getNativeObject working on the native
/// TrapezoidGraphic type.
/// </summary>
public class TrapezoidGraphic : DualLineGraphic
	{
	public void clear()
		{
		NativeMilMethods.TrapezoidGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.TrapezoidGraphic getNativeObject()
		{
		return (NativeMilMethods.TrapezoidGraphic)base.getNativeObject();
		}
	}

public class PolygonGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.PolygonGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.PolygonGraphic getNativeObject()
		{
		return (NativeMilMethods.PolygonGraphic)base.getNativeObject();
		}
	}

public class RangeGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.RangeGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}
	public bool getDisplayArrow()
		{
		bool bRet = NativeMilMethods.RangeGraphic_getDisplayArrow(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}
	/// <summary>
	/// Nested ranges are fetched by index after refreshList; a zero handle gives null, otherwise
	/// the factory's wrapper is cast to RangeGraphic.
	/// </summary>
	public RangeGraphic getRange(uint nIndex)
		{
		refreshList();
		IntPtr nativeObj = NativeMilMethods.RangeGraphic_getRange(getNativeObject(), nIndex);
		RangeGraphic retVal = null;
		if(nativeObj != IntPtr.Zero)
			retVal = (RangeGraphic)IACCLIFactory.GetCLIDisplayObject(nativeObj);
		GC.KeepAlive(this);
		return retVal;
		}
	/// <summary>
	/// Returns the native success flag for removing the range at nIndex.
	/// </summary>
	public bool removeRange(uint nIndex)
		{
		bool bOk = NativeMilMethods.RangeGraphic_removeRange(getNativeObject(), nIndex);
		GC.KeepAlive(this);
		return bOk;
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.RangeGraphic getNativeObject()
		{
		return (NativeMilMethods.RangeGraphic)base.getNativeObject();
		}
	}

public class SymbolGraphic : TacticalGraphic
	{
	public void clear()
		{
		NativeMilMethods.SymbolGraphic_clear(getNativeObject());
		GC.KeepAlive(this);
		}
	/// <summary>
	/// refreshList runs after the native change so the managed child list picks up whatever the
	/// change did to the group; the native return flag is passed back unchanged.
	/// </summary>
	public bool setHeadquartersStaff(bool bVisible)
		{
		bool bRet = NativeMilMethods.SymbolGraphic_setHeadquartersStaff(getNativeObject(), bVisible);
		refreshList();
		return bRet;
		}
	public bool getHeadquartersStaff()
		{
		bool bRet = NativeMilMethods.SymbolGraphic_getHeadquartersStaff(getNativeObject());
		GC.KeepAlive(this);
		return bRet;
		}

	// These methods are for internal and advanced use only

	protected new NativeMilMethods.SymbolGraphic getNativeObject()
		{
		return (NativeMilMethods.SymbolGraphic)base.getNativeObject();
		}
	}
}
