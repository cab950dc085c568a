// Stand-in for the native map engine's viewport: it keeps the size it is given; nothing is drawn,
// so a render is done at once.
namespace InterMAPhics
{
    public unsafe partial struct Viewport
    {
        public Object _base;

        public void onSize(int width, int height, float scale)
        {
            void* self = System.Runtime.CompilerServices.Unsafe.AsPointer(ref this);
            Native.Set(self, "Width", width);
            Native.Set(self, "Height", height);
        }

        /// <summary>Takes the size of the window drawn into; there is none, so the size stays.</summary>
        public void onSize()
        {
        }

        public int getWidth()
        {
            return Native.Get<int>(System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Width");
        }

        public int getHeight()
        {
            return Native.Get<int>(System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Height");
        }

        /// <summary>Nothing is drawn, so the view is done at once (status 0).</summary>
        public int waitForRender()
        {
            return 0;
        }
    }
}
