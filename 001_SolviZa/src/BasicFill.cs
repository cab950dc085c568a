namespace SolviZa
{
	public class BasicFill : FillStyle
	{
		

		/// <summary>
		/// Types of patterns currently supported with basic fills
		/// </summary>
		public enum BasicFillType
		{
			None = 0,
			Hollow,
			Solid,
			HorizontalHatch,
			VerticalHatch,
			ForwardDiagonalHatch,
			BackwardDiagonalHatch,
			Crosshatch,
			DiagonalCrosshatch,
			LightStipple,
			MediumStipple,
			HeavyStipple,
			// The names the program's overlays use for these patterns.
			NONE = None,
			BF_HOLLOW = Hollow,
			BF_TRANSPARENT = Hollow,
			BF_1_PIX_DOTS = LightStipple,
			STIPPLE3 = MediumStipple,
			BF_DIAG_HATCH = DiagonalCrosshatch,
			FILL_FORWARD_DIAGONAL = ForwardDiagonalHatch,
			BLIC_BASIC_FILL_BDIAG_02 = BackwardDiagonalHatch,
			CrossDenseLines = Crosshatch,
			FILL_NONE = None,
			FILL_LIGHT_STIPPLE = LightStipple
		}

		

		/// <summary>
		/// Two basic fills compare equal when both are null or their fill types match; the native
		/// objects themselves are never compared.
		/// </summary>
		/// <summary>
		/// A basic fill of the given pattern.
		/// </summary>
		public unsafe BasicFill(BasicFillType fillType)
			: base(FillStyleType.Basic)
		{
			_basicFillType = fillType;
			InterMAPhics.BasicFill* native = (InterMAPhics.BasicFill*)InterMAPhics.Native.Create();
			InterMAPhics.Native.Set(native, "FillType", fillType);
			setNativeObject(native);
		}

		unsafe internal BasicFill(InterMAPhics.BasicFill* basicFillNative)
			: base(FillStyleType.Basic)
		{
			setNativeObject(basicFillNative);
			_basicFillType = InterMAPhics.Native.Get<BasicFillType>(basicFillNative, "FillType");
		}

		public static bool operator ==(BasicFill first, BasicFill second)
		{
			bool retVal = false;

			// The casts to object force reference null checks, since calling this operator
			// recursively would loop forever.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
				return false;
			else if ((object)first == null && (object)second == null)
				return true;

			if (first._basicFillType == second._basicFillType)
				return true;

			return retVal;
		}

		public static bool operator !=(BasicFill first, BasicFill second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Information about the fill type
		/// </summary>
		public BasicFill.BasicFillType FillType
		{
			get
			{
				return _basicFillType;
			}
		}

		/// <summary>
		/// Nothing in this class assigns this field, so it must be set before equality or FillType
		/// reads are meaningful.
		/// </summary>
		internal BasicFillType _basicFillType;

		#region External methods
		

		unsafe public new InterMAPhics.BasicFill* getNativeObject()
		{
			return (InterMAPhics.BasicFill*)base.getNativeObject();
		}
		#endregion
	}
}
