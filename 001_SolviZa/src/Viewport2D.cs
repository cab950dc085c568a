using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    public class Viewport2D: Viewport
    {
        /// <summary>
        /// A 2D view drawn by the given renderer.
        /// </summary>
        public unsafe Viewport2D(Renderer renderer)
        {
            setNativeObject(InterMAPhics.Native.Create());
            InterMAPhics.Native.Set(getNativeObject(), "Renderer", (IntPtr)renderer.getNativeObject());
        }

        internal Camera2D currentCamera;
        protected Renderer renderer;

        public Camera2D Camera
        {
            set
            {
                unsafe
                {
                    // Caches the camera before the native call. A null value would throw on the
                    // native call after the cache was already set to null.
                    currentCamera = value;
                    ((InterMAPhics.Viewport2D*)this.getNativeObject())->setCamera(value.getNativeObject());
                    GC.KeepAlive(this);
                }
            }
            get
            {
                return currentCamera;
            }
        }

        public void add(MapLayer layer)
        {
            // Registers the layer on the managed side before adding it to the native viewport, so
            // both hold the same set of layers.
            base.addDisplayObject(layer);
            layer._viewport = this;
            unsafe
            {
                ((InterMAPhics.Viewport2D*)this.getNativeObject())->add(layer.getNativeObject());
                GC.KeepAlive(this);
            }
        }

        public void add(PresentationLayer2D layer)
        {
            base.addDisplayObject(layer);
            layer._viewport = this;
            unsafe
            {
                ((InterMAPhics.Viewport2D*)this.getNativeObject())->add(layer.getNativeObject());
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// The int is passed straight to the native snapShot as a system bitmap handle.
        /// </summary>
        public void snapShot(int systemBitmap)
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->snapShot(systemBitmap);
                GC.KeepAlive(this);
            }
        }

        public unsafe InterMAPhics.Viewport2D* getNativeObject()
        {
            return (InterMAPhics.Viewport2D*)base.getNativeObject();
        }
        protected override void cleanUp()
        {
            base.cleanUp();
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// ErrorValue defaults to NoError until it is set.
    /// </summary>
    public class ViewportException: System.Exception
    {
        public enum ErrorType
        {
            NoError = 0,
            CameraNotSet = 1
        }

        private ErrorType errorTypeValue;

        public ViewportException()
        {
        }

        public ErrorType ErrorValue
        {
            get
            {
                return errorTypeValue;
            }
            set
            {
                errorTypeValue = value;
            }
        }
    }
}
