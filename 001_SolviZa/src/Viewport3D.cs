/*
 * Wraps a native 3D viewport and keeps managed copies of what it was given: the active 3D or 2D
 * camera, the current terrain, and layers registered as display objects. Setters update the
 * managed cache first and then the native viewport; the camera getters hand back the cached
 * wrapper only while the native side still reports the same camera. Option flags, water visibility
 * and terrain mesh size are read and written straight through to native code. cleanUp detaches the
 * current terrain before the base cleanup runs.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public partial class Viewport3D : Viewport
	{
		/// <summary>
		/// A 3D view drawn by the given renderer.
		/// </summary>
		public unsafe Viewport3D(Renderer renderer)
		{
			setNativeObject(InterMAPhics.Native.Create());
			// The renderer is passed to the new native object as its "Renderer" property, by raw
			// pointer.
			InterMAPhics.Native.Set(getNativeObject(), "Renderer", (IntPtr)renderer.getNativeObject());
		}

		public Camera3D Camera
		{
			get
			{
				unsafe
				{
					InterMAPhics.Viewport3D* viewportJNI = (InterMAPhics.Viewport3D*)this.getNativeObject();

					// The cached camera is returned only if its native pointer still equals the
					// viewport's native camera; otherwise null, including after Camera2D was set,
					// which clears this cache.
					if (this.currentCamera != null && this.currentCamera.getNativeObject() == InterMAPhics.Viewport3D.getCamera(viewportJNI))
					{
						GC.KeepAlive(this);
						return this.currentCamera;
					}
					else
					{
						return null;
					}
				}
			}
			set
			{
				unsafe
				{
					this.currentCamera2D = null; // Camera and Camera2D are mutually exclusive
					this.currentCamera = value;
					InterMAPhics.DisplayObject* viewportJNI = (InterMAPhics.DisplayObject*)
					                                               this.getNativeObject();

					// A null value throws NullReferenceException here, after both camera caches
					// have already been changed.
					InterMAPhics.Camera3D* cameraJNI = value.getNativeObject();

					InterMAPhics.Viewport3D.setCamera((InterMAPhics.Viewport3D*)viewportJNI,
					                                  cameraJNI);
					GC.KeepAlive(this);
				}
			}
		}

		public Camera2D Camera2D
		{
			get
			{
				unsafe
				{
					InterMAPhics.Viewport3D* viewportJNI = (InterMAPhics.Viewport3D*)this.getNativeObject();

					// Same check as Camera: a cached 2D camera that no longer matches the native
					// one yields null.
					if (this.currentCamera2D != null && this.currentCamera2D.getNativeObject() == InterMAPhics.Viewport3D.getCamera2D(viewportJNI))
					{
						GC.KeepAlive(this);
						return this.currentCamera2D;
					}
					else
					{
						return null;
					}
				}
			}
			set
			{
				unsafe
				{
					this.currentCamera = null; // Camera and Camera2D are mutually exclusive
					this.currentCamera2D = value;
					InterMAPhics.DisplayObject* viewportJNI = (InterMAPhics.DisplayObject*)
					                                               this.getNativeObject();

					InterMAPhics.Camera2D* cameraJNI = value.getNativeObject();

					InterMAPhics.Viewport3D.setCamera2D((InterMAPhics.Viewport3D*)viewportJNI,
					                                    cameraJNI);
					GC.KeepAlive(this);
				}
			}
		}

		public void add(MapLayer layer)
		{
			unsafe
			{
				base.addDisplayObject(layer);
				// The layer keeps a back-reference to this viewport, set after managed
				// registration and before the native add.
				layer._viewport = this;
				InterMAPhics.DisplayObject* viewportJNI = (InterMAPhics.DisplayObject*)
				                                               this.getNativeObject();

				InterMAPhics.MapLayer* layerJNI = layer.getNativeObject();
				InterMAPhics.Viewport3D.add((InterMAPhics.Viewport3D*)viewportJNI, layerJNI);
				GC.KeepAlive(this);
			}
		}

		public void AddPresentationLayer(PresentationLayer3D layer)
		{
			unsafe
			{
				// Same order as add(MapLayer): managed registration, back-reference, then the native
				// add.
				base.addDisplayObject(layer);
				layer._viewport = this;
				InterMAPhics.DisplayObject* viewportJNI = (InterMAPhics.DisplayObject*)
                                                               this.getNativeObject();
				InterMAPhics.PresentationLayer3D* layerJNI = layer.getNativeObject();
				InterMAPhics.Viewport3D.add((InterMAPhics.Viewport3D*)viewportJNI, layerJNI);
				GC.KeepAlive(this);
			}
		}

		public Terrain CurrentTerrain
		{
			get
			{
				// Returns the cached wrapper without querying the native viewport.
				return this.currentTerrain;
			}

			set
			{
				unsafe
				{
					this.currentTerrain = value;
					InterMAPhics.DisplayObject* viewportJNI = (InterMAPhics.DisplayObject*)
						                                           this.getNativeObject();

					// A null terrain throws here, after the cache has already been set to null.
					InterMAPhics.Terrain* terrainJNI = value.getNativeObject();

					InterMAPhics.Viewport3D.setCurrentTerrain((InterMAPhics.Viewport3D*)viewportJNI, terrainJNI);
					GC.KeepAlive(this);
				}
			}
		}

		public void invalidate()
		{
			unsafe
			{
				InterMAPhics.Viewport3D* viewportJNI = (InterMAPhics.Viewport3D*)
                                                         this.getNativeObject();

				InterMAPhics.Viewport3D.invalidate(viewportJNI);
				GC.KeepAlive(this);
			}
		}

		[Flags]
		public enum OptionFlags : int
		{
			/// <summary>
			/// Bits 0-1 hold the transparency mode and bits 2-3 the lighting mode; for example
			/// TransparencyStrict | LightingDetailed is 6, and 6 &amp; TransparencyOptionsMask
			/// gives 2 while 6 &amp; LightingOptionsMask gives 4. LightingMinimal and
			/// TransparencyUndefined share the value 0.
			/// </summary>
			TransparencyUndefined = 0,
			TransparencyRelaxed = 1,
			TransparencyStrict = 2,
			TransparencyOptionsMask = 3,
			LightingMinimal = 0,
			LightingDetailed = 4,
			LightingOptionsMask = 12
		}

		public OptionFlags Options
		{
			get
			{
				unsafe
				{
					// The unsigned native value is cast bit for bit, so the masks above apply to
					// the result unchanged.
					uint flags = InterMAPhics.Viewport3D.getOptionFlags((InterMAPhics.Viewport3D*)this.getNativeObject());
					GC.KeepAlive(this);
					return (OptionFlags)flags;
				}
			}
			set
			{
				unsafe
				{
					InterMAPhics.Viewport3D.setOptionFlags((InterMAPhics.Viewport3D*)
					                                       this.getNativeObject(),
					                                       (uint)value);
					GC.KeepAlive(this);
				}
			}
		}

		public bool WaterVisibility
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				unsafe
				{
					bool visible = InterMAPhics.Viewport3D.getWaterVisibility((InterMAPhics.Viewport3D*)this.getNativeObject());
					GC.KeepAlive(this);
					return visible;
				}
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				unsafe
				{
					InterMAPhics.Viewport3D.setWaterVisibility((InterMAPhics.Viewport3D*)this.getNativeObject(), value);
					GC.KeepAlive(this);
				}
			}
		}

		public int TerrainMeshSize
		{
			get
			{
				unsafe
				{
					int value = InterMAPhics.Viewport3D.getTerrainMeshSize((InterMAPhics.Viewport3D*)this.getNativeObject());
					GC.KeepAlive(this);
					return value;
				}
			}
			set
			{
				unsafe
				{
					InterMAPhics.Viewport3D.setTerrainMeshSize((InterMAPhics.Viewport3D*)this.getNativeObject(), value);
					GC.KeepAlive(this);
				}
			}
		}

		public unsafe InterMAPhics.Viewport3D* getNativeObject()
		{
			return (InterMAPhics.Viewport3D*)base.getNativeObject();
		}

		/// <summary>
		/// Managed caches of the last values set; the camera getters compare them with the native
		/// pointers before returning them.
		/// </summary>
		internal Camera3D currentCamera;
		internal Camera2D currentCamera2D;
		internal Terrain currentTerrain;
		protected Renderer renderer;

		protected override unsafe void cleanUp()
		{
			// The terrain's native pointer is cleared and the cache dropped before base cleanup,
			// so the terrain wrapper holds no native pointer once the viewport is cleaned up.
			Terrain current = this.currentTerrain;

			if (current != null)
			{
				current.setNativeTerrainObject(null);
				this.currentTerrain = null;
			}

			base.cleanUp();
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
