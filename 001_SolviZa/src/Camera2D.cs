/*
 * Managed wrappers over native camera objects: each member casts the pointer held by BaseObject to
 * the native camera type and forwards one call. Camera2D also keeps the last projection assigned
 * through CameraProjection, so its getter returns that managed object without asking the native
 * side.
 */
using System;
using InterMAPhics;

namespace SolviZa
{
    public abstract class Camera: BaseObject
    {
        protected Camera()
        {
        }

        public unsafe InterMAPhics.Camera* getNativeObject()
        {
            return (InterMAPhics.Camera*)base.getNativeObject();
        }
    }
    public partial class Camera2D : Camera
    {
        private Projection currentProjection;

        public double Zoom
        {
            set
            {
                unsafe
                {
                    ((InterMAPhics.Camera2D*)this.getNativeObject())->setZoom(value);
                    // Keeps the wrapper reachable until the native call has returned, so it cannot
                    // be collected while its pointer is in use; the other native calls below do
                    // the same.
                    GC.KeepAlive(this);
                }
            }
        }

        public void setFixedProjection(Projection projection, bool useCameraCenter)
        {
            unsafe
            {
                ((InterMAPhics.Camera2D*)this.getNativeObject())->setFixedProjection(projection.getNativeObject(), useCameraCenter);
                GC.KeepAlive(this);
            }
        }

        public Projection CameraProjection
        {
            get
            {
                // Returns the value cached by the setter, which is null until CameraProjection has
                // been assigned.
                return currentProjection;
            }
            set
            {
                unsafe
                {

                    ((InterMAPhics.Camera2D*)this.getNativeObject())->setProjection(value.getNativeObject());
                    // Cached only after the native call returns, so a call that throws leaves the
                    // previous projection in place.
                    currentProjection = value;
                }
            }
        }

        public void update()
        {
            unsafe
            {
                ((InterMAPhics.Camera2D*)this.getNativeObject())->update();
                GC.KeepAlive(this);
            }
        }

        public unsafe InterMAPhics.Camera2D* getNativeObject()
        {
            return (InterMAPhics.Camera2D*)base.getNativeObject();
        }
    }
}
