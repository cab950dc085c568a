              /*
               * Exposes the rendering settings of a native 3D surface primitive as managed
               * properties: how its vertices are assembled into lines, triangles, quads or a
               * polygon, its material, and its wireframe, two-sided and edge drawing. Each
               * accessor fetches the native pointer through getNativeObject, calls the matching
               * native gsurface function, then calls GC.KeepAlive so the wrapper stays reachable
               * until that call has returned. Surface types are translated name by name between
               * the managed GeoSurfaceType enum and the native one, in the property and in two
               * internal helpers, and unrecognised values fall back to triangles. The only managed
               * state kept is the last material assigned; every other value is read from or
               * written to the native object on each access.
               */
              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatGeoSurface">	
    //	<HTML>    
    //		Represents a InterMAPhics Category Object <#GEO_SURFACE>.<br />
    //    </HTML>
    /// </summary>
    public class GeoSurface : GeoPrimitive3D
    {
        /// <summary>	
        /// Values that represent the surface types.<br />
        /// </summary>
        public enum GeoSurfaceType
        {
            /// <summary>
            /// Members take C# default numbering, 0 for GeoSurfaceLines up to 8 for
            /// GeoSurfacePolygon, but conversion to the native enum goes through switch statements
            /// on names, so this order does not have to match the native declaration order.
            /// </summary>
            GeoSurfaceLines,
            GeoSurfaceLineLoop,
            GeoSurfaceLineStrip,
            GeoSurfaceTriangles,
            GeoSurfaceTriangleStrip,
            GeoSurfaceTriangleFan,
            GeoSurfaceQuads,
            GeoSurfaceQuadStrip,
            GeoSurfacePolygon
        };

        /// <summary cref="IVC::CatGeoSurface::setSurfaceType()">	
        /// Sets the geoType.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <summary cref="IVC::CatGeoSurface::getSurfaceType()">
        /// Gets the type.
        /// </summary>
        /// <returns>Returns the geoType.</returns>
        public unsafe GeoSurfaceType SurfaceType
        {
            // Reads the native type and maps it case by case; no value is cached, so the result
            // always reflects the native object's current state.
            get
            {
                InterMAPhics.GeoSurface* nativeDisplayObject = getNativeObject();
                GeoSurfaceType type;
                InterMAPhics.GeoSurface.GeoSurfaceType nativeType = InterMAPhics.GeoSurface.gsurfaceGetSurfaceType(nativeDisplayObject);
                // Any native value outside the nine listed cases is reported as
                // GeoSurfaceTriangles instead of throwing, so callers always receive a named
                // member.
                switch (nativeType)
                {
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsLines: type = GeoSurfaceType.GeoSurfaceLines; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsLineLoop: type = GeoSurfaceType.GeoSurfaceLineLoop; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsLineStrip: type = GeoSurfaceType.GeoSurfaceLineStrip; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangles: type = GeoSurfaceType.GeoSurfaceTriangles; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleStrip: type = GeoSurfaceType.GeoSurfaceTriangleStrip; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleFan: type = GeoSurfaceType.GeoSurfaceTriangleFan; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsQuads: type = GeoSurfaceType.GeoSurfaceQuads; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsQuadStrip: type = GeoSurfaceType.GeoSurfaceQuadStrip; break;
                    case InterMAPhics.GeoSurface.GeoSurfaceType.gsPolygon: type = GeoSurfaceType.GeoSurfacePolygon; break;
                    default:
                            type = GeoSurfaceType.GeoSurfaceTriangles;
                    break;
                        
                }
                // Placed after the switch rather than straight after the native call; what matters
                // is that it follows the last use of the native pointer.
                GC.KeepAlive(this);
                return type;
            }
            // A value that is not a named member, such as (GeoSurfaceType)42, falls to the default
            // branch and is written as gsTriangles, so only one of the nine native types is ever
            // sent.
            set
            {
                InterMAPhics.GeoSurface* nativeDisplayObject = getNativeObject();
                InterMAPhics.GeoSurface.GeoSurfaceType nativeType;
                switch (value)
                {
                    case GeoSurfaceType.GeoSurfaceLines: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsLines; break;
                    case GeoSurfaceType.GeoSurfaceLineLoop: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsLineLoop; break;
                    case GeoSurfaceType.GeoSurfaceLineStrip: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsLineStrip; break;
                    case GeoSurfaceType.GeoSurfaceTriangles: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangles; break;
                    case GeoSurfaceType.GeoSurfaceTriangleStrip: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleStrip; break;
                    case GeoSurfaceType.GeoSurfaceTriangleFan: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleFan; break;
                    case GeoSurfaceType.GeoSurfaceQuads: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsQuads; break;
                    case GeoSurfaceType.GeoSurfaceQuadStrip: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsQuadStrip; break;
                    case GeoSurfaceType.GeoSurfacePolygon: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsPolygon; break;
                    default: nativeType = InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangles; break;
                }
                // The switch assigns nativeType on every path, including the default, so the
                // native call always receives a definite value.
                InterMAPhics.GeoSurface.gsurfaceSetGeoSurfaceType(nativeDisplayObject, nativeType);
                GC.KeepAlive(this);
            }

        }
        /// <summary>
        /// Performs the same managed-to-native mapping as the SurfaceType setter, including the
        /// gsTriangles fallback, for use elsewhere in the assembly; when a type is added, this
        /// switch and the setter's switch must both be extended.
        /// </summary>
        internal InterMAPhics.GeoSurface.GeoSurfaceType getNativeType(GeoSurface.GeoSurfaceType managedType)
        {
            switch (managedType)
            {
                case GeoSurfaceType.GeoSurfaceLines:return InterMAPhics.GeoSurface.GeoSurfaceType.gsLines;
                case GeoSurfaceType.GeoSurfaceLineLoop:return InterMAPhics.GeoSurface.GeoSurfaceType.gsLineLoop;
                case GeoSurfaceType.GeoSurfaceLineStrip: return InterMAPhics.GeoSurface.GeoSurfaceType.gsLineStrip; 
                case GeoSurfaceType.GeoSurfaceTriangles: return InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangles; 
                case GeoSurfaceType.GeoSurfaceTriangleStrip: return InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleStrip; 
                case GeoSurfaceType.GeoSurfaceTriangleFan: return InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleFan; 
                case GeoSurfaceType.GeoSurfaceQuads: return InterMAPhics.GeoSurface.GeoSurfaceType.gsQuads; 
                case GeoSurfaceType.GeoSurfaceQuadStrip:return InterMAPhics.GeoSurface.GeoSurfaceType.gsQuadStrip; 
                case GeoSurfaceType.GeoSurfacePolygon: return InterMAPhics.GeoSurface.GeoSurfaceType.gsPolygon; 
                default:return InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangles;
            }
        }
        /// <summary>
        /// Inverse of getNativeType: each of the nine named types survives a round trip, for
        /// example GeoSurfaceQuadStrip to gsQuadStrip and back. An undefined input such as
        /// (GeoSurfaceType)42 goes to gsTriangles and comes back as GeoSurfaceTriangles.
        /// </summary>
        internal GeoSurface.GeoSurfaceType getManagedType(InterMAPhics.GeoSurface.GeoSurfaceType nativeType)
        {
            switch (nativeType)
            {
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsLines : return GeoSurfaceType.GeoSurfaceLines;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsLineLoop : return GeoSurfaceType.GeoSurfaceLineLoop;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsLineStrip: return GeoSurfaceType.GeoSurfaceLineStrip;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangles: return GeoSurfaceType.GeoSurfaceTriangles;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleStrip : return GeoSurfaceType.GeoSurfaceTriangleStrip;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsTriangleFan : return GeoSurfaceType.GeoSurfaceTriangleFan;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsQuads: return GeoSurfaceType.GeoSurfaceQuads;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsQuadStrip: return GeoSurfaceType.GeoSurfaceQuadStrip;
                case InterMAPhics.GeoSurface.GeoSurfaceType.gsPolygon: return GeoSurfaceType.GeoSurfacePolygon;
                default:
                    return GeoSurfaceType.GeoSurfaceTriangles;
            }
        }
        /// <summary>
        /// Holds the last non-null Material assigned through SurfaceMaterial, so this surface keeps
        /// a reference to the managed wrapper whose native pointer it passed to the native object.
        /// </summary>
        internal Material m_Material;
        /// <summary cref="IVC::CatSurface::setMaterial()">	
        /// Sets the geometry's material.<br />
        /// </summary>
        /// <param name="material">The material.</param>
        /// <remarks>Sets the material's properties for the mesh.
        /// <p>If a material is not supplied,
        /// InterMAPhics defaults are used.  The default ambient and diffuse color is white although
        /// other material properties are similar (e.g., specular and shininess are 0 and none).</p></remarks>
        public unsafe Material SurfaceMaterial
        {
            // Write-only property. A null value is ignored: neither the field nor the native
            // material changes, so this property offers no way to clear a material once set.
            set
            {
                if (value != null)
                {
                    m_Material = value;
                    // The native setter takes a base-material pointer, so the derived material's
                    // native pointer is cast to BaseMaterial* before the call.
                    InterMAPhics.GeoSurface.gsurfaceSetMaterial(getNativeObject(), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject());
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary cref="IVC::CatSurface::setWireframe()">	
        /// Sets the wireframe mode on/off.<br />
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].<br />
        /// </param>
        public unsafe bool Wireframe
        {

            /// <summary cref="IVC::CatSurface::getWireframe()">	
            /// Checks if the wireframe mode is on.<br />
            /// </summary>
            /// <returns>true if wireframe mode is on.<br />
            /// </returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                // Wireframe state is held only by the native object; each read queries it afresh.
                bool val = InterMAPhics.GeoSurface.gsurfaceGetWireframe(getNativeObject());
                GC.KeepAlive(this);
                return val;
            }
            // The U1 attributes declare the bool as a single byte for marshalling, on both the
            // returned value and the assigned value.
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                // Writes straight to the native object; nothing is recorded on the managed side,
                // so the getter reports whatever the native side now holds.
                InterMAPhics.GeoSurface.gsurfaceSetWireframe(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary cref="IVC::CatSurface::setDoubleSidedMode()">	
        /// Sets the double sided mode on/off.<br />
        /// </summary>
        /// <param name="doubleSidedMode">if set to <c>true</c> set double sided mode on.<br />
        /// </param>
        public unsafe bool DoubleSidedMode
        {
            /// <summary cref="IVC::CatSurface::getDoubleSidedMode()">	
            /// Checks if the double sided mode is on.<br />
            /// </summary>
            /// <returns>true if double sided mode is on.<br />
            /// </returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                // Like Wireframe, the double-sided flag is read from the native object on each
                // access.
                bool val = InterMAPhics.GeoSurface.gsurfaceGetDoubleSidedMode(getNativeObject());
                GC.KeepAlive(this);
                return val;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                InterMAPhics.GeoSurface.gsurfaceSetDoubleSidedMode(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary cref="IVC::CatSurface::setEdgeLine()">	
        /// Sets line on/off.
        /// </summary>
        /// <param name="value">if set to <c>true</c> to display the edges.</param>
        
        public unsafe bool EdgeLine
        {
            /// <summary cref="IVC::CatSurface::getEdgeLine()">	
            /// Checks for the existence of an edge.<br />
            /// </summary>
            /// <returns>true if edges should be drawn.<br />
            /// </returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                // Returns the native edge flag; EdgeColor and EdgeLineSize are separate native
                // settings that this flag does not change.
                bool val = InterMAPhics.GeoSurface.gsurfaceGetEdgeLine(getNativeObject());
                GC.KeepAlive(this);
                return val;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                InterMAPhics.GeoSurface.gsurfaceSetEdgeLine(getNativeObject(), value);
                GC.KeepAlive(this);
            }

        }

        /// <summary cref="IVC::CatSurface::getEdgeColor()">	
        /// Gets the color for edges.<br />
        /// </summary>
        /// <returns>Returns the color.<br />
        /// </returns>


        public unsafe Color EdgeColor
        {
            // Read-only on the managed side; the edge color is only read here, never assigned.
            get
            {
                InterMAPhics.Color* nativeColor = InterMAPhics.GeoSurface.gsurfaceGetEdgeColor(getNativeObject());
                // A null native pointer means no edge color is available, and the getter then
                // returns null rather than a default color.
                if (nativeColor != null)
                {
                    // Requests the components in RGBA order and builds a new Color from them, so
                    // each read returns a separate instance.
                    ivc_color_t ic = Color.getIvcColor(nativeColor, InterMAPhics.Color.ColorFormat.cf_RGBA);
                    Color c = new Color(ic);
                    GC.KeepAlive(this);
                    return c;
                }
                // Also reached on the null path, so the wrapper stays alive past the native call
                // whichever branch runs.
                GC.KeepAlive(this);
                return null;
            }
        }
        /// <summary cref="IVC::CatSurface::setEdgeLineSize()">	
        /// Sets the size of edge line.<br />
        /// </summary>
        /// <param name="value">The scale factor.<p>The default setting is 1.<br/>
        /// Setting the value to 0 is not valid; a value less than 0 is interpreted as a 0.</p></param>


        public unsafe UInt16 EdgeLineSize
        {
            get
            {
                // Returned unchanged from the native object; the ushort type limits the value to 0
                // through 65535.
                ushort val = InterMAPhics.GeoSurface.gsurfaceGetEdgeLineSize(getNativeObject());
                GC.KeepAlive(this);
                return val;
            }

            set
            {
                // Passes the value through without range checks; any handling of 0 is left to the
                // native side.
                InterMAPhics.GeoSurface.gsurfaceSetEdgeLineSize(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reinterprets the pointer stored by the base class as a GeoSurface pointer. The cast is
        /// unchecked, so it is valid only while the wrapped native object really is a surface.
        /// </summary>
        public unsafe InterMAPhics.GeoSurface* getNativeObject()
        {
            return(InterMAPhics.GeoSurface*)base.getNativeObject();
        }

    };
}
