using System.Collections.Generic;

namespace DalveRix.DataObjects
{
    public partial class NumericDataObject<T>
    {
        /// <summary>
        /// True while either limit has not been given, so no min/max validator can be built yet.
        /// </summary>
        private bool IsMinOrMaxDefault()
        {
            return EqualityComparer<T>.Default.Equals(_min, default) || EqualityComparer<T>.Default.Equals(_max, default);
        }
    }
}
