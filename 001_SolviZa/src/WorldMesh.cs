/*
 * Wraps a native 3D mesh and exposes its mesh groups, material and display settings: wireframe,
 * double-sided mode, scale and edge lines. Each property casts the base pointer to the native
 * mesh, forwards the call and then calls GC.KeepAlive(this) so the wrapper outlives the native
 * call. Managed objects handed in, such as the material and the converted group list, are also
 * kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class WorldMesh : WorldPrimitive3D
	{
		/// <summary>
		/// Holds one vertex position and its normal; both start as new WorldPoint3D objects rather
		/// than null.
		/// </summary>
		public class WorldVertices
		{
			public WorldPoint3D vertex;
			public WorldPoint3D normal;
			public WorldVertices()
			{
				vertex = new WorldPoint3D();
				normal = new WorldPoint3D();
			}
		}

		private List<MeshGroup> _meshGroupsList;

		Material m_Material;

		public List<MeshGroup> getMeshGroups()
		{
			unsafe
            {
				InterMAPhics.WorldMesh* meshWorld = (InterMAPhics.WorldMesh*)getNativeObject();

				// Each call converts the current native group list again and overwrites the cached
				// field, so the result reflects the native list at the time of the call.
				InterMAPhics.List* nativeList = meshWorld->GetMeshGroups();
				_meshGroupsList = CLI_IVCUtil.getMeshGroups(nativeList);
				GC.KeepAlive(this);
				return _meshGroupsList;
			}
		}

		public Material MeshMaterial
		{
			set
			{
				unsafe
				{
					// Null is ignored. Otherwise the material is kept in m_Material, which keeps
					// it referenced as long as this mesh is, and passed to the native mesh as a
					// base material pointer.
					if (value != null)
					{
						m_Material = value;
						getNativeObject()->SetMaterial((InterMAPhics.BaseMaterial*)m_Material.getNativeObject());
					}
				}
				GC.KeepAlive(this);
			}
		}

		public bool Wireframe
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool wireframe;
				unsafe
				{
					wireframe = getNativeObject()->IsWireframe();
				}
				GC.KeepAlive(this);
				return wireframe;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				unsafe
				{
					getNativeObject()->IsWireframe(value);
				}
				GC.KeepAlive(this);
			}
		}

		public bool DoubleSidedMode
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool doubleSided;
				unsafe
				{
					doubleSided = getNativeObject()->IsDoubleSided();
				}
				GC.KeepAlive(this);
				return doubleSided;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				unsafe
				{
					getNativeObject()->DoubleSidedMode(value);
				}
				GC.KeepAlive(this);
			}
		}

		public double Scale
		{
			get
			{
				double scale;
				unsafe
				{
					scale = getNativeObject()->GetScale();
				}
				GC.KeepAlive(this);
				return scale;
			}
			set
			{
				unsafe
				{
					getNativeObject()->SetScale(value);
				}
				GC.KeepAlive(this);
			}
		}

		public bool EdgeLine
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool edgeLine;
				unsafe
				{
					edgeLine = getNativeObject()->IsEdgeLineOn();
				}
				GC.KeepAlive(this);
				return edgeLine;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				unsafe
				{
					getNativeObject()->EdgeLine(value);
				}
				GC.KeepAlive(this);
			}
		}

		public Color EdgeColor
		{
			get
			{
				unsafe
				{
					InterMAPhics.Color* colorEffect = getNativeObject()->GetEdgeColor();
					// Returns null when the native mesh has no edge color. Otherwise it builds a
					// new managed Color from the packed RGBA value on each read.
					if (colorEffect != null)
					{
						Color result = new Color(colorEffect->PutByte(InterMAPhics.Color.ColorFormat.RGBA));
						GC.KeepAlive(this);
						return result;
					}
					GC.KeepAlive(this);
					return null;
				}
			}
		}

		public ushort EdgeLineSize
		{
			get
			{
				ushort edgeLineSize;
				unsafe
				{
					// The native size is narrowed to ushort; in the default unchecked context
					// 70000 would read back as 4464.
					edgeLineSize = (ushort)getNativeObject()->GetEdgeLineSize();
				}
				GC.KeepAlive(this);
				return edgeLineSize;
			}
			set
			{
				unsafe
				{
					getNativeObject()->SetEdgeLineSize(value);
				}
				GC.KeepAlive(this);
			}
		}

		unsafe public InterMAPhics.WorldMesh* getNativeObject()
        {
            return (InterMAPhics.WorldMesh*)base.getNativeObject();
        }
	}
}
