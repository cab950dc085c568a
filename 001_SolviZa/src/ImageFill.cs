using System;
using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Represents a fill image (stored in a file).
	/// </summary>
	public partial class ImageFill : FillStyle
	{
		
		/// <summary>
		/// Special constructor for internal use only.  Create a fill style from the native type
		/// </summary>
		/// <param name="ImageFillNative">Native object to use as fill style</param>
		unsafe internal ImageFill(InterMAPhics.ImageFill* ImageFillNative)
			: base(FillStyleType.Bitmap)
		{
			
			// Assigned but never read.
			bool success = false;
			try
			{
				setNativeObject(ImageFillNative);
				success = true;
			}
			catch
			{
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
		public static bool operator ==(ImageFill first, ImageFill second)
		{
			// Null checks compare references so that this operator does not recurse.
			if (((object)first == null && (object)second != null) || ((object)first != null && (object)second == null))
			{
				return false;
			}
			if ((object)first == null && (object)second == null)
			{
				return true;
			}
			// Equality depends only on the file name.
			return (first.FileName == second.FileName);
		}

		public static bool operator !=(ImageFill first, ImageFill second)
		{
			return !(first == second);
		}

		/// <summary>
		/// The filename from which the image is loaded.
		/// </summary>
		unsafe public string FileName
		{
			get
			{
				string str = new string(getFileName(getNativeObject()));
				GC.KeepAlive(this);
				return str;
			}
		}

		unsafe new public InterMAPhics.ImageFill* getNativeObject()
		{
			return (InterMAPhics.ImageFill*)base.getNativeObject();
		}
		#region External methods
		#endregion
	}
}
