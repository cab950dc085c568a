namespace SolviZa
{
	/// <summary>
	/// Colour scheme of a raster map source.
	/// </summary>
	public enum ColorMode
	{
		Day,
		Night,
		colorModeColor,
		colorModegrayscale
	}

	/// <summary>
	/// Where text sits against its anchor point.
	/// </summary>
	public enum Alignment
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}

	/// <summary>
	/// How raster images are filtered when drawn scaled.
	/// </summary>
	public enum ImageFilteringStyle
	{
		Nearest,
		Linear
	}

	/// <summary>
	/// Kind of an S-57 chart feature.
	/// </summary>
	public enum S57FeatureType
	{
		S57NoFeature,
		S57Point,
		S57Point3D,
		S57PointText,
		S57Line,
		S57LineText,
		S57Area,
		S57AreaText
	}
}
