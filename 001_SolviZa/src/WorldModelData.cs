/*
 * Wraps a native world model; it reads the model's file name and reads or sets its scale.
 */
using System;

namespace SolviZa{
	public class WorldModelData : BaseObject
	{
		public unsafe WorldModelData( WorldModelData source){
			bool success = false;
			try
			{
				// The new wrapper takes source's native pointer as it is, so both wrappers refer
				// to the same native object. A null source throws here, which triggers
				// Dispose(true) in the finally block.
				InterMAPhics.WorldModelData *nativeWorldModelData = (InterMAPhics.WorldModelData *)source.getNativeObject();
				setNativeObject( (InterMAPhics.Object*) nativeWorldModelData);
				success = true;
			}
			finally
			{
				if (!success)
					Dispose( true);
			}
		}

		public unsafe string fileName(){
			// new string(char*) copies the native characters up to the first null character.
			string ret = new string( getNativeObject()->fileName());

			GC.KeepAlive(this);

			return ret;
		}

		public unsafe void setScale( double scale){
			getNativeObject()->setScale( scale);
		}

		public unsafe double getScale(){
			double ret = getNativeObject()->getScale();

			GC.KeepAlive(this);

			return ret;
		}

		public unsafe InterMAPhics.WorldModelData* getNativeObject() {
			return (InterMAPhics.WorldModelData*) base.getNativeObject();
		}
	}
} // SolviZa
