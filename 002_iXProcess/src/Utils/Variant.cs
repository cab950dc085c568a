/*
 * Holds one value of one of two to four declared types behind a type-erased holder. The VariantN
 * constructors and implicit conversions choose the holder's type from the argument's compile-time
 * type. VariantBase answers Is<T> and Get<T> through that holder.
 */
using Caliburn.Micro;

namespace iXProcess.Utils
{
    public class VariantBase
    {
        /// <summary>
        /// Matches the exact type only: for Variant2&lt;int, string&gt; built from 5,
        /// Is&lt;int&gt;() is true but Is&lt;long&gt;() and Is&lt;object&gt;() are false.
        /// </summary>
        public bool Is<T>()
        {
            return variantHolder.Is<T>();
        }

        /// <summary>
        /// The plain cast throws InvalidCastException when the stored value is not a T.
        /// Variant2&lt;int, string&gt; holding 5 fails Get&lt;long&gt;(), because a boxed int
        /// cannot be unboxed as long.
        /// </summary>
        public T Get<T>()
        {
            return (T)variantHolder.Get();
        }

        public object Get()
        {
            return variantHolder.Get();
        }

        /// <summary>
        /// Keeps the value typed as T, while VariantBase sees it only through IVariantHolder.
        /// </summary>
        protected class VariantHolder<T> : IVariantHolder
        {
            public bool Is<U>()
            {
                return typeof(U) == typeof(T);
            }

            public object Get()
            {
                return Item;
            }

            public VariantHolder(T item)
            {
                Item = item;
            }

            private T Item;
        }

        protected interface IVariantHolder
        {
            bool Is<T>();

            object Get();
        }

        /// <summary>
        /// Each constructor of Variant2, Variant3 and Variant4 assigns it, so instances of those
        /// types always have a holder.
        /// </summary>
        protected IVariantHolder? variantHolder;
    };

    public sealed class Variant2<T1, T2> : VariantBase
    {
        public Variant2(T1 item)
        {
            variantHolder = new VariantHolder<T1>(item);
        }

        public Variant2(T2 item)
        {
            variantHolder = new VariantHolder<T2>(item);
        }

        /// <summary>
        /// Lets a T1 value be assigned or passed where a Variant2 is expected, as in
        /// Variant2&lt;int, string&gt; v = 5. The overload is picked by the value's static type.
        /// </summary>
        public static implicit operator Variant2<T1, T2>(T1 item)
        {
            return new Variant2<T1, T2>(item);
        }

        public static implicit operator Variant2<T1, T2>(T2 item)
        {
            return new Variant2<T1, T2>(item);
        }
    }

    public sealed class Variant3<T1, T2, T3> : VariantBase
    {
        public Variant3(T1 item)
        {
            variantHolder = new VariantHolder<T1>(item);
        }

        public Variant3(T2 item)
        {
            variantHolder = new VariantHolder<T2>(item);
        }

        public Variant3(T3 item)
        {
            variantHolder = new VariantHolder<T3>(item);
        }

        public static implicit operator Variant3<T1, T2, T3>(T1 item)
        {
            return new Variant3<T1, T2, T3>(item);
        }

        public static implicit operator Variant3<T1, T2, T3>(T2 item)
        {
            return new Variant3<T1, T2, T3>(item);
        }

        public static implicit operator Variant3<T1, T2, T3>(T3 item)
        {
            return new Variant3<T1, T2, T3>(item);
        }
    }

    public sealed class Variant4<T1, T2, T3, T4> : VariantBase
    {
        public Variant4(T1 item)
        {
            variantHolder = new VariantHolder<T1>(item);
        }

        public Variant4(T2 item)
        {
            variantHolder = new VariantHolder<T2>(item);
        }

        public Variant4(T3 item)
        {
            variantHolder = new VariantHolder<T3>(item);
        }

        public Variant4(T4 item)
        {
            variantHolder = new VariantHolder<T4>(item);
        }

        public static implicit operator Variant4<T1, T2, T3, T4>(T1 item)
        {
            return new Variant4<T1, T2, T3, T4>(item);
        }

        public static implicit operator Variant4<T1, T2, T3, T4>(T2 item)
        {
            return new Variant4<T1, T2, T3, T4>(item);
        }

        public static implicit operator Variant4<T1, T2, T3, T4>(T3 item)
        {
            return new Variant4<T1, T2, T3, T4>(item);
        }

        public static implicit operator Variant4<T1, T2, T3, T4>(T4 item)
        {
            return new Variant4<T1, T2, T3, T4>(item);
        }
    }
}
