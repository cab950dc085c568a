using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    /** <a href="http://localhost:1313/LookAtSolviZa/doc/html/IVC_Geometry_API.html#Corridor">IVC Corridor Geometry</A>
    * \ingroup CLI_Geometry
    */
    public class GeoCorridor : GeoPrimitive3D
    {
        /// <summary>
        /// Holds the managed material so it stays reachable while the native corridor uses its
        /// native object.
        /// </summary>
        Material m_Material = null;

        public unsafe void setMaxRadialResolution(ValueType maxRadialResolution)
        {
            // Unboxing with (int) throws InvalidCastException unless the ValueType holds an int.
            Interop.GeoCorridor_setMaxRadialResolution((InterMAPhics.GeoCorridor*)getNativeObject(), (int)maxRadialResolution);
            GC.KeepAlive(this);
        }

        public unsafe ValueType getMaxRadialResolution()
        {
            // The native int result is boxed into a ValueType.
            ValueType tmpVal = Interop.GeoCorridor_getMaxRadialResolution((InterMAPhics.GeoCorridor*)getNativeObject());
            GC.KeepAlive(this);
            return tmpVal;
        }

        public unsafe void setRadialResolution(ValueType radialResolution)
        {
            // As in the max setter, the ValueType must box an int or the cast throws.
            Interop.GeoCorridor_setRadialResolution((InterMAPhics.GeoCorridor*)getNativeObject(), (int)radialResolution);
            GC.KeepAlive(this);
        }

        public unsafe ValueType getRadialResolution()
        {
            ValueType tmpVal = Interop.GeoCorridor_getRadialResolution((InterMAPhics.GeoCorridor*)getNativeObject());
            GC.KeepAlive(this);
            return tmpVal;
        }

        //! Given Material to set on the verticle mesh
        unsafe public Material MeshMaterial
        {
            set
            {
                // A null material is ignored; the previous material stays set both here and on the
                // native side.
                if (value != null)
                {
                    m_Material = value;
                    Interop.GeoCorridor_setMaterial((InterMAPhics.GeoCorridor*)getNativeObject(), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject());
                }
                GC.KeepAlive(this);
            }
        }

        //! Setter for the visibility of the edge (geometry) linework
        unsafe public Boolean EdgeLine
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean ret = Interop.GeoCorridor_isDrawEdge((InterMAPhics.GeoCorridor*)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Interop.GeoCorridor_setDrawEdge((InterMAPhics.GeoCorridor*)getNativeObject(), value); GC.KeepAlive(this);
            }
        }

        //! Getter for the edge (geometry) color
        unsafe public Color EdgeColor
        {
            get
            {
                InterMAPhics.Color* colorValue = Interop.GeoCorridor_getEdgeColor((InterMAPhics.GeoCorridor*)getNativeObject());
                // A null native color is returned as null, not as a default color.
                if (colorValue != null)
                {
                    // Converts to packed RGBA in the COLOR_RGB__A layout before wrapping it in a
                    // managed Color.
                    Color _edgeColor = new Color(Interop.Color_RGBA(colorValue, InterMAPhics.Color.ColorFormat.COLOR_RGB__A));
                    GC.KeepAlive(this);
                    return _edgeColor;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //! Setter for the edge (geometry) line width in screen pixels
        unsafe public UInt16 EdgeLineSize
        {
            get
            {
                UInt16 ret = Interop.GeoCorridor_getEdgeLineSize((InterMAPhics.GeoCorridor*)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            set
            {
                Interop.GeoCorridor_setEdgeLineSize((InterMAPhics.GeoCorridor*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Private, so callers outside see the base accessor; this one only serves the typed
        /// interop calls.
        /// </summary>
        private unsafe new InterMAPhics.GeoCorridor *getNativeObject()
        {
                return (InterMAPhics.GeoCorridor *)base.getNativeObject();
        }

        /**
        * This class represents one endpoint of a corridor within an SolviZa.GeoCorridor.
        * Each point has a position in 3D space as well as width and height distance in world coordinates.
        * The width and height dimensions represent the distance from the consecutive points in the corridor; i.e. in a 
        * corridor with points [p1, p2, p3] the width and height dimensions for p1 define the size of the projected x-shape quadrilateral 
        * and z-shape polygon halfway between p1 and p2.  This applies to p1, p2, and p3 and all points between.  
        * \ingroup CLI_Geometry
        */
        public class GeoCorridorPoint
        {
            /// <summary>
            /// Point in 3-D space that enters edge halfway and exits edge halfway of next and prior GeoCorridorPoint
            /// </summary>
            public GeoPoint3D position;
            /// <summary>
            /// width of corridor halfway and exiting halfway of next and prior GeoCorridorPoint
            /// </summary>
            public WorldDistance width;
            /// <summary>
            /// height of corridor halfway and exiting halfway of next and prior GeoCorridorPoint
            /// </summary>
            public WorldDistance height;

            /// <summary>
            /// Constructor that instantiates and initializes the corridor point value
            /// </summary>
            public GeoCorridorPoint()
            {
                // Each field gets a fresh instance so corridor points never share a position or
                // distance object.
                position = new GeoPoint3D();
                width = new WorldDistance();
                height = new WorldDistance();
            }
        }
    }
}
