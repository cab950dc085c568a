/*
 * Forwards 3D camera operations to the native camera object: each call casts this wrapper's native
 * pointer to the native camera type, and GC.KeepAlive keeps the wrapper reachable until the native
 * call has returned.
 */
using System;

namespace SolviZa
{
	public partial class Camera3D : Camera
	{
		public void update()
		{
			unsafe
			{
				InterMAPhics.Camera3D.update((InterMAPhics.Camera3D*)this.getNativeObject());
				GC.KeepAlive(this);
			}
		}

		public void scaleAltitude(double scaleFactor)
		{
			unsafe
			{
				InterMAPhics.Camera3D.scaleAltitude((InterMAPhics.Camera3D*)
				                                    this.getNativeObject(),
				                                    scaleFactor);
				GC.KeepAlive(this);
			}
		}

		public unsafe InterMAPhics.Camera3D* getNativeObject()
		{
			return (InterMAPhics.Camera3D*)base.getNativeObject();
		}

		private Angle m_fov;
		private Angle m_fovX;
		private Angle m_fovY;
	}
}
