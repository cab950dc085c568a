/*
 * Base for viewports that forward sizing, redraw, picking, data locking, loading tracking and
 * snapshot requests to a native viewport. Each method casts the pointer from the container base to
 * a native viewport, makes one call and then uses GC.KeepAlive so the wrapper stays reachable
 * until the call returns. Display objects added through addDisplayObject are linked back to this
 * viewport through their _viewport field after the container has accepted them.
 */
using System;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    public abstract class Viewport: Container
    {
        protected Viewport()
        {
        }

        public void update()
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->update();
                GC.KeepAlive(this);
            }
        }


        public void updateRender()
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->update_render();
                GC.KeepAlive(this);
            }
        }

        public void onSize(int w, int h) 
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->onSize(w, h, 1f);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// A picture of the view at its current size; the engine stand-in draws nothing, so it is
        /// blank.
        /// </summary>
        public System.Drawing.Bitmap snapShot()
        {
            unsafe
            {
                InterMAPhics.Viewport* native = (InterMAPhics.Viewport*)this.getNativeObject();
                // Each side is clamped to at least 1 because System.Drawing.Bitmap rejects a zero
                // width or height; a 0 by 480 view yields a 1 by 480 bitmap.
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(Math.Max(1, native->getWidth()), Math.Max(1, native->getHeight()));
                GC.KeepAlive(this);
                return bitmap;
            }
        }

        public unsafe int getWidth()
        {
            // Width and height are read from the native viewport on every call rather than from a
            // cached value.
            int width = ((InterMAPhics.Viewport*)this.getNativeObject())->getWidth();
            GC.KeepAlive(this);
            return width;
        }

        public unsafe int getHeight()
        {
            int height = ((InterMAPhics.Viewport*)this.getNativeObject())->getHeight();
            GC.KeepAlive(this);
            return height;
        }

        /// <summary>
        /// Waits until the view has been drawn and returns the engine's render status.
        /// </summary>
        public int waitForRender()
        {
            unsafe
            {
                int status = ((InterMAPhics.Viewport*)this.getNativeObject())->waitForRender();
                GC.KeepAlive(this);
                return status;
            }
        }

        public void onSize()
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->onSize();
                GC.KeepAlive(this);
            }
        }


        public uint PickAperture
        {
            set
            {
                unsafe
                {
                    ((InterMAPhics.Viewport*)this.getNativeObject())->set_pick_aperture(value);
                    GC.KeepAlive(this);
                }
            }
            get
            {
                unsafe
                {
                    uint value = ((InterMAPhics.Viewport*)this.getNativeObject())->get_pick_aperture();
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        public void updateAutoPositioning() 
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->update_auto_positioning();
                GC.KeepAlive(this);
            }
        }

        public unsafe void* getSystemWindow()
        {
            // The pointer is returned as it is, and nothing in this wrapper frees it.
            void* value = ((InterMAPhics.Viewport*)this.getNativeObject())->getSystemWindow();
            GC.KeepAlive(this);
            return value;
        }

        public unsafe void* getDisplay()
        {
            void* value = ((InterMAPhics.Viewport*)this.getNativeObject())->getDisplay();
            GC.KeepAlive(this);
            return value;
        }

        public bool isMapLoadingComplete()
        {
            unsafe
            {
                bool value = ((InterMAPhics.Viewport*)this.getNativeObject())->isMapLoadingComplete();
                GC.KeepAlive(this);
                return value;
            }
        }

        public void setMapLoadingTracked(bool trackLoading)
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->setMapLoadingTracked(trackLoading);
                GC.KeepAlive(this);
            }
        }

        public bool getMapLoadingTracked()
        {
            unsafe
            {
                bool value = ((InterMAPhics.Viewport*)this.getNativeObject())->getMapLoadingTracked();
                GC.KeepAlive(this);
                return value;
            }
        }

        public void lockData()
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->lockData();
                GC.KeepAlive(this);
            }
        }

        public void unlockData()
        {
            unsafe
            {
                ((InterMAPhics.Viewport*)this.getNativeObject())->unlockData();
                GC.KeepAlive(this);
            }
        }

        public int snapShotToFile(string path)
        {
            unsafe
            {
                // The path is copied to unmanaged ANSI memory for the native char pointer and
                // freed once the call returns.
                sbyte* _charPointerPath = (sbyte*)Marshal.StringToHGlobalAnsi(path);
                // The image format is fixed to JPEG whatever the path's extension, and the native
                // result is returned unchanged.
                int value = ((InterMAPhics.Viewport*)this.getNativeObject())->snapShotToFile(_charPointerPath, InterMAPhics.Viewport.ImageFormat.JPEG_format);
                IntPtr _tempIntPtrPath = new IntPtr(_charPointerPath);
                Marshal.FreeHGlobal(_tempIntPtrPath);
                GC.KeepAlive(this);
                return value;
            }
        }

        protected override void addDisplayObject(DisplayObject displayObject)
        {
            // The base container adds the object first, so _viewport is set only after that call
            // returns without throwing.
            base.addDisplayObject(displayObject);
            displayObject._viewport = this;
        }

        public unsafe InterMAPhics.Viewport* getNativeObject()
        {
            // Shadows the container's method with a typed pointer, and the casts in this class
            // call this version.
            return (InterMAPhics.Viewport*)base.getNativeObject();
        }
    }
}
