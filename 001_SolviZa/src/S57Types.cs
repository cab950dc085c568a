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
	/// The source of one S-57 feature: its code, name, type, data base, extent and priority.
	/// </summary>
	public class S57FeatureSource : BaseObject
	{
		unsafe public new InterMAPhics.S57FeatureSource* getNativeObject()
		{
			return (InterMAPhics.S57FeatureSource*)base.getNativeObject();
		}
	}

	/// <summary>
	/// One S-57 feature record with its information.
	/// </summary>
	public class S57FeatureRecord : BaseObject
	{
		unsafe public new InterMAPhics.S57FeatureRecord* getNativeObject()
		{
			return (InterMAPhics.S57FeatureRecord*)base.getNativeObject();
		}
	}
}
