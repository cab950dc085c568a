/*
 * Holds two static string references that differ by being non-null or null, not by their text.
 */
using System;

namespace msclr
{
    internal struct _detail_class
    {
        public static String _safe_true = dummy_struct.dummy_string;
        public static String _safe_false = null;

        public struct dummy_struct
        {
            public static readonly String dummy_string = "";
        }
    }
}
