// Stand-in for the native map engine's message log: the messages the stand-in gives (a refused
// licence) go to the handler the wrapper library sets.
using System;

namespace InterMAPhics
{
    public static class EngineLog
    {
        /// <summary>An error of high severity from the engine itself (the wrapper's Log.Mask bits).</summary>
        public const uint InternalErrorHigh = 0x00000004 | 0x00000400 | 0x00020000;

        public static Action<uint, string> Handler;

        public static void post(uint mask, string text)
        {
            Handler?.Invoke(mask, text);
        }
    }
}
