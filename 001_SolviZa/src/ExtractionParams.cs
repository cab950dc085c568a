using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	/// <summary>
	/// The input structure used by MapTool.Extract to handle the various extraction parameters.
	/// </summary>
	public class ExtractionParams
	{
		#region Constructors

		/// <summary>Constructor</summary>
		/// <remarks>
		/// <para>Initialize the Quality to 100, Format to MapFormatType.SmallestTiles, 
		/// Title to null, and ExtractAsTerrain to false.</para>
		/// </remarks>
		public ExtractionParams()
		{
			// Defaults are full quality, the SmallestTiles format, no title, no terrain output and
			// no filter. Extent stays at its default until the caller sets it.
			_quality = 100F;
			_format = MapSource.MapFormatType.SmallestTiles;
			_title = null;
			_asTerrain = false;
			_filter = null;
		}

		#endregion Constructors


        #region Members

		/// <value>The GeoExtent corresponding to the region to extract.</value>
		protected GeoExtent _extent;

		/// <value>
		/// The image quality percentage of the output. Integer or floating-point numbers
		/// between 1.0 ... 100.0.
		/// 
		/// Defaults to 100.
		/// 
		/// No effect when MapSource.MapFormatType is not one of the jpeg types.
		/// </value>
		protected float _quality;

		/// <value>The output format type.</value>
		protected MapSource.MapFormatType _format;

		/// <value>
		/// <para>The title of the map as it shows in the Catalog and
		/// Map Manager.</para>
		/// 
		/// <para>Defaults is null, meaning you're not providing this; if not, MapPublisher
		/// uses existing title of the current map.</para>
		///
		/// <para>When modifying an existing map (i.e., extracting tiles), you
		/// can't replace that map's existing title.</para>
		/// </value>
		protected string _title;

		/// <value>
		/// Whether to produce TerrainIndex type IMF2 tiles. Defaults to false. In this
		/// case, MapPublisher inherits the theme information of the Source map when
		/// extracting.
		/// 
		/// Please note setting this to <b>true</b> disables text and vector content extraction.
		/// 
		/// If the database contains 24-bit .jpgs or 16-bit .tifs that are displayable
		/// (i.e., with TerrainIndex8 IMF2 tiles and correct color tables)
		/// then you can reduce the space consumed by setting ExtractAsTerrain = true.
		/// 
		/// You should be aware though that results are unknown if the Source map has
		/// images that are not suitable for Terrain type tiles.
		/// </value>
		protected bool _asTerrain;

		/// <value>
		/// The filter to apply to the extracted objects. If does not exist a filter give this property a null value.
		/// </value>
        protected Expression _filter;

		#endregion Members


        #region Member Methods

		#region Public Methods


		/// <value>The GeoExtent corresponding to the region to extract.</value>
		/// <remarks>This value must be set.</remarks>
		public GeoExtent Extent
		{
			get
			{
				return _extent;
			}
			set
			{
				// Nothing is checked here, so a missing Extent only shows up when these parameters
				// are used.
				_extent = value;
			}
		}


		/// <value>The image quality percentage of the output. Integer or floating-point numbers
		/// between 1.0 ... 100.0.
		/// 
		/// Defaults to 100.
		/// 
		/// No effect when MapSource.MapFormatType is not one of the jpeg types.</value>
		public float Quality
		{
			get
			{
				return _quality;
			}
			set
			{
				// The 1.0 to 100.0 range is not enforced here. Values outside it are stored
				// unchanged.
				_quality = value;
			}
		}


		/// <value>The output format type.</value>
		public MapSource.MapFormatType Format
		{
			get
			{
				return _format;
			}
			set
			{
				_format = value;
			}
		}


		/// <value>
		/// <para>The title of the map as it shows in the Catalog and
		/// Map Manager.</para>
		/// 
		/// <para>Defaults to null, meaning you are not providing this; if not, MapPublisher
		/// uses existing title of the current map.</para></value>
		/// <remarks>When modifying an existing map (i.e., extracting tiles), you
		/// can't replace that map's existing title.</remarks>
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				// null keeps the existing map title.
				_title = value;
			}
		}


		/// <value>
		/// Whether to produce TerrainIndex type IMF2 tiles. Defaults to false. In this
		/// case, MapPublisher inherits the theme information of the Source map when
		/// extracting.
		/// 
		/// If the database contains 24-bit .jpgs or 16-bit .tifs that are displayable
		/// (i.e., with TerrainIndex8 IMF2 tiles and correct color tables)
		/// then you can reduce the space consumed by setting ExtractAsTerrain = true.
		/// 
		/// You should be aware though that results are unknown if the Source map has
		/// images that are not suitable for TerrainIndex type tiles.
		/// </value>
        [Obsolete("This property is obsolete.")]
		public bool ExtractAsTerrain
		{
			// U1 marshals the bool as a single byte across the native boundary.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _asTerrain;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				_asTerrain = value;
			}
		}

		/// <value>
		/// The filter to apply to the extracted objects. If does not exist a filter give this a value of null.
		/// </value>
		public Expression Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				// null means no filtering. The expression is stored by reference.
				_filter = value;
			}
		}

		#endregion Public Methods

		#endregion Member Methods
	}
}
