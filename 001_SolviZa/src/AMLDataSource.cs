/*
 * Provides typed reads of a named feature. Each method forwards to a base-class reader for
 * strings, doubles, ints or 3D geographic points. Whole-feature reads pass null as the index
 * lists, and the N-dimensional variants pass on the caller's per-dimension index lists.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class AMLDataSource : NetCDFDataSource
	{

		public AMLDataSource(string path, [MarshalAs(UnmanagedType.U1)] bool bKeepOpen) : this()
		{

		}

		public AMLDataSource()
		{

		}

		/// <summary>
		/// Whole-feature read: no index lists, with scale and offset always applied.
		/// </summary>
		public List<string> getDataAsStrings(string strFeatureName)
		{
			return getStringData(strFeatureName, null, true, true);
		}

		public List<string> getNDimStringData(string strFeatureName, List<List<uint>> variables, [MarshalAs(UnmanagedType.U1)] bool bApplyScaleAndOffsets)
		{
			return getStringData(strFeatureName, variables, bApplyScaleAndOffsets, true);
		}

		/// <summary>
		/// The new modifier hides the base member of the same name, so which method runs depends on
		/// the static type of the reference used to call it.
		/// </summary>
		new public List<double> getDataAsDoubles(string strFeatureName)
		{
			return getDoubleData(strFeatureName, null, true, true);
		}

		public List<double> getNDimDoubleData(string strFeatureName, List<List<uint>> variables, [MarshalAs(UnmanagedType.U1)] bool bApplyScaleAndOffsets)
		{
			return getDoubleData(strFeatureName, variables, bApplyScaleAndOffsets, true);
		}

		new public List<int> getDataAsIntegers(string strFeatureName)
		{
			return getIntData(strFeatureName, null, true, true);
		}

		public List<int> getNDimIntData(string strFeatureName, List<List<uint>> variables, [MarshalAs(UnmanagedType.U1)] bool bApplyScaleAndOffsets)
		{
			return getIntData(strFeatureName, variables, true, true);
		}

		public List<GeoPoint3D> getNDimGeo3DData(string strFeatureName, List<List<uint>> variables, [MarshalAs(UnmanagedType.U1)] bool bApplyScaleAndOffsets)
		{
			return getGeoPoint3DData(strFeatureName, variables, true, true);
		}

		/// <summary>
		/// Like getNDimGeo3DData, but it also hands mapExtent to the base reader.
		/// </summary>
		public List<GeoPoint3D> getNDimGeo3DDataByExtent(string strFeatureName, MapExtent mapExtent,
			List<List<uint>> variables, [MarshalAs(UnmanagedType.U1)] bool bApplyScaleAndOffsets)
		{
			return getGeoPoint3DDataByExtent(strFeatureName, mapExtent, variables, true, true);
		}
	}
}
