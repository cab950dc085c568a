using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DalveRix.DataEvents
{
    /// <summary>
    /// Specicalize DataEventValidator to support min-max validation of the data event from type <T>
    /// Simply assing the min and max when setting number boxes etc, so it can automatically be used
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataEventValidatorMinMax<T> : IDataEventValidator<T>
    {
        public T Min { get; set; }
        public T Max { get; set; }
        public DataEventValidatorMinMax(T min, T max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Bounds are inclusive; Min 0 and Max 10 accept both 0 and 10.
        /// </summary>
        public bool IsValid(T data)
        {
            // We cannot test value or pointer types, let them pass
            if (data is IComparable<T> v)
            {
                if (v.CompareTo(Min) < 0 || v.CompareTo(Max) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString() => "Min: " + Min + " Max: " + Max;
    }

    /// <summary>
    /// Specialize DataEventValidataor to support list validation of the data event from type <T>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataEventValidatorList<T> : IDataEventValidator<T>
    {
        public virtual List<T> List { get; set; }

        public DataEventValidatorList(List<T> list)
        {
            // The list is kept by reference, so later changes to the caller's list change what
            // counts as valid.
            List = list;
        }

        public DataEventValidatorList(IEnumerable<T> array)
        {
            // An enumerable is copied once, so later changes to its source are not seen.
            List = new (array);
        }

        public virtual bool IsValid(T data)
        {
            // Check if the type can be validated
            if (data is IComparable<T> || data is ValueType)
            {
                return List.Contains(data);
            }

            // Cannot check other types, let them pass
            return true;
        }
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("List:[");
            foreach(var item in List)
            {
                builder.AppendFormat(" {0}", item.ToString());
            }
            builder.AppendFormat($"]");
            return builder.ToString();
        }
    }
}
