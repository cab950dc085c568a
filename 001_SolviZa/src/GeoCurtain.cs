/*
 * Wraps a native curtain geometry so that its material, wireframe and edge drawing settings can be
 * read and written from managed code. Each accessor casts the base native pointer to the curtain
 * type through getNativeObject, makes one interop call, then calls GC.KeepAlive so the wrapper
 * stays reachable until that call has returned.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    /// \ingroup CLI_Geometry

    /// <summary>
//! <a href="http://localhost:1313/LookAtInterMAPhics/help/doc/developer_guide/IVC_Geometry_API.html#Curtain">IVC Curtain Geometry</A>
    /// </summary>
    public class GeoCurtain : GeoPrimitive3D
    {
        /// <summary>
        /// Holds the last non-null material given to CurtainMaterial, so a managed reference to it
        /// is kept alongside the native one.
        /// </summary>
        public Material m_Material;

        //! Given Material to set on the Curtain
        unsafe public Material CurtainMaterial
        {
            set
            {
                // A null value is ignored, so neither this field nor the native material changes.
                if (value != null)
                {
                    m_Material = value;
                    Interop.GeoCurtain_setMaterial((InterMAPhics.GeoCurtain *)getNativeObject(), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject());
                }
                GC.KeepAlive(this);
            }
        }

        //! Setter for the visibility of the mesh
        unsafe public Boolean Wireframe
        {
            // U1 marshals the boolean as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean ret = Interop.GeoCurtain_isDrawWireframe((InterMAPhics.GeoCurtain *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Interop.GeoCurtain_setDrawWireframe((InterMAPhics.GeoCurtain *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //! Setter for the visibility of the edge (geometry) linework
        unsafe public Boolean EdgeLine
        {
            // The setter takes a plain flag, while the getter below compares an edge mode.
            [param: MarshalAs(UnmanagedType.U1)]
            set 
            {
                Interop.GeoCurtain_setDrawEdge((InterMAPhics.GeoCurtain *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {
                // The native side reports an edge mode rather than a flag, and any mode other than
                // NO_EDGE reads as true.
                Boolean ret = Interop.GeoCurtain_getDrawEdge((InterMAPhics.GeoCurtain *)getNativeObject()) != InterMAPhics.GeoCurtain.Edge.NO_EDGE;
                GC.KeepAlive(this);
                return ret;
            }
        }

        //! Getter for the edge (geometry) color
        unsafe public Color EdgeColor
        {
            get
            {
                InterMAPhics.Color *colorValue = Interop.GeoCurtain_getEdgeColor((InterMAPhics.GeoCurtain *)getNativeObject());
                // A null native color gives null rather than a Color.
                if (colorValue != null)
                {
                    // Packs the native color into one RGBA integer for the managed Color.
                    Color _edgeColor = new Color(Interop.Color_RGBA(colorValue, InterMAPhics.Color.ColorFormat.COLOR_RGB__A));
                    GC.KeepAlive(this);
                    return _edgeColor;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //! Setter for the edge (geometry) line size in screen pixels
        unsafe public UInt16 EdgeLineSize
        {
            get
            {
                UInt16 ret = Interop.GeoCurtain_getEdgeLineSize((InterMAPhics.GeoCurtain *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            set
            {
                Interop.GeoCurtain_setEdgeLineSize((InterMAPhics.GeoCurtain *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Hides the base method so that callers get the curtain-typed pointer without casting.
        /// </summary>
        public unsafe new InterMAPhics.GeoCurtain *getNativeObject()
        {
                return (InterMAPhics.GeoCurtain *)base.getNativeObject();
        }
    }

}
