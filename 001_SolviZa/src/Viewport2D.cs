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

        /// <summary>
        /// The colour the view is cleared to, kept on the native object.
        /// </summary>
        public unsafe Color BackgroundColor
        {
            set
            {
                InterMAPhics.Native.Set(getNativeObject(), "BackgroundColor", value.RGBA);
                GC.KeepAlive(this);
            }
        }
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
        /// The place on the earth seen at the screen point: the camera's centre lies in the middle
        /// of the view, whose height spans the camera's range, turned by its orientation.
        /// </summary>
        public GeoPoint getGeoPoint(ScreenPoint point)
        {
            Camera2D camera = Camera;
            if (camera == null)
                throw new ViewportException { ErrorValue = ViewportException.ErrorType.CameraNotSet };
            double x = point.X.PixelValue - getWidth() / 2.0;
            double y = point.Y.PixelValue - getHeight() / 2.0;
            return camera.Center.move(camera.screenOffsetToWorld(x, y, getHeight()));
        }

        /// <summary>
        /// The point in the plane of the view: metres east (X) and north (Y) of the world origin,
        /// or of the camera's centre while no origin is set.
        /// </summary>
        public WorldPoint getWorldPoint(GeoPoint point)
        {
            GeoPoint origin = WorldOrigin;
            if (origin is null)
            {
                if (Camera == null)
                    throw new ViewportException { ErrorValue = ViewportException.ErrorType.CameraNotSet };
                origin = Camera.Center;
            }
            return origin.getRangeAndBearing(point);
        }

        /// <summary>
        /// The place the plane of the view is laid out from; null until it is set.
        /// </summary>
        public unsafe GeoPoint WorldOrigin
        {
            get
            {
                double[] radians = InterMAPhics.Native.Get<double[]>(getNativeObject(), "WorldOrigin");
                GC.KeepAlive(this);
                return radians == null ? null : new LatLongPoint(new Angle(radians[0]), new Angle(radians[1]));
            }
            set
            {
                InterMAPhics.Native.Set(getNativeObject(), "WorldOrigin", value is null ? null : new double[] { value.Latitude.Radians, value.Longitude.Radians });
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
