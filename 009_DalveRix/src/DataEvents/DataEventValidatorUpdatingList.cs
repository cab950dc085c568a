using System;
using System.Collections.Generic;

namespace DalveRix.DataEvents
{
    /// <summary>
    ///     Implements an IDataEventValidator applied to a list of valid data values, which can be updated by calling
    ///     'UpdateList'
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataEventValidatorUpdatingList<T> : DataEventValidatorList<T>
    {
        private readonly Func<List<T>> _listUpdateFunc;

        /// <summary>
        ///     Instantiate a DataEventValidatorList object
        /// </summary>
        /// <param name="listUpdateFunc">Function returning the list of valid values as type T</param>
        public DataEventValidatorUpdatingList(Func<List<T>> listUpdateFunc) : base(listUpdateFunc.Invoke())
        {
            _listUpdateFunc = listUpdateFunc;
        }

        /// <summary>
        ///     Check if the value is valid. Typical usage: When a DataEvent is being modified the modification can be discarded
        ///     if the check fails.
        /// </summary>
        /// <param name="data">Checks if data is in valid list</param>
        /// <returns>Returns true if the value is valid</returns>
        public override bool IsValid(T data)
        {
            // The list is refreshed before every check, so validity follows the values that are
            // current at the time of the call.
            List = _listUpdateFunc.Invoke();
            return base.IsValid(data);
        }

        /// <summary>
        ///     A string representation of the list
        /// </summary>
        /// <returns>String representation of the list</returns>
        public override string ToString()
        {
            List = _listUpdateFunc.Invoke();
            return base.ToString();
        }

        /// <summary>
        ///     List of valid values. Note the list can be changed
        /// </summary>
        public override List<T> List
        {
            get
            {
                // Every read calls the function again and stores the result in the base list, so a
                // value set directly is replaced on the next read.
                base.List = _listUpdateFunc.Invoke();
                return base.List;
            }
            set { base.List = value; }
        }
    }
}
