              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatMeshGroup">	
    //	<HTML>    
    //		Represents a Mesh's group #IVC.MeshGroup.<br />
    //    </HTML>
    /// </summary>
    public class MeshGroup : BaseObject
    {
        /// <summary>	
        /// The type of the mesh group.<br />
        /// When using composite types, a few restrictions apply:<br />
        /// 1 - A MeshGroupQuadStrip requires paired points(ie, 4 points per quad),
        /// an exception is generated otherwise. The 3D geoMesh geoType*BuildError is thrown
        /// during rendering.<br />
        /// 2 - Using MeshGroupTriangleStrip and MeshGroupTriangleFan can reduce the 
        /// complexity of the mesh (less vertices), but the implementation relies 
        /// on drawing several triangles in a row (similar to line loops in GeoDraw)
        /// and some segments can overlap (not really visible in most cases).<br />
        /// </summary>
        public enum MeshGroupType
        {
            /// <summary>
            /// The order of these members need not match the native enum, because every conversion
            /// goes through an explicit switch.
            /// </summary>
            MeshGroupTriangles,
            MeshGroupTriangleStrip,
            MeshGroupTriangleFan,
            MeshGroupQuads,
            MeshGroupQuadStrip,
        };


        /// <summary cref="IVC::CatMeshGroup::setMeshGroupType()">	
        /// Sets the group type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <remarks>Sets the way the list of points is interpreted for drawing. The options
        /// meshGroupTriangles will use groups of 3 points
        /// in the list as individual triangles.
        /// meshGroupTriangleStrip interprets the list as a set
        /// of overlapping triangles, with each successive vertex forming a
        /// triangle with the previous two vertices. This type requires at least
        /// 3 points.
        /// meshGroupTriangleFan uses the first point as a pivot
        /// for each successive group of 2 vertices to form a triangle. This type
        /// requires at least 3 points.
        /// meshGroupQuads interprets the points as quads made
        /// of 4 points each, meshGroupQuadStrip uses pairs of
        /// points to share edges between quads. meshGroupQuads and
        /// meshGroupQuadStrip require 4 points.</remarks>
        public unsafe MeshGroupType GroupType
        {
            get
            {
                InterMAPhics.MeshGroup* nativeObject = getNativeObject();
                MeshGroupType type;
                // Maps each native value by name; an unknown native value is reported as
                // MeshGroupTriangles.
                switch (InterMAPhics.MeshGroup.meshgroupGetMeshGroupType(nativeObject))
                {
                    case InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangles: type = MeshGroupType.MeshGroupTriangles; break;
                    case InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleStrip: type = MeshGroupType.MeshGroupTriangleStrip; break;
                    case InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleFan: type = MeshGroupType.MeshGroupTriangleFan; break;
                    case InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuads: type = MeshGroupType.MeshGroupQuads; break;
                    case InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuadStrip: type = MeshGroupType.MeshGroupQuadStrip; break;
                    default:  
                            type = MeshGroupType.MeshGroupTriangles;
                            break;
                }
                // Keeps this wrapper alive until after the native read, so the native object
                // cannot be finalized during the call.
                GC.KeepAlive(this);
                return type;
            }
            /// <summary cref="IVC::CatMeshGroup::getMeshGroupType()">	
            /// Gets the group type.
            /// </summary>
            /// <returns>Returns the group type used to interpret the list of points.</returns>


            set
            {
                InterMAPhics.MeshGroup* nativeObject = getNativeObject();
                InterMAPhics.MeshGroup.MeshGroupType type;
                // An undefined managed value, for example a cast integer, is sent to the engine as
                // triangles.
                switch (value)
                {
                    case MeshGroupType.MeshGroupTriangles: type = InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangles; break;
                    case MeshGroupType.MeshGroupTriangleStrip: type = InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleStrip; break;
                    case MeshGroupType.MeshGroupTriangleFan: type = InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleFan; break;
                    case MeshGroupType.MeshGroupQuads: type = InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuads; break;
                    case MeshGroupType.MeshGroupQuadStrip: type = InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuadStrip; break;
                    default: type = InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangles; break;
                }
                // Changing the type changes how the existing point list is read, for example in
                // groups of 3 for triangles or 4 for quads, so the point count may no longer fit
                // the new type.
                InterMAPhics.MeshGroup.meshgroupSetMeshGroupType(nativeObject, type);
                GC.KeepAlive(this);
            }
        }
        public unsafe InterMAPhics.MeshGroup* getNativeObject()
        {
            return (InterMAPhics.MeshGroup*)base.getNativeObject();
        }
        /// <summary>
        /// The same mapping as the GroupType setter, kept for derived classes; a new member must be
        /// added to all four switches.
        /// </summary>
        private protected InterMAPhics.MeshGroup.MeshGroupType getNativeType(MeshGroup.MeshGroupType type)
        {
            switch (type)
            {
                case MeshGroupType.MeshGroupTriangles: return InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangles;
                case MeshGroupType.MeshGroupTriangleStrip: return InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleStrip;
                case MeshGroupType.MeshGroupTriangleFan: return InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleFan;
                case MeshGroupType.MeshGroupQuads: return InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuads;
                case MeshGroupType.MeshGroupQuadStrip: return InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuadStrip;
                default: return InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangles;
            }
        }
        /// <summary>
        /// The reverse mapping; unknown native values also fall back to triangles.
        /// </summary>
        private protected MeshGroup.MeshGroupType getManagedType(InterMAPhics.MeshGroup.MeshGroupType nativeType)
        {
            switch (nativeType)
            {
                case InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangles: 
                    return MeshGroupType.MeshGroupTriangles;
                case InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleStrip: 
                    return MeshGroupType.MeshGroupTriangleStrip;
                case InterMAPhics.MeshGroup.MeshGroupType.meshGroupTriangleFan: 
                    return MeshGroupType.MeshGroupTriangleFan;
                case InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuads: 
                    return MeshGroupType.MeshGroupQuads;
                case InterMAPhics.MeshGroup.MeshGroupType.meshGroupQuadStrip: 
                    return MeshGroupType.MeshGroupQuadStrip;
                default:
                    return MeshGroupType.MeshGroupTriangles;

            }
        }
        /// <summary>
        /// Leaves the native pointer unset, so a derived class or caller must attach one before any
        /// property is used.
        /// </summary>
        internal MeshGroup()
        {
        }
        /// <summary>
        /// Wraps an existing native group; the managed wrapper does not create that group.
        /// </summary>
        internal unsafe MeshGroup(InterMAPhics.MeshGroup* nativeMeshGroup)
        {
            setNativeObject((InterMAPhics.Object*)nativeMeshGroup);
        }
    };
}
