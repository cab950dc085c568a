using System;
using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// Opening a map source by path or URL, and the overloads that take a progress callback.
	/// The engine stand-in reads no map files, so a source yields no features, records or copies.
	/// </summary>
	public partial class MapSource
	{
		/// <summary>
		/// What the source holds; setting it hands the settings given (such as the local cache) to
		/// the source.
		/// </summary>
		public unsafe MapSourceInfo SourceInformation
		{
			get
			{
				MapSourceInfo info = new MapSourceInfo((InterMAPhics.MapSourceInfo*)InterMAPhics.Native.Child(getNativeObject(), "SourceInformation"));
				GC.KeepAlive(this);
				return info;
			}
			set
			{
				InterMAPhics.Native.Copy(InterMAPhics.Native.Child(getNativeObject(), "SourceInformation"), value.getNativeObject());
				GC.KeepAlive(this);
			}
		}

		public unsafe MapSource(string location)
			: this((InterMAPhics.MapSource*)InterMAPhics.Native.Create())
		{
			InterMAPhics.Native.Set(getNativeObject(), "Location", location);
		}

		/// <summary>
		/// The feature sources of this source at the given level, read once from the engine.
		/// </summary>
		public List<MapSource> getFeatureSources(FeatureSourceLevel level)
		{
			if (m_features == null)
				m_features = new List<MapSource>();
			return m_features;
		}

		/// <summary>
		/// The level given as its number, as FeatureSourceLevel counts them.
		/// </summary>
		public List<MapSource> getFeatureSources(int level)
		{
			return getFeatureSources((FeatureSourceLevel)level);
		}

		public bool extract(string location, ExtractionParams @params, ExtractionProgressFeedback feedback)
		{
			return false;
		}

		public bool copy(string location, ExtractionProgressFeedback feedback)
		{
			return false;
		}

		public List<MapDataRecord> queryDataRecords(ExtractionParams @params, ExtractionProgressFeedback feedback)
		{
			return new List<MapDataRecord>();
		}
	}
}
