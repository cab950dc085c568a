/*
 * Runs shutdown in two phases, first every OnBeginTerminate handler and then every OnTerminate
 * handler; the empty default delegates keep both events non-null.
 */
namespace DalveRix.Utils
{
    public static class Termination
    {
        public delegate void PreTerminate();
        public static event PreTerminate OnBeginTerminate = delegate { };
        public delegate void PostTerminate();
        public static event PostTerminate OnTerminate = delegate { };

        public static void Terminate()
        {
            OnBeginTerminate();
            OnTerminate();
        }

    }
}
