using System;
using System.Runtime.InteropServices;


namespace SolviZa
{
    /// <summary>
    /// Base class for style sheets. Its enum values must keep the same numbers as the native enums
    /// they mirror.
    /// </summary>
    public abstract class StyleSheet : BaseObject
    {

        /// <summary>
        /// Set whether a preference is to replace settings or is to accumulate settings between subsequent 
        /// calls to apply.
        /// </summary>
        /// <remarks>
        /// First call of applying a preference setting is always going to replace settings (in essence a reset
        /// of the MapStyle).
        /// </remarks>
		public enum ApplyMode : int
		{
			/// <summary>
			/// The first apply always replaces settings, whatever mode is chosen.
			/// </summary>
			ApplyMode_Append = 0,
			ApplyMode_Replace = 1
		};

		/// <summary>
		/// Loads the file format verbatim and blindly.
		/// </summary>
		public enum FileFormat : int
		{
			/// <summary>
			/// Format_None is what saveToString and saveToFile always pass to the native side.
			/// </summary>
			Format_None = 0,
			Legacy_MapStyle = 1
		};

		/// <summary>
		/// The number of items in the stylesheet. 
		/// </summary> 
		/// <returns>A value from 0 up to the number of features in the style sheet.</returns>
		unsafe public int Count
        {
            get {
				int count = InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_Count((InterMAPhics.StyleSheet*)getNativeObject());

				GC.KeepAlive(this);
				return count;
            }
        }
		
		/// <summary>
		/// Clears the MapStyleSheet of all styles.
		/// </summary>
		unsafe public void clear()
		{
			InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_clear((InterMAPhics.StyleSheet*)getNativeObject());

            GC.KeepAlive(this);
		}

		/// <summary>
		/// Loads a stylesheet from a string buffer.
		/// </summary>
		/// <remarks>
		/// Instead of storing styles in a file as in loadFromFile you can store the stylesheet in
		/// memory as a char buffer and use this method to load the stylesheet.
		/// </remarks>
		/// <param name="str">A string representing the stylesheet to load.</param>
		/// <returns>True if successfully loaded.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool loadFromString(String str)
		{
			// The string becomes ANSI on the unmanaged heap, so characters outside the current
			// code page may change. It must be freed after the call.
			IntPtr ptrStr = Marshal.StringToHGlobalAnsi(str);
			sbyte *pszStr = (sbyte *)ptrStr.ToPointer();
			bool bRetVal = InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_loadFromString((InterMAPhics.StyleSheet*)getNativeObject(), pszStr);
			// The native side must not keep the pointer after it returns, because the buffer is
			// freed right here.
			Marshal.FreeHGlobal(ptrStr);

			GC.KeepAlive(this);
			return bRetVal;
		}

		/// <summary>
		/// Save a stylesheet to a string buffer.
		/// </summary>
		/// <remarks>
		/// Instead of storing styles in a file as in saveToFile you can store them as a char buffer in
		/// memory and use this method to do that.
		/// </remarks>
		/// <returns>The stylesheet as a string.</returns>
		unsafe public String saveToString()
		{
			// The native string is owned by the caller. It is copied into a managed string and
			// then released with deleteString.
			sbyte *pszStr = InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_saveToString((InterMAPhics.StyleSheet*)getNativeObject(), InterMAPhics.StyleSheet.FileFormat.Format_None);
			String str = new String(pszStr);
			// Copying must happen before deleteString, because the pointer is invalid once it has
			// been deleted.
			InterMAPhicsCPP.deleteString(pszStr);
			GC.KeepAlive(this);

			return str;
		}

		/// <summary>
		/// Loads a stylesheet from a text file.
		/// </summary>
		/// <param name="fileName">Name of the file to load preferences from.</param>
		/// <returns>True if successfully loaded.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool loadFromFile(String fileName)
		{
			// Same ANSI marshal, call and free pattern as loadFromString, applied to the file
			// path.
			IntPtr ptrStr = Marshal.StringToHGlobalAnsi(fileName);
			sbyte *pszStr = (sbyte *)ptrStr.ToPointer();
			bool bRetVal = InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_loadFromFile((InterMAPhics.StyleSheet*)getNativeObject(), pszStr);
			Marshal.FreeHGlobal(ptrStr);

			GC.KeepAlive(this);
			return bRetVal;
		}

		/// <summary>
		/// Save a stylesheet to a text file.
		/// </summary>
		/// <param name="fileName">Name of the file to save preferences to.</param>
		/// <returns>True if successfully saved.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool saveToFile(String fileName)
		{
           // The file is saved in Format_None, the same format saveToString uses.
           IntPtr ptrStr = Marshal.StringToHGlobalAnsi(fileName);
			sbyte *pszStr = (sbyte *)ptrStr.ToPointer();
			bool bRetVal = InterMAPhicsCPP.MapStyleSheet_MapStyleSheet_saveToFile((InterMAPhics.StyleSheet*)getNativeObject(), pszStr, InterMAPhics.StyleSheet.FileFormat.Format_None);
			Marshal.FreeHGlobal(ptrStr);

			GC.KeepAlive(this);
			return bRetVal;
		}

		/// <summary>
		/// Internal hiding accessor that casts the base pointer to the native StyleSheet type.
		/// </summary>
		internal unsafe new InterMAPhics.StyleSheet* getNativeObject()
		{
			return (InterMAPhics.StyleSheet*)(base.getNativeObject());
		}

		public StyleSheet()
		{
		}

	} // public class StyleSheet : BaseObject
}
