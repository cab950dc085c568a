/*
 * Lets a KeyValuePair be deconstructed, as in foreach (var (key, value) in dictionary).
 */
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public static class KvpExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, out TKey key, out TValue value)
        {
            key = kvp.Key;
            value = kvp.Value;
        }
    }
}
