using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// Reading the variables of a NetCDF data file. The engine stand-in reads no data files, so a
	/// variable gives no values.
	/// </summary>
	public partial class NetCDFDataSource
	{
		public unsafe NetCDFDataSource()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}

		protected List<string> getStringData(string featureName, List<List<uint>> variables, bool applyScaleAndOffsets, bool keepOpen)
		{
			return new List<string>();
		}

		protected List<double> getDoubleData(string featureName, List<List<uint>> variables, bool applyScaleAndOffsets, bool keepOpen)
		{
			return new List<double>();
		}

		protected List<int> getIntData(string featureName, List<List<uint>> variables, bool applyScaleAndOffsets, bool keepOpen)
		{
			return new List<int>();
		}

		protected List<GeoPoint3D> getGeoPoint3DData(string featureName, List<List<uint>> variables, bool applyScaleAndOffsets, bool keepOpen)
		{
			return new List<GeoPoint3D>();
		}

		protected List<GeoPoint3D> getGeoPoint3DDataByExtent(string featureName, MapExtent extent, List<List<uint>> variables, bool applyScaleAndOffsets, bool keepOpen)
		{
			return new List<GeoPoint3D>();
		}
	}
}
