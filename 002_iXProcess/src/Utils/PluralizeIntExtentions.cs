/*
 * Extension helpers: PluEnd gives a plural suffix, so "file" + n.PluEnd() reads "file" for 1 and
 * "files" for 0 or 2; IsZero treats spans under 0.001 ms of either sign as zero.
 */
using System;

namespace iXProcess.Utils
{
    public static class PluralizeIntExtentions
    {
        public static string PluEnd(this int number, string ending="s")
        {
            if (number == 1)
            {
                return "";
            }

            return ending;
        }
        public static string PluEnd(this uint number, string ending="s")
        {
            if (number == 1)
            {
                return "";
            }

            return ending;
        }

        public static bool IsZero(this TimeSpan span) { return Math.Abs(span.TotalMilliseconds) < 0.001; }
    }
}
