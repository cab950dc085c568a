using System.Linq;

namespace SolviZa
{
	/// <summary>
	/// Internal peer object holding the native dynamic color.
	/// </summary>
	public class DynamicColorInternal : BaseObject
	{
		/// <summary>
		/// Returns the native object associated with this instance.
		/// </summary>
		/// <returns>Native object.</returns>
		unsafe new public InterMAPhics.DynamicColor* getNativeObject()
		{
			return (InterMAPhics.DynamicColor*)base.getNativeObject();
		}
	}

	/// <summary>
	/// Color whose value is read back from a native peer object.
	/// </summary>
	public partial class DynamicColor : Color
	{
		/// <summary>
		/// Creates a dynamic color object.
		/// </summary>
		/// <param name="red">Red color value; for use only with certain resources.</param>
		/// <param name="green">Green color value; for use only with certain resources.</param>
		/// <param name="blue">Blue color value; for use only with certain resources.</param>
		/// <param name="alpha">Alpha color value; for use only with certain resources.</param>

		public DynamicColor(byte red, byte green, byte blue, byte alpha)
		{
			// The peer must exist before setColor runs.
			internalPeer = new DynamicColorInternal();
			setColor(red, green, blue, alpha);
		}

		/// <summary>
		/// Creates a dynamic color object.
		/// </summary>
		/// <param name="red">Red color value; for use only with certain resources.</param>
		/// <param name="green">Green color value; for use only with certain resources.</param>
		/// <param name="blue">Blue color value; for use only with certain resources.</param>

		public DynamicColor(byte red, byte green, byte blue)
		{
			internalPeer = new DynamicColorInternal();
			// Alpha defaults to 255.
			setColor(red, green, blue, 255);
		}

		/// <summary>
		/// Creates a dynamic color object.
		/// </summary>
		/// <param name="value">Packed color value.</param>
		/// <param name="format">Format arrangement for the color value.</param>

		public DynamicColor(uint value, ColorFormat format)
		{
			internalPeer = new DynamicColorInternal();
			setColor(value, format);
		}

		/// <summary>
		/// Creates a dynamic color object.
		/// </summary>
		/// <param name="value">Packed color value.</param>

		public DynamicColor(uint value)
		{
			internalPeer = new DynamicColorInternal();
			// The value is interpreted in RGBA order.
			setColor(value, ColorFormat.RGBA);
		}

		/// <summary>
		/// Creates a dynamic color object.
		/// </summary>

		public DynamicColor()
		{
			internalPeer = new DynamicColorInternal();
			// The packed value 255 in RGBA gives red, green and blue of 0 with alpha 255, which is
			// opaque black.
			setColor((uint)255, ColorFormat.RGBA);
		}
		/// <summary>
		/// Gets or sets a value that represents the native color value.
		/// </summary>
		public uint RGBA
		{
			get
			{
				return getColor(ColorFormat.RGBA);
			}
			set
			{
				setColor(value, ColorFormat.RGBA);
			}
		}
		/// <summary>
		/// Reads the native value and copies it into the base Color as well, so the cached base
		/// value follows the native peer.
		/// </summary>
		unsafe public uint getColor(ColorFormat format)
		{
			// The format cast assumes the managed and native ColorFormat enums share the same
			// numbering.
			uint value = nat_getPackedValue(internalPeer.getNativeObject(), (InterMAPhics.Color.ColorFormat)format);
			base.setColor(value, format);
			return value;

		}

		#region External members
		/// <summary>
		/// Owns the native color; each DynamicColor gets its own peer.
		/// </summary>
		internal DynamicColorInternal internalPeer;

		#endregion
	}
}
