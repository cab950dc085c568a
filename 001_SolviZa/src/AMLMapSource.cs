namespace SolviZa
{
    /// <summary>
    /// The AMLMapSource class is used to load and interpret an US Navy Arctic Mapping Library (AML) raster source.
    /// </summary>
	public class AMLMapSource : NetCDFMapSource
	{
		/// <summary>
		/// This copy constructor keeps nothing from source, and the new wrapper has no state of its
		/// own.
		/// </summary>
		public AMLMapSource(AMLMapSource source)
		{
		}

		public AMLMapSource()
		{
		}

		public ColorMode AMLColorMode
		{
			// Gives the same value as NetCDFColorMode, under the AML name.
			get { return this.NetCDFColorMode; }
		}

		public override MapType TypeOfMap
		{
			get { return MapType.AMLMap; }
		}

	};
}
