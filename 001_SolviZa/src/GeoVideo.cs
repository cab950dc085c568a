using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    /// \ingroup CLI_Geometry
    public class GeoVideo : GeoPrimitive
    {
        /// <summary>
        /// Holds the projector camera so it stays referenced while the native video uses it.
        /// </summary>
        internal Camera3D currentProjector = null;

        /** Gets the Camera the video is projected from
         */
        public unsafe Camera3D Projector
        {
            get
            {
                return currentProjector;
            }
            set
            {
                // A null projector is never passed to the native side, so the native side keeps
                // the old one, and the field keeps it referenced too.
                if (value != null)
                {
                    currentProjector = value;
                    Interop.GeoVideo_setProjector((InterMAPhics.GeoVideo *)getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }

        }

        /** Swap video window buffer
         * After updating the video window the buffer must be swapped
         * for the video to appear. Problems of flickering might arise if
         * the buffer is swapped too rapidly.
         * @deprecated
         * Use writeToBackBuffer
         */
        [Obsolete("Please use writeToBackBuffer", false)]
        public void swapBuffer()
        {
        }

        /** Gets the width of the video window
         * returns The width of the video window
         */
        public unsafe Int32 Width
        {
            get
            {
                Int32 ret = Interop.GeoVideo_getWidth((InterMAPhics.GeoVideo *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }
            /**
             * sets the width of the video window
             * The width of the video window
             */
            set
            {
                Interop.GeoVideo_setWidth((InterMAPhics.GeoVideo *)getNativeObject(), value);
                GC.KeepAlive(this);
            }

        }

        /** Gets the height the video window
         * returns The height the video window
         */
        public unsafe Int32 Height
        {
            get
            {
                Int32 ret = Interop.GeoVideo_getHeight((InterMAPhics.GeoVideo *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }
            /** Sets the height the video window
             * \param height The height the video window
             */
            set
            {
                Interop.GeoVideo_setHeight((InterMAPhics.GeoVideo *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /** Set the video brightness along a range [0, 0.5, 1.0f]
         * value The intensity value
         */
        public unsafe Byte Intensity
        {
            get
            {
                // The value is a byte, so it runs 0 to 255 even though the doc above gives a 0 to
                // 1 range.
                Byte ret = Interop.GeoVideo_getIntensity((InterMAPhics.GeoVideo *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                Interop.GeoVideo_setIntensity((InterMAPhics.GeoVideo *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //! Sets the alpha blend.  The range is from 0 to 1.
        public unsafe Byte Alpha
        {
            get
            {
                // The value is a byte, 0 to 255, whatever the 0 to 1 wording above says.
                Byte ret = Interop.GeoVideo_getAlpha((InterMAPhics.GeoVideo *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                Interop.GeoVideo_setAlpha((InterMAPhics.GeoVideo *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /** Sets the color key used for video wall blending.
         * value The color of a background object that the video is
         * blended with.  This cannot be set with a dynamic color.
         */
        public unsafe Color ColorKey
        {
            set
            {
                // There is no null check, so a null color throws on value.RGBA.
                Interop.GeoVideo_setCartesianColorKey((InterMAPhics.GeoVideo *)getNativeObject(), value.RGBA);
                GC.KeepAlive(this);
            }
        }

        //! Sets the pre-multiply alpha for this video window.
        public unsafe bool PreMultiplyAlpha
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean ret = Interop.GeoVideo_getPreMultiply((InterMAPhics.GeoVideo *)getNativeObject());
                GC.KeepAlive(this);
                return ret;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Interop.GeoVideo_setPreMultiply((InterMAPhics.GeoVideo *)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Hides the base accessor with a pointer typed as a video.
        /// </summary>
        public unsafe new InterMAPhics.GeoVideo *getNativeObject()
        {
                return (InterMAPhics.GeoVideo *)base.getNativeObject();
        }
    }

}
