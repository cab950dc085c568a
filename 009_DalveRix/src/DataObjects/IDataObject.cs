/*
 * Interfaces for the settings data objects: each adds to a name and a backing DataEventBase the
 * typed access its editor needs, whether a bool, a string, a list shown as strings, a numeric
 * value with limits and step, or a value with an enabled flag; IEmptyDataObject adds nothing.
 */
using DalveRix.DataEvents;

namespace DalveRix.DataObjects
{
    /// <summary>
    /// What every settings data object shows: its translated name and the event that holds its value.
    /// </summary>
    public interface IDataObject
    {
        string Name { get; }
        DataEventBase DataEventBase { get; }
    }

    public interface IEmptyDataObject : IDataObject
    {
    }

    public interface IBoolDataObject : IDataObject
    {
        bool Value { get; set; }
    }

    public interface IStringDataObject : IDataObject
    {
        string ValueAsString { get; set; }
    }

    public interface IListDataObject : IDataObject
    {
        string ValueAsString { get; set; }
        List<string> ValueAsStringList { get; }
    }

    public interface INumericDataObject<T> : IDataObject
    {
        T Value { get; set; }
        string ValueAsString { get; set; }
        T MinValue { get; }
        T MaxValue { get; }
        T StepValue { get; }
    }

    public interface IAvailableDataObject<T> : IDataObject
    {
        T Value { get; set; }
        bool IsEnabled { get; set; }
    }
}
