              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;
namespace SolviZa
{
    /// <summary cref="IVC.CatMeshGroupRange">	
    //	<HTML>    
    //		Represents a Mesh's group of vertices.<br />
    //    </HTML>
    /// </summary>
    public class MeshGroupRange: MeshGroup
    {
        /// <summary cref="IVC::CatMeshGroupRange::setStartIndex()">	
        /// Sets the starting index.
        /// </summary>
        public unsafe UInt32 StartIndex
        {
            get
            {
                // The start index is passed on without checks; it is read together with
                // NumberOfVertices to select a slice of the mesh's vertices.
                uint retval = InterMAPhics.MeshGroupRange.meshgrouprangeGetStartIndex(getNativeObject());
                GC.KeepAlive(this);
                return retval;
            }
            /// <summary cref="IVC::CatMeshGroupRange::getStartIndex()">	
            /// Gets the starting index.
            /// </summary>
            /// <returns>Returns the starting index.</returns>
            set
            {
                InterMAPhics.MeshGroupRange.meshgrouprangeSetStartIndex(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary cref="IVC::CatMeshGroupRange::setNumberOfVertices()">	
        /// Sets the Number Of Vertices of the group, for all group types.
        /// </summary>
        /// <param name="numberOfVertices">The vertices.</param>
        /// <remarks>Note that in this specific context, #numberOfVertices doesn't mean the
        /// number of vertices for the mesh, but the number of vertices to be 
        /// rendered taking into account the mesh type. This number
        /// can be bigger than the total number of vertices if some vertices are 
        /// used multiple times for some group types.
        /// <p>For instance, for 2 triangles and the shared edge, the
        /// geometry vertices would be (A,B,C,D), the start index of 0,
        /// geotypemeshGroupTriangles, and #numberOfVertices
        /// of 6: (ABC, BDC).</p>
        /// <p>For a quad made of 2 polygon patches (interior and edge),
        /// the geometry vertices would be (A,B,C,D), the start index 
        /// of 0, geotypemeshGroupQuadStrip, and #numberOfVertices 
        /// of 6: (ABCD, ACBD).</p>
        /// <p></p>
        /// <p>"0" is an accepted value and means really nothing for rendering.</p></remarks>
        public unsafe UInt32 NumberOfVertices
        {
            get
            {
                // Per the remarks, this counts vertices as the group type uses them and may exceed
                // the mesh's vertex total; for example, two triangles sharing the edge BC over
                // A,B,C,D give 6 (ABC, BDC).
                uint retval = InterMAPhics.MeshGroupRange.meshgrouprangeGetNumberOfVertices(getNativeObject());
                GC.KeepAlive(this);
                return retval;
            }
            /// <summary cref="IVC::CatMeshGroupRange::getNumberOfVertices()">	
            /// Gets the Number Of Vertices of the group, for all group types.
            /// </summary>
            /// <returns>Returns the vertices.</returns>
            /// <remarks>For more information or examples about composite X geometry
            /// (ie.NumberOfVertices/StartIndex not 3), see #setNumberOfVertices.</remarks>
            set
            {
                // 0 is accepted and draws nothing; no check against the group type's minimum is
                // made here.
                InterMAPhics.MeshGroupRange.meshgrouprangeSetNumberOfVertices(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Reinterprets the base pointer as a MeshGroupRange without a type check.
        /// </summary>
        public unsafe InterMAPhics.MeshGroupRange* getNativeObject()
        {
            return (InterMAPhics.MeshGroupRange*)base.getNativeObject();
        }
    };
}
