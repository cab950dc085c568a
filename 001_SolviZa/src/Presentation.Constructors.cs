namespace SolviZa
{
	/// <summary>
	/// A new presentation, and a new layer of presentations, each on a new native object.
	/// </summary>
	public partial class BasicPresentation
	{
		public unsafe BasicPresentation()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}
	}

	public partial class PresentationLayer2D
	{
		public unsafe PresentationLayer2D()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}
	}
}
