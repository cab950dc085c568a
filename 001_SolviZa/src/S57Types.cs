namespace SolviZa
{
	/// <summary>
	/// A 3D-tiles data set shown in a map.
	/// </summary>
	public class OGC3DTile : DisplayObject
	{
		unsafe public new InterMAPhics.OGC3DTile* getNativeObject()
		{
			return (InterMAPhics.OGC3DTile*)base.getNativeObject();
		}
	}

	/// <summary>
	/// The display object of one navigational purpose of an S-57 presentation.
	/// </summary>
	public class S57NavID : DisplayObject
	{
		unsafe public new InterMAPhics.S57NavID* getNativeObject()
		{
			return (InterMAPhics.S57NavID*)base.getNativeObject();
		}
	}

	/// <summary>
	/// A file of S-57 features.
	/// </summary>
	public class S57FeatureFile : BaseObject
	{
		unsafe public new InterMAPhics.S57FeatureFile* getNativeObject()
		{
			return (InterMAPhics.S57FeatureFile*)base.getNativeObject();
		}
	}

	/// <summary>
	/// The source of a map feature.
	/// </summary>
	public abstract class FeatureSource : BaseObject
	{
	}

	/// <summary>
	/// The source of one S-57 feature: its code, name, type, data base, extent and priority, as
	/// the engine keeps them.
	/// </summary>
	public class S57FeatureSource : FeatureSource
	{
		unsafe public new InterMAPhics.S57FeatureSource* getNativeObject()
		{
			return (InterMAPhics.S57FeatureSource*)base.getNativeObject();
		}

		public unsafe int getFeatureCode()
		{
			return InterMAPhics.Native.Get<int>(getNativeObject(), "FeatureCode");
		}

		public unsafe string getFeatureName()
		{
			return InterMAPhics.Native.Get<string>(getNativeObject(), "FeatureName");
		}

		public unsafe S57FeatureType getFeatureType()
		{
			return InterMAPhics.Native.Get<S57FeatureType>(getNativeObject(), "FeatureType");
		}

		public unsafe string getDatabaseName()
		{
			return InterMAPhics.Native.Get<string>(getNativeObject(), "DatabaseName");
		}

		public unsafe MapExtent getExtent()
		{
			return InterMAPhics.Native.Get<MapExtent>(getNativeObject(), "Extent") ?? new MapExtent();
		}

		public unsafe uint getNavigationalPurposeID()
		{
			return InterMAPhics.Native.Get<uint>(getNativeObject(), "NavigationalPurposeID");
		}

		public unsafe int getDisplayPriority()
		{
			return InterMAPhics.Native.Get<int>(getNativeObject(), "DisplayPriority");
		}
	}

	/// <summary>
	/// One S-57 feature record with its information.
	/// </summary>
	public class S57FeatureRecord : BaseObject
	{
		/// <summary>The information of the feature.</summary>
		public S57Information S57Info { get; } = new S57Information();

		unsafe public new InterMAPhics.S57FeatureRecord* getNativeObject()
		{
			return (InterMAPhics.S57FeatureRecord*)base.getNativeObject();
		}
	}
}
