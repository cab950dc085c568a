using System;

namespace SolviZa
{
	/// <summary>
	/// Abstract class representing the common interface of font styles
	/// </summary>
	public abstract partial class FontStyle : BaseObject
	{
		
		/// <summary>
		/// Enumerated values of the possible basic font styles
		/// </summary>
		public enum FontType
		{
			/// <summary>
			/// Only the kind of font is recorded here; the native font object holds the details.
			/// </summary>
			Basic,
			Windows
		}
		/// <summary>
		/// Inequality operator
		/// </summary>
		/// <param name="first">First font object to compare</param>
		/// <param name="second">Second font object to compare</param>
		/// <returns>true if objects are not equivalent</returns>
		public static bool operator !=(FontStyle first, FontStyle second)
		{
			// Defined in terms of ==, so both operators always agree.
			return !(first == second);
		}

		/// <summary>
		/// Creates a reference to an object that is valid but has not been initialized yet.
		/// </summary>
		internal FontStyle()
			: base()
		{
		}
		
		/// <summary>
		/// Creates a new font style object of the specified type
		/// </summary>
		/// <param name="type">Type of font to create</param>
		internal FontStyle(FontType type)
			: base()
		{
			// If anything in this block throws, the partly built object is disposed before the
			// exception is rethrown.
			try
			{
				_fontType = type;
			}
			catch
			{
				Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Gets the type of font style
		/// </summary>
		public FontStyle.FontType StyleType
		{
			get
			{
				return _fontType;
			}
		}

		/// <summary>
		/// Set once in the typed constructor; the parameterless constructor leaves it at its
		/// default, Basic.
		/// </summary>
		internal FontType _fontType;


		#region External methods
		
		unsafe new public InterMAPhics.FontStyle* getNativeObject()
		{
			return (InterMAPhics.FontStyle*)base.getNativeObject();
		}
		#endregion
	}
}
