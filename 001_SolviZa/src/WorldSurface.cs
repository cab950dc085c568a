/*
 * Wraps a native 3D surface whose primitive type, material and display settings are read and
 * written through the native object. Those settings are wireframe, double-sided mode, edge lines,
 * edge color and edge width. Two switch methods convert the managed WorldSurfaceType to and from
 * the native enum by matching members by name. Each property calls GC.KeepAlive(this) after its
 * native call, so the wrapper stays reachable while the raw pointer is in use.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class WorldSurface : WorldPrimitive3D
	{
		/// <summary>
		/// The members mirror the native surface types by name. Conversion goes through
		/// getNativeType and getManagedType rather than a numeric cast, so the order and values
		/// here need not match the native enum. However, a member added here without a case in both
		/// switches maps to triangles.
		/// </summary>
		public enum WorldSurfaceType : int
		{
			WorldSurfaceLines,
			WorldSurfaceLineLoop,
			WorldSurfaceLineStrip,
			WorldSurfaceTriangles,
			WorldSurfaceTriangleStrip,
			WorldSurfaceTriangleFan,
			WorldSurfaceQuads,
			WorldSurfaceQuadStrip,
			WorldSurfacePolygon
		};

		/// <summary>
		/// Holds the last non-null material assigned, so that Material object stays referenced for
		/// as long as this surface is.
		/// </summary>
		internal Material m_Material;

		public WorldSurfaceType SurfaceType
		{
			get
			{
				WorldSurfaceType managedSurfaceType;
				unsafe
				{
					// The native value is translated by getManagedType, so unknown native values
					// surface as WorldSurfaceTriangles.
					InterMAPhics.WorldSurface.WorldSurfaceType nativeType = getNativeObject()->GetSurfaceType();
					managedSurfaceType = getManagedType(nativeType);
				}
				GC.KeepAlive(this);
				return managedSurfaceType;
			}
			set
			{
				unsafe
				{
					// The value is translated before the native call, so an undefined value such
					// as (WorldSurfaceType)42 reaches the native surface as WorldSurfaceTriangles.
					InterMAPhics.WorldSurface.WorldSurfaceType nativeType = getNativeType(value);
					getNativeObject()->SetSurfaceType(nativeType);
				}
				GC.KeepAlive(this);
			}
		}

		public Material SurfaceMaterial
		{
			set
			{
				unsafe
				{
					// Null is ignored, which leaves the current native material and m_Material in
					// place.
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
                    // This setter writes the flag through the one-argument IsWireframe call.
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
					// Returns null when the native surface reports no edge color. Otherwise a new
					// managed Color is built from the native color's packed RGBA value on every
					// read.
					if (colorEffect != null)
					{
						Color result = new Color(colorEffect->PutByte(
								InterMAPhics.Color.ColorFormat.RGBA));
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
					// The native width is narrowed to ushort; in an unchecked context only its low
					// 16 bits remain.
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

		unsafe public InterMAPhics.WorldSurface* getNativeObject()
        {
            return (InterMAPhics.WorldSurface*)base.getNativeObject();
        }

		 /// <summary>
		 /// Maps each managed type to the native member of the same name. Because native starts as
		 /// WorldSurfaceTriangles, any value without a case, such as one cast from an out-of-range
		 /// int, becomes triangles.
		 /// </summary>
		 internal InterMAPhics.WorldSurface.WorldSurfaceType getNativeType(WorldSurfaceType managedType)
		{
			InterMAPhics.WorldSurface.WorldSurfaceType native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangles;

			switch (managedType)
			{
				case WorldSurfaceType.WorldSurfaceLines:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceLines;
						break;
					}
				case WorldSurfaceType.WorldSurfaceLineLoop:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceLineLoop;
						break;
					}
				case WorldSurfaceType.WorldSurfaceLineStrip:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceLineStrip;
						break;
					}
				case WorldSurfaceType.WorldSurfaceTriangles:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangles;
						break;
					}
				case WorldSurfaceType.WorldSurfaceTriangleStrip:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangleStrip;
						break;
					}
				case WorldSurfaceType.WorldSurfaceTriangleFan:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangleFan;
						break;
					}
				case WorldSurfaceType.WorldSurfaceQuads:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceQuads;
						break;
					}
				case WorldSurfaceType.WorldSurfaceQuadStrip:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceQuadStrip;
						break;
					}
				case WorldSurfaceType.WorldSurfacePolygon:
					{
						native = InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfacePolygon;
						break;
					}
			}
			return native;
		}

		/// <summary>
		/// Does the reverse of getNativeType: each native member maps to the managed member of the
		/// same name. Unmatched native values fall back to WorldSurfaceTriangles, and the order of
		/// the cases does not affect the result.
		/// </summary>
		internal WorldSurfaceType getManagedType(InterMAPhics.WorldSurface.WorldSurfaceType nativeType)
		{
			WorldSurfaceType managed = WorldSurfaceType.WorldSurfaceTriangles;

			switch (nativeType)
			{
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceLines:
					{
						managed = WorldSurfaceType.WorldSurfaceLines;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceLineLoop:
					{
						managed = WorldSurfaceType.WorldSurfaceLineLoop;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceLineStrip:
					{
						managed = WorldSurfaceType.WorldSurfaceLineStrip;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfacePolygon:
					{
						managed = WorldSurfaceType.WorldSurfacePolygon;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangles:
					{
						managed = WorldSurfaceType.WorldSurfaceTriangles;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangleStrip:
					{
						managed = WorldSurfaceType.WorldSurfaceTriangleStrip;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceTriangleFan:
					{
						managed = WorldSurfaceType.WorldSurfaceTriangleFan;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceQuads:
					{
						managed = WorldSurfaceType.WorldSurfaceQuads;
						break;
					}
				case InterMAPhics.WorldSurface.WorldSurfaceType.WorldSurfaceQuadStrip:
					{
						managed = WorldSurfaceType.WorldSurfaceQuadStrip;
						break;
					}
			}
			// Calling getNativeType and then getManagedType gives back the original value for each
			// of the nine defined members.
			return managed;
		}
	}
}
