/*
 * Forwards complex-polygon edits to the native GeoComplexPolygon: one outer boundary and a list of
 * inner boundaries. GC.KeepAlive follows each native call so the wrapper stays reachable while its
 * native pointer is in use.
 */
using System;

namespace SolviZa{
	public class GeoComplexPolygon : GeoArea
	{
		public unsafe GeoPolygon OuterBoundary
		{
			set {
				// A polygon without a native object is ignored, and the current outer boundary
				// stays unchanged.
				if( value.getNativeObject() != null){
					getNativeObject()->setOuterBoundary( value.getNativeObject());
				}
				GC.KeepAlive(this);
			}
		}

		public unsafe void addInnerBoundary( GeoPolygon innerBoundary){
			getNativeObject()->addInnerBoundary( innerBoundary.getNativeObject());
			GC.KeepAlive(this);
		}

		public unsafe int getNumOfInnerBoundaries(){
			int ret = getNativeObject()->getNumOfInnerBoundaries();
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe bool removeInnerBoundary( int index){
			bool ret = getNativeObject()->removeInnerBoundary( index);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe void clearInnerBoundaries(){
			getNativeObject()->clearInnerBoundaries();
			GC.KeepAlive(this);
		}

		public unsafe InterMAPhics.GeoComplexPolygon* getNativeObject(){
			return ( InterMAPhics.GeoComplexPolygon* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
