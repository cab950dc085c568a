using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DalveRix.Logging;
using System.Reflection;

namespace DalveRix.DataEvents
{
    /// <summary>
    /// Utility base class to support DataEvent type, has no template parameter
    /// </summary>
    public abstract class DataEventBase
    {
        public static Dictionary<string, DataEventBase> DataEventList
        {
            get => _dataEventList;
        }
        public string Name { get; }
        public bool EnableNotify { get; set; }
        public DataEventBase(string name)
        {
            Name = name;
            EnableNotify = false;
            try
            {
                bool haveLock = false;
                _listLock.Enter(ref haveLock);
                // Names are the registry keys; a duplicate throws here and is only logged, so the
                // first event with that name stays registered.
                _dataEventList.Add(name, this);
                _listLock.Exit();
            }
            catch(Exception e)
            {
                _listLock.Exit();
                Logger.LogError("Unable to add event - probably duplicate name ({0}): {1}",name,e.Message);
            }
        }

        public abstract string Serialize();

        public abstract void Deserialize(string text);

        public abstract void SetToDefault();
        private int _key = 0;
        private CountdownEvent? _clientsFinishedEvent;
        private Dictionary<int, EventLink> _clients = new();
        private class EventLink
        {
            public DataEventDelegate? _delegate;
            public bool _isEnabled;
            public int _id = -1;
            public Action<DataEventBase> _action;
        }

        public delegate void DataEventDelegate(int key, int clientId, DataEventBase dataEvent, Action<DataEventBase> action);

        private static Dictionary<string, DataEventBase> _dataEventList = new();
        private static SpinLock _listLock = new SpinLock(false);
        protected SpinLock _lock = new SpinLock(false);


        #region Public 
        public virtual void Signal()
        {
            // The enabled clients are copied under the lock; the callbacks then run outside it on
            // the copy.
            bool haveLock = false;
            _lock.Enter(ref haveLock);

            // Create a list of clients to skip handling any that has been unregistered
            // inside the iteratino such as temporary registrations
            var clients = _clients.
                Where(i => i.Value._isEnabled).
                ToDictionary(i => i.Key, i => i.Value);

            // Only wait for calls if there are enabled link
            if (clients.Count() > 0)
            {
                // Make sure the signal event is not reset by the waiter
                // and increase the wait count since more events are fired and we need to wait for those too
                if (_clientsFinishedEvent?.IsSet ?? true)
                    _clientsFinishedEvent = new CountdownEvent(clients.Count());
                else
                    _clientsFinishedEvent.AddCount(clients.Count());
            }
            _lock.Exit();

            foreach (var client in clients)
            {
                // Each client's delegate decides where and when the completion callback runs; the
                // callback must run exactly once per client, or Wait never returns.
                client.Value._delegate?.Invoke(client.Key, client.Value._id, this, (deb) =>
                {
                    // Use action and delegate in parallel
                    client.Value._action?.Invoke(deb);

                    // Signal to awaiting calls when done
                    bool haveLock = false;
                    _lock.Enter(ref haveLock);
                    // Counting down once per finished client lets Wait and HasFinished report when
                    // all handlers are done.
                    _clientsFinishedEvent.Signal();
                    _lock.Exit();
                    return;

                });
            }
        }

        public int Subscribe(DataEventDelegate client, int id)
        {
            EventLink link = new()
            {
                _id = id,
                _delegate = client,
                _isEnabled = true
            };

            return Add(link);
        }

        /// <summary>
        /// The dispatcher's delegate runs on its dispatcher, and the given id is passed back to its
        /// owner.
        /// </summary>
        public int Subscribe(DataEventDispatcher eventHandler, int id) => Subscribe(eventHandler.GetDelegate(), id);

        /// <summary>Subscribes the dispatcher's owner under client id 0.</summary>
        public int Subscribe(DataEventDispatcher eventHandler) => Subscribe(eventHandler, 0);

        private int Subscribe(Action<DataEventBase> action, DataEventDispatcher dispatcher)
        {
            EventLink link = new()
            {
                _delegate = dispatcher.GetDelegate(),
                _isEnabled = true,
                _action = action,
            };

            return Add(link);
        }

        public int Subscribe(Action<DataEventBase> action, ThreadKind dispatcherThread = ThreadKind.MainUI)
        {
            // MainUI uses the application's dispatcher; any other kind uses the dispatcher of the
            // thread that subscribes.
            var dispatcher = dispatcherThread == ThreadKind.MainUI ?
                System.Windows.Application.Current.Dispatcher : 
                System.Windows.Threading.Dispatcher.CurrentDispatcher;

            var dataEventDispatcher = new DataEventDispatcher(null, dispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            return Subscribe(action, dataEventDispatcher);
        }
        public void Unsubscribe(DataEventDispatcher eventHandler, int id)
        {
            bool haveLock = false;
            _lock.Enter(ref haveLock);
            foreach (var client in _clients)
            {
                // Only the first match is removed. The loop exits straight after the removal,
                // since changing the dictionary would break the enumeration.
                if (client.Value._id == id && client.Value._delegate == eventHandler.GetDelegate())
                {
                    _clients.Remove(client.Key);
                    break;
                }
            }
            _lock.Exit();
        }

        public void Unsubscribe(int key)
        {
            bool haveLock = false;
            _lock.Enter(ref haveLock);
            // An unknown key is ignored.
            _clients.Remove(key);
            _lock.Exit();
        }

        public void SetEnableLink(int key, bool enable)
        {
            bool haveLock = false;
            _lock.Enter(ref haveLock);
            if (_clients.TryGetValue(key, out var link))
            {
                link._isEnabled = enable;
            }
            _lock.Exit();
        }

        public virtual string GetValidatorDescription() => "";
        public virtual string GetValueDescription() => "";

        /// <summary>
        /// Add client and return a unique key for the subscription
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        private int Add(EventLink link)
        {
            int key;

            bool haveLock = false;
            _lock.Enter(ref haveLock);
            // Keys only increase and are never reused, so an old key cannot remove a newer
            // subscription.
            key = _key++;
            _clients.Add(key, link);
            _lock.Exit(false);
            return key;
        }

        public void Wait()
        {
            _clientsFinishedEvent?.Wait();
        }

        public bool HasFinished()
        {
            // No signal yet counts as finished.
            return _clientsFinishedEvent?.IsSet ?? true;
        }

        public void Wait(Action postAction)
        {
            // The dispatcher of the calling thread is captured here, so postAction runs back on
            // the caller's thread once the wait on a pool thread ends.
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Task.Run(() =>
            {
                Wait();
                dispatcher.BeginInvoke(postAction);
            });
        }

        public static void Wait(List<DataEventBase> dataEventList, Action postAction)
        {
            // The list is copied so that later changes by the caller do not affect the background
            // wait.
            var list = new List<DataEventBase>(dataEventList);
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Task.Run(() =>
            {
                foreach (var e in list)
                {
                    e.Wait();
                }
                dispatcher.BeginInvoke(postAction);
            });
        }

        public Task WaitAsync()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            return Task.Run(() =>
            {
                Wait();
            });
        }
        #endregion
    }

    /// <summary>
    /// Event data emitter class, when Data is changed, event subscribers are called.
    /// - Supports notifications to multiple subscribers
    /// - Emits notifications in parallel or sequentially depending one method of subscription
    /// - Owner can wait for subscriber handling to finish - eg. a update graphics to an overlay window
    /// - Subscription includes validation of data for min-max or other lists.
    /// </summary>
    /// <remarks>Unfortunately one notification can be received by multiple event objects
    /// and it cause problems with updating the UI, since parent objects receives the action for each child</remarks>
    /// <typeparam name="T"></typeparam>
    public class DataEvent<T> : DataEventBase
    {
        #region Type content

        public delegate bool IsEqual(T oldValue, T newValue);
        public delegate T Copy(T value);

        private IsEqual _isEqual;
        private Copy _copy;

      
        /// <summary>
        /// Pass the single value to pick the constructor that compares and copies through JSON.
        /// </summary>
        public enum UseSerializer
        {
            UseSerializerAsEqualAndCopy
        }

        private JsonSerializerOptions _jsonOptions = null;
        public  IDataEventValidator<T> _validator = null;
        private T _data;
        private T _default;

        #endregion
        #region Construct


        /// <summary>
        /// Use default isEqual() for built-in types, requires the copy()
        /// Use custom isEqual and copy() for customer defined types, that does not have a proper copy() constructor
        /// Collections, lists or other classes (not value types) are not supported, 
        /// if then simply use an empty copy constructor and isEqual(), always returning the new value assignment
        /// Otherwise JsonSerializer can be used (UseSerializerAsEqualAndCopy()) with the ability to specify any custom options for serializing
        /// </summary>
        /// <param name="initialValue"></param>
        public DataEvent(string name, T initialValue) : base(name)
        {
            InitializeDelegates(initialValue);
        }

        /// <summary>
        /// With no equality delegate, every assignment counts as a change and signals.
        /// </summary>
        public DataEvent(string name, T initialValue, IsEqual equalDelegate, Copy copyDelegate) : base(name)
        {
            if (equalDelegate is not null)
                _isEqual = equalDelegate;
            else
                // Make a user defined default IsEqual() delegate, which just allows assignment
                _isEqual  = new IsEqual( (T oldValue, T newValue) => { return false; });

            _copy = copyDelegate;
            // copyDelegate is called at once and must not be null.
            _data = _copy(initialValue);
            _default = _copy(initialValue);
        }

        /// <summary>
        /// Use Json <Serializer> to serialize in-comparison and copy the data
        /// </summary>
        /// <param name="initialValue"></param>
        /// <param name="jsonOptions"></param>
        public DataEvent(string name, T initialValue, UseSerializer useSerializer, JsonSerializerOptions? jsonOptions = null) : base(name)
        {
            _jsonOptions = jsonOptions;
            // Two values are equal when their JSON is equal, so only serialized members take part
            // in the comparison.
            _isEqual = new IsEqual( (T oldValue, T newValue) =>
            {
                string s1 = JsonSerializer.Serialize<T>(oldValue, _jsonOptions);
                string s2 = JsonSerializer.Serialize<T>(newValue, _jsonOptions);
                return s1.Equals(s2);
            });

            _copy = new Copy( (T value) =>
            {
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, _jsonOptions), _jsonOptions);
            });

            _data = _copy(initialValue);
            _default = _copy(initialValue);
        }

        public DataEvent(string name, T initialValue, T min, T max) : this(name, initialValue)
        {
            Validator = new DataEventValidatorMinMax<T>(min, max);
        }
        public DataEvent(string name, T initialValue, List<T> list) : this(name, initialValue)
        {
            Validator = new DataEventValidatorList<T>(list);
        }

        /// <summary>
        /// Good to update the valid list when it changes in some other event
        /// Give a simple  action to hook up dynamica update of the list
        /// Eg, combine with an updating list event: () => SomeDataEvent.Data.List
        /// or () => { a = SomeSetting.Value.Keys.ToList(); b = SomeOtherSetting.Value.Keys.ToList(); return a + b; } 
        /// or () => { return Enumerable.Range(1, MaxTopN).Select(x=>x).ToList() }; 
        /// or other dynamic set of combined settings 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="initialValue"></param>
        /// <param name="listSelectActionFunc"></param>
        public DataEvent(string name, T initialValue, Func<List<T>> listUpdateAction) : this(name, initialValue)
        {
            Validator = new DataEventValidatorUpdatingList<T>(listUpdateAction);
        }

        public DataEvent(string name, T initialValue, IEnumerable<T> list) : this(name, initialValue)
        {
            Validator = new DataEventValidatorList<T>(list);
        }


        private void InitializeDelegates(T initialValue)
        {
            // Test some built in types, only allows Value types for automatic isEqual()
            _isEqual = new IsEqual( (T oldValue, T newValue) => { return false; }); // Will assign any value

            // Copy constructors
            _copy = new Copy((T value) => 
            { 
                return value; 
            });

            // Use the built-in for these parent interfaces
            if(initialValue is IEquatable<T>)
            {
                _isEqual = new IsEqual( (T oldValue, T newValue) =>
                {
                    // A null new value counts as equal only to a null old value.
                    var equatable = newValue as IEquatable<T>;
                    if (equatable == null)
                    {
                        return oldValue == null;
                    }
                    // Call using parent value - works

                    return equatable.Equals(oldValue);
                });
            }
            else if (initialValue is IComparable<T>)
            {
                _isEqual = new IsEqual( (T oldValue, T newValue) =>
                {
                    var comparable = newValue as IComparable<T>;
                    // CompareTo is called on newValue, so a null new value throws; the setter
                    // catches this and leaves the data unchanged.
                    return comparable.CompareTo(oldValue) == 0;
                });
            }
            else if (initialValue is IList<T>)
            {
                _isEqual = new IsEqual( (T oldValue, T newValue) =>
                {
                    string s1 = JsonSerializer.Serialize<T>(oldValue,_jsonOptions);
                    string s2 = JsonSerializer.Serialize<T>(newValue,_jsonOptions);
                    return s1.Equals(s2);
                });

                _copy = new Copy((T value) =>
                {
                    return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, _jsonOptions), _jsonOptions);
                });
            }
            else if (initialValue is ICollection<T>)
            {
                // Collections that are not lists are rejected so a shared reference is never
                // stored by mistake.
                throw new NotSupportedException("Not supported for data events");
            }
            else if (initialValue is ValueType)
            {
                _isEqual = new IsEqual((T oldValue, T newValue) =>
                {
                    return newValue.Equals(oldValue);
                });
                _copy = new Copy((T value) =>
                {
                    return value;
                });
            }
            else
            {
                // Serializer as a default, simplifies customer implementations for simple data, 
                // but gives worse performance
                Logger.LogWarning("Create a DataEvent with unsupported IsEqual and Copy: {0} using Serializer", Name);

                _isEqual = new IsEqual( (T oldValue, T newValue) =>
                {
                    string s1 = JsonSerializer.Serialize<T>(oldValue, _jsonOptions);
                    string s2 = JsonSerializer.Serialize<T>(newValue, _jsonOptions);
                    return s1.Equals(s2);
                });

                _copy = new Copy( (T value) =>
                {
                    return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, _jsonOptions), _jsonOptions);
                });
            }

            _data = _copy(initialValue);
            _default = _copy(initialValue);
        }
        #endregion

        #region Public
        /// <summary>
        /// When set, setting Data signals the subscribers even when the value equals the stored one.
        /// </summary>
        public bool Force { get; set; }

        /// <summary>
        /// Get and set data for event, even if the same data is read as written.
        /// Setting the data, calls all subscribers if the data is different from existing
        /// </summary>
        public T Data
        {
            get
            {
                bool haveLock = false;
                _lock.Enter(ref haveLock);
                // Get returns a copy, so changing a returned reference type does not alter the
                // stored value.
                var data = _copy(_data);
                _lock.Exit(false);
                return data;
            }
            set
            {
                bool haveLock = false;
                _lock.Enter(ref haveLock);
                try
                {
                    // Equal values return without validation or signalling; only a real change is
                    // validated.
                    if (Force || !_isEqual(_data, value))
                    {
                        if (_validator?.IsValid(value) == false)
                        {
                            Logger.LogWarning("DataEvent: {0} set to illegal value: {1} (Validator)", Name, value.ToString());
                            _lock.Exit(false);
                            return;
                        }

                        _data = _copy(value);
                        // The lock is released before Signal because subscribers read Data from
                        // inside the same lock.
                        _lock.Exit(false);
                        haveLock = false;
                        if (EnableNotify)
                            Logger.LogInformation(string.Format("DataEvent: {0}={1}",Name, _data?.ToString()));
                        Signal();
                        return;
                    }
                    _lock.Exit(false);
                }
                catch
                {
                    // An exception from compare, copy or validate leaves the data unchanged and is
                    // swallowed.
                    if (haveLock)
                        _lock.Exit(false);
                }
            }
        }

        public T DefaultValue
        {
            get
            {
                bool haveLock = false;
                _lock.Enter(ref haveLock);
                var data = _copy(_default);
                _lock.Exit(false);
                return data;
            }
            set
            {
                bool haveLock = false;
                _lock.Enter(ref haveLock);
                try
                {
                    if (_validator?.IsValid(value) == false)
                    {
                        Logger.LogWarning("DataEvent: {0} default value set to illegal value: {1} (Validator)", Name, value.ToString());
                        _lock.Exit(false);
                        return;
                    }

                    _default = _copy(value);
                    _lock.Exit(false);
                }
                catch
                {
                    _lock.Exit(false);
                }
            }
        }

        /// <summary>
        /// Going through the Data setter means subscribers are told when the value returns to its
        /// default.
        /// </summary>
        public override void SetToDefault() => Data = _copy(_default);
        /// <summary>
        /// Unlike DefaultValue, this skips validation and locking.
        /// </summary>
        public void SetDefaultValue(T value) => _default = _copy(value);

        public override string GetValueDescription()
        {
            var builder = new StringBuilder(_data.GetType().Name);
            var type = _data.GetType();
            if (type.IsEnum)
            {
                builder.Append(": [");
                var values = Enum.GetValues(type);
                var typeToUse = Enum.GetUnderlyingType(type);
                foreach (var val in values)
                {
                    // Each member is listed as its underlying number and name, as "Color: [ 0:Red
                    // 1:Green ]".
                    builder.Append($" {Convert.ChangeType(val, typeToUse)}:{val.ToString()}");
                }
                builder.Append(" ]");
            }

            return builder.ToString();
        }
        public override string GetValidatorDescription()
        {
            if (Validator is null)
                return "";

            return Validator.ToString();
        }
        public override string ToString()
        {
            return _data.ToString();
        }
        public override string Serialize()
        {
            try
            {
                return JsonSerializer.Serialize(_data, _jsonOptions);
            }
            catch 
            {
                Logger.LogError("Unable to serialize {0}",typeof(T));
                return "";
            }
        }
        public override void Deserialize(string text)
        {
            try
            {
                // The same options are used as in Serialize, so the text round-trips.
                T? val = JsonSerializer.Deserialize<T>(text,_jsonOptions);
                Data = val;
            }
            catch
            {
                Logger.LogError("Unable to deserialize {0} from {1}",typeof(T), text);
            }
        }


        /// <summary>
        /// A validator that can be assigned to validate valid data
        /// Eg. by providing a min-max or a list of valid types
        /// Can be a new instance or reuse an existing validator (assigment copy)
        /// </summary>
        public IDataEventValidator<T> Validator 
        { 
            get => _validator;
            set 
            {_validator = value;
                // Assigning a validator the current value fails resets the value to the default;
                // the default itself is not checked again.
                if (_validator?.IsValid(Data) == false)
                {
                    SetToDefault();
                }
            }
        }

        #endregion

        #region Utility

        public static void CopyAllProperties<T1>(T1 source, T1 target)
        {
            try
            {
                Type type = typeof(T1);
                foreach (var prop in type.GetProperties())
                {
                    // Properties without a public setter throw, and that is reported as
                    // NotSupportedException.
                    type.GetProperty(prop.Name).SetValue(target, prop.GetValue(source, null), null);
                }

                foreach (var fld in type.GetFields())
                {
                    type.GetField(fld.Name).SetValue(target, fld.GetValue(source));
                }
            }
            catch(Exception)
            {
                // Give meaningful explan why the property data must be copyable
                throw new NotSupportedException("Type used in DataEvent cannot be copied");
            }
        }
        #endregion
    }
}
