              using System.Runtime.CompilerServices;
using InterMAPhics;

namespace SolviZa
{
    /// <summary cref="IVC.CatMeshGroupIndices">
    /// Represents a Mesh's group of vertex indices.
    /// </summary>
    /// <remarks>
    /// A mesh group holds the list of points as indices.
    /// The list is interpreted according to the mesh
    /// group type (See #MeshGroupType).
    /// <p>Provides method implementations to retrieve the list
    /// of points as indices (in #_pointIndices).</p>
    /// </remarks>
    public class MeshGroupIndices : MeshGroup
    {

        /// <summary>
        /// Only reinterprets the base pointer as a MeshGroupIndices; a MeshGroup not backed by that
        /// native type gives an invalid pointer.
        /// </summary>
        public unsafe InterMAPhics.MeshGroupIndices* getNativeObject()
        {
            return (InterMAPhics.MeshGroupIndices*)base.getNativeObject();
        }
    }
}
