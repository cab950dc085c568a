/*
 * Wraps a native basic line object, reading its pattern type once at construction and translating
 * cap and join styles between managed and native enums on every access. The internal constructor
 * attaches the native pointer and caches the converted line type in _basicLineType. Equality and
 * LineType use only that cached value, while CapStyle and JoinStyle read and write the native
 * object each time through the typed pointer from getNativeObject.
 */
using System;
using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Implementation of basic/vanilla line style objects
	/// </summary>
	public partial class BasicLine : LineStyle
	{
		/// <summary>
		/// Pattern types of lines currently supported with basic lines
		/// </summary>
		public enum BasicLineType
		{
			/// <summary>
			/// None is 0, so it is also the default value of _basicLineType.
			/// </summary>
			None = 0,
			Solid,
			Dashed,
			Dotted,
			DashDot,
			DashDotDot
		}
		/// <summary>
		/// Creates a line style object from the native object using the parameter given.
		/// This constructor is only used from within this project.
		/// </summary>
		/// <param name="basicLineNative">Native object to use as line style</param>
		internal unsafe BasicLine(InterMAPhics.BasicLine* basicLineNative)
			: base(LineStyleType.Basic)
		{
			
			bool success = false;
			try
			{
				setNativeObject(basicLineNative);
				switch (nat_getLineType(basicLineNative))
				{
					case InterMAPhics.BasicLine.BasicLineType.BasicLineNone:
						_basicLineType = BasicLine.BasicLineType.None;
						success = true;
						break;
					case InterMAPhics.BasicLine.BasicLineType.BasicLineSolid:
						_basicLineType = BasicLine.BasicLineType.Solid;
						success = true;
						break;
					case InterMAPhics.BasicLine.BasicLineType.BasicLineDashed:
						_basicLineType = BasicLine.BasicLineType.Dashed;
						success = true;
						break;
					case InterMAPhics.BasicLine.BasicLineType.BasicLineDotted:
						_basicLineType = BasicLine.BasicLineType.Dotted;
						success = true;
						break;
					case InterMAPhics.BasicLine.BasicLineType.BasicLineDashDot:
						_basicLineType = BasicLine.BasicLineType.DashDot;
						success = true;
						break;
					case InterMAPhics.BasicLine.BasicLineType.BasicLineDashDotDot:
						_basicLineType = BasicLine.BasicLineType.DashDotDot;
						success = true;
						break;
					// A native type outside the six listed cases leaves _basicLineType at its
					// default, None.
					default:
						success = true;
						break;
				}
			}
			catch
			{
				// If attaching the native object or reading its type throws, the partly built
				// wrapper is disposed before the exception is rethrown.
				Dispose(true);
				throw;
			}
		}
		

		/// <summary>
		/// C# equality operator.
		/// </summary>
		/// <param name="first">First object to use in comparison.</param>
		/// <param name="second">Second object to use in comparison.</param>
		/// <returns>True if the objects are equal; false otherwise.</returns>
		public static bool operator ==(BasicLine first, BasicLine second)
		{
			bool retVal = false;

			// A null operand equals only another null. Two non-null lines are equal when their
			// cached line types match, so cap and join styles are ignored: for example, a dashed
			// line with round caps equals a dashed line with flat caps.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
				return false;
			else if ((object)first == null && (object)second == null)
				return true;

			if (first._basicLineType == second._basicLineType)
				return true;

			return retVal;
		}

		public static bool operator !=(BasicLine first, BasicLine second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Gets the type of basic line.
		/// </summary>
		public BasicLine.BasicLineType LineType
		{
			get
			{
				return _basicLineType;
			}
		}

		unsafe public LineStyle.CapStyleType CapStyle
		{
			get
			{
				// Each read queries the native object. Any native value other than Squared, Flat
				// or Round is reported as None.
				switch (nat_getCapStyle(getNativeObject()))
				{
					case InterMAPhics.LineStyle.CapStyleType.Squared:
						return LineStyle.CapStyleType.Squared;
					case InterMAPhics.LineStyle.CapStyleType.Flat:
						return LineStyle.CapStyleType.Flat;
					case InterMAPhics.LineStyle.CapStyleType.Round:
						return LineStyle.CapStyleType.Round;
				}
				return LineStyle.CapStyleType.None;
			}
			set
			{
				switch (value)
				{
					case LineStyle.CapStyleType.None:
						nat_setCapStyle(getNativeObject(), InterMAPhics.LineStyle.CapStyleType.None);
						break;
					case CapStyleType.Squared:
						nat_setCapStyle(getNativeObject(), InterMAPhics.LineStyle.CapStyleType.Squared);
						break;
					case CapStyleType.Flat:
						nat_setCapStyle(getNativeObject(), InterMAPhics.LineStyle.CapStyleType.Flat);
						break;
					case CapStyleType.Round:
						nat_setCapStyle(getNativeObject(), InterMAPhics.LineStyle.CapStyleType.Round);
						break;
					// Values outside the four named cap styles are stored in the native object as
					// None.
					default:
						nat_setCapStyle(getNativeObject(), InterMAPhics.LineStyle.CapStyleType.None);
						break;
				}
				// GC.KeepAlive keeps this wrapper reachable until the native call that uses its
				// pointer has returned.
				GC.KeepAlive(this);
			}
		}

		unsafe public LineStyle.JoinStyleType JoinStyle
		{
			get
			{
				// This uses the same mapping as CapStyle: native values other than Bevel, Miter
				// and Round come back as None.
				switch (nat_getJoinStyle(getNativeObject()))
				{
					case InterMAPhics.LineStyle.JoinStyleType.Bevel:
						return LineStyle.JoinStyleType.Bevel;
					case InterMAPhics.LineStyle.JoinStyleType.Miter:
						return LineStyle.JoinStyleType.Miter;
					case InterMAPhics.LineStyle.JoinStyleType.Round:
						return LineStyle.JoinStyleType.Round;
				}
				return LineStyle.JoinStyleType.None;
			}
			set
			{
				switch (value)
				{
					case LineStyle.JoinStyleType.None:
						nat_setJoinStyle(getNativeObject(), InterMAPhics.LineStyle.JoinStyleType.None);
						break;
					case LineStyle.JoinStyleType.Bevel:
						nat_setJoinStyle(getNativeObject(), InterMAPhics.LineStyle.JoinStyleType.Bevel);
						break;
					case LineStyle.JoinStyleType.Miter:
						nat_setJoinStyle(getNativeObject(), InterMAPhics.LineStyle.JoinStyleType.Miter);
						break;
					case LineStyle.JoinStyleType.Round:
						nat_setJoinStyle(getNativeObject(), InterMAPhics.LineStyle.JoinStyleType.Round);
						break;
					default:
						nat_setJoinStyle(getNativeObject(), InterMAPhics.LineStyle.JoinStyleType.None);
						break;
				}
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// This is set only in the constructor and is never refreshed from the native object, so
		/// LineType and == reflect the type read at construction.
		/// </summary>
		internal BasicLineType _basicLineType;


		#region External methods
		
		/// <summary>
		/// This hides the base getNativeObject and returns the same pointer cast to the native
		/// basic line type that the nat_ calls expect.
		/// </summary>
		unsafe new public InterMAPhics.BasicLine* getNativeObject()
		{
			return (InterMAPhics.BasicLine*)base.getNativeObject();
		}
		#endregion
	}
}
