namespace SolviZa
{
	/// <summary>
	/// Setting the point from its MGRS text.
	/// </summary>
	public partial class MGRSPoint
	{
		private unsafe void setMGRSString(string value)
		{
			InterMAPhics.Native.Set(getNativeObject(), "MGRSString", value);
		}
	}
}
