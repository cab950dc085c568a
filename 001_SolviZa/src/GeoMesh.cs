              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatGeoMesh">	
    //	<HTML>    
    //		Represents a InterMAPhics Category Object #IVC.GEO_MESH.<br />
    //      Supplies methods required to work with a Mesh item.<br />
    //      3D Display object, 24020.<br />  
    //    </HTML>
    /// </summary>
    public class GeoMesh : GeoPrimitive3D 
    {
        /// <summary>	
        /// vertex structure. A vertex holds a point and a normal (optional).<br />
        /// </summary>
        public class GeoVertices
        {
            /// <summary>	
            /// Represents a vertex.<br/>
            /// </summary>
            public GeoPoint3D vertex;
            /// <summary>	
            /// Represents a vertex normal.<br />
            /// </summary>
            public WorldPoint3D normal;
            /// <summary>
            /// Both fields start as default points, so a vertex without an explicit normal still
            /// has a non-null normal object.
            /// </summary>
            public GeoVertices()
            {
                 vertex = new GeoPoint3D();
                 normal = new WorldPoint3D();
            }

        };
        /// <summary>
        /// Replaced on each call to getMeshGroups, so a previously returned list is not updated
        /// afterwards.
        /// </summary>
        private System.Collections.Generic.List<MeshGroup> _meshGroupsList;


        /// <summary cref="IVC::CatGeoMesh::getMeshGroups()">	
        /// Gets the mesh groups.
        /// </summary>
        /// <returns>Returns the list of mesh groups of the mesh.</returns>
        public unsafe System.Collections.Generic.List<MeshGroup> getMeshGroups()
        {
            InterMAPhics.GeoMesh* g = getNativeObject();
            // The list is rebuilt from the native groups on every call, so edits to the returned
            // list are not sent back to the mesh.
            _meshGroupsList= PointerUtil.convert(InterMAPhics.GeoMesh.gmeshGetMeshGroups(g));
            GC.KeepAlive(this);
            return _meshGroupsList;
        }
        private Material m_Material; 
        /// <summary cref="IVC::CatGeoMesh::setMaterial()">	
        /// Sets the geometry's material.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <remarks>Sets the material's properties for the mesh.
        /// <p>If a material is not supplied, default InterMAPhics values are used. The default
        /// ambient and diffuse color is white although other material properties are
        /// similar. (e.g., specular and shininess are 0 and none).</p></remarks>
        public unsafe Material MeshMaterial
        {
            set
            {
                // A null material is ignored and the previous one stays in effect; the field keeps
                // the managed wrapper alive while the engine uses it.
                if (value != null)
                {
                    m_Material = value;
                    // The material is passed to the engine as its base material type.
                    InterMAPhics.GeoMesh.gmeshSetMaterial(getNativeObject(), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject());
                }
                GC.KeepAlive(this);
            }
        }
        /// <summary cref="IVC::CatGeoMesh::setWireframe()">	
        /// Sets the wireframe mode on/off.
        /// </summary>
        /// <param name="wireframe">if set to  <c>true</c> to render the geometry in wireframe.</param>
        public unsafe bool Wireframe
        {
            /// <summary cref="IVC::CatGeoMesh::getWireframe()">	
            /// Checks if the wireframe mode is on.
            /// </summary>
            /// <returns>true if wireframe mode is on.</returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                // The U1 marshalling maps the bool to a one-byte native bool.
                bool retVal = InterMAPhics.GeoMesh.gmeshGetWireframe(getNativeObject());
                GC.KeepAlive(this);
                return retVal;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                InterMAPhics.GeoMesh.gmeshSetWireframe(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary cref="IVC::CatGeoMesh::setDoubleSidedMode()">
        /// Sets the double sided mode on/off.
        /// </summary>
        /// <param name="doubleSidedMode">if set to <c>true</c> turn double sided mode on.</param>
        public unsafe bool DoubleSidedMode
        {
            /// <summary cref="IVC::CatGeoMesh::getDoubleSidedMode()">	
            /// Checks if the double sided mode is on.
            /// </summary>
            /// <returns>true if double sided mode is on.</returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool retVal = InterMAPhics.GeoMesh.gmeshGetDoubleSidedMode(getNativeObject());
                GC.KeepAlive(this);
                return retVal;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                InterMAPhics.GeoMesh.gmeshSetDoubleSidedMode(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary cref="IVC::CatGeoMesh::setEdgeLine()">	
        /// Sets line on/off.
        /// </summary>
        /// <param name="edgeLineFlag">if set to <c>true</c> to display the edges.</param>
        public unsafe bool EdgeLine
        {
            /// <summary cref="IVC::CatGeoMesh::getEdgeLine()">	
            /// Checks for the existence of an edge.
            /// </summary>
            /// <returns>true if edges should be drawn.</returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool retVal = InterMAPhics.GeoMesh.gmeshGetEdgeLine(getNativeObject());
                GC.KeepAlive(this);
                return retVal;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                InterMAPhics.GeoMesh.gmeshSetEdgeLine(getNativeObject(), value);
                GC.KeepAlive(this);
            }

        }

        public unsafe Color EdgeColor
        {
            get
            {
                // A null native colour means no edge colour is set, and the getter then returns
                // null.
                InterMAPhics.Color* nativeColor = InterMAPhics.GeoMesh.gmeshGetEdgeColor(getNativeObject());
                if (nativeColor != null)
                {
                    // The colour is converted to RGBA and copied into a new Color, so changing the
                    // result does not affect the mesh.
                    ivc_color_t ic = Color.getIvcColor(nativeColor, InterMAPhics.Color.ColorFormat.cf_RGBA);
                    Color c=new Color(ic);
                    GC.KeepAlive(this);
                    return c;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        // line size:
        public unsafe UInt16 EdgeLineSize
        {
            get
            {
                UInt16 retval = InterMAPhics.GeoMesh.gmeshGetEdgeLineSize(getNativeObject());
                GC.KeepAlive(this);
                return retval;
            }

            set
            {
                // The size is passed to the engine as a 16-bit value without range checks.
                InterMAPhics.GeoMesh.gmeshSetEdgeLineSize(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe InterMAPhics.GeoMesh* getNativeObject()
        {
            return (InterMAPhics.GeoMesh*)base.getNativeObject();
        }
    };
}
