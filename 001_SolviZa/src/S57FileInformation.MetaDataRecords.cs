using System;
using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// The other half of the ENC cell information: the metadata records a cell holds. The engine
	/// stand-in reads no cells, so a cell holds none.
	/// </summary>
	public partial class S57FileInformation
	{
		/// <summary>
		/// For derived cell information that sets its native object itself.
		/// </summary>
		protected S57FileInformation()
		{
			recordList = new List<S57MetaDataRecord>();
		}

		/// <summary>
		/// Loads the metadata records the engine holds for the cell into recordList.
		/// </summary>
		private unsafe void getMetaDataRecords()
		{
			List<IntPtr> records = InterMAPhics.Native.Get<List<IntPtr>>(getNativeObject(), "MetaDataRecords");
			if (records != null)
			{
				foreach (IntPtr record in records)
					recordList.Add(new S57MetaDataRecord((InterMAPhics.S57MetaDataRecord*)record));
			}
			GC.KeepAlive(this);
		}
	}
}
