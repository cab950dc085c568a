// Stand-in for the native map engine's object memory: each native object is a zeroed block in
// unmanaged memory (at least an InterMAPhics.Object) whose values are kept in a managed table, so
// what a wrapper sets on it is what its getters read back.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace InterMAPhics
{
    public static unsafe class Native
    {
        private static readonly Dictionary<IntPtr, Dictionary<string, object>> values = new Dictionary<IntPtr, Dictionary<string, object>>();

        public static void* Alloc(ulong size)
        {
            return NativeMemory.AllocZeroed((nuint)Math.Max(size, (ulong)sizeof(Object)));
        }

        public static void* Create()
        {
            return Alloc(0);
        }

        public static void Free(void* block)
        {
            if (block == null)
                return;
            lock (values)
                values.Remove((IntPtr)block);
            NativeMemory.Free(block);
        }

        /// <summary>A constructed object starts with no values.</summary>
        public static void Init(void* block)
        {
            lock (values)
                values.Remove((IntPtr)block);
        }

        public static void Copy(void* to, void* from)
        {
            if (from == null || to == null)
                return;
            lock (values)
                if (values.TryGetValue((IntPtr)from, out var source))
                    values[(IntPtr)to] = new Dictionary<string, object>(source);
        }

        public static void Set(void* block, string key, object value)
        {
            lock (values)
            {
                if (!values.TryGetValue((IntPtr)block, out var table))
                    values[(IntPtr)block] = table = new Dictionary<string, object>();
                table[key] = value;
            }
        }

        public static bool TryGet(void* block, string key, out object value)
        {
            value = null;
            lock (values)
                return values.TryGetValue((IntPtr)block, out var table) && table.TryGetValue(key, out value);
        }

        public static T Get<T>(void* block, string key)
        {
            if (TryGet(block, key, out object value))
            {
                if (value is T typed)
                    return typed;
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
                    return (T)Convert.ChangeType(value, typeof(T));
                if (typeof(T).IsEnum && value != null && value.GetType().IsPrimitive)
                    return (T)Enum.ToObject(typeof(T), value);
            }
            return default;
        }

        /// <summary>The object kept under the key; a new one is made and kept the first time.</summary>
        public static void* Child(void* block, string key)
        {
            if (TryGet(block, key, out object value) && value is IntPtr pointer)
                return (void*)pointer;
            void* child = Create();
            Set(block, key, (IntPtr)child);
            return child;
        }

        public static string Text(sbyte* text)
        {
            return text == null ? null : new string(text);
        }

        public static string Text(char* text)
        {
            return text == null ? null : new string(text);
        }

        /// <summary>The text kept under the key as a native ANSI string, which lives as long as the process.</summary>
        public static void* AnsiString(void* block, string key)
        {
            string text = Get<string>(block, key);
            return text == null ? null : (void*)Marshal.StringToHGlobalAnsi(text);
        }

        public static void* UnicodeString(void* block, string key)
        {
            string text = Get<string>(block, key);
            return text == null ? null : (void*)Marshal.StringToHGlobalUni(text);
        }
    }
}
