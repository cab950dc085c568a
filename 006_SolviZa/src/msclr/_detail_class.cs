/*
 * Exposes two static string fields, one set from a nested readonly field and one null.
 */
namespace msclr;

using System;

internal struct _detail_class
{
    public struct dummy_struct
    {
        public static readonly String dummy_string = "";
    }

    public static String _safe_true = dummy_struct.dummy_string;
    public static String _safe_false = null;
}
