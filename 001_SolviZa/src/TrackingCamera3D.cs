/*
 * Adds tracking controls to a 3-D camera: a target-centered flag and a relative-distance scale.
 * Each is passed straight to the native tracking camera, and GC.KeepAlive keeps the wrapper
 * reachable until the call returns.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    /** <a href="http://localhost:1313/LookAtSolviZa/doc/html/nl_developer_guide_Tracking_Camera_3D.html">Tracking Camera 3D</A>
    * \ingroup CLI_Navigation
    */
    public class TrackingCamera3D : Camera3D
    {
        public unsafe Boolean TargetCenteredState
        {
            // Both accessors marshal the flag as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {
                Boolean ret = Interop.TrackingCamera3D_getTargetCenteredState((InterMAPhics.TrackingCamera3D *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set 
            { 
                Interop.TrackingCamera3D_setTargetCenteredState((InterMAPhics.TrackingCamera3D*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe void scaleRelativeDistance(double scaleFactor)
        {
            // The factor goes to the native camera unchanged, with no range check on the managed
            // side.
            Interop.TrackingCamera3D_scaleRelativeDistance((InterMAPhics.TrackingCamera3D *)getNativeObject(), scaleFactor);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Casts the base pointer to the tracking camera type.
        /// </summary>
        public unsafe InterMAPhics.TrackingCamera3D *getNativeObject()
        {
                return (InterMAPhics.TrackingCamera3D *)base.getNativeObject();
        }
    }
}
