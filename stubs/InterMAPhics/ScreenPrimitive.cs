// Stand-in for the native map engine's screen primitive: nothing is drawn, so its extent on the
// screen is empty.
namespace InterMAPhics
{
    public unsafe partial struct ScreenPrimitive
    {
        public Object _base;

        public void getScreenExtent(int* left, int* top, int* right, int* bottom)
        {
            *left = *top = *right = *bottom = 0;
        }
    }
}
