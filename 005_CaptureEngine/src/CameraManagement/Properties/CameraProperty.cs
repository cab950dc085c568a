/*
 * Wraps camera SDK property specs as observable properties that raise PropertyChanged when their
 * state changes. The base class tracks enabled and read-only flags taken from each PropertySpec.
 * CameraProperty<T> adds a single converted value and an optional range, and
 * SelectableCameraProperty<T> adds a list of allowed values with a current index. Each generic
 * class converts SDK values through a reader delegate and sends new values through a writer
 * delegate. Writes leave local state unchanged, which changes only when Update receives a fresh
 * spec; DetachFromCamera swaps both delegates so the property still answers but no longer reaches
 * the camera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using EngineUtils;

namespace CaptureEngine.CameraManagement.Properties
{
    using P1.CameraSdk;

    using Contract;
    using InternalInterfaces;
    using CSdkValue = P1.CameraSdk.PropertyValue;

    internal class CameraProperty : ICameraProperty, INotifyPropertyChanged
    {
        private bool _isEnabled;
        private bool _isReadOnly;

        public int PropertyId { get; }
        public string PropertyName { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set
            {
                // Assigning an equal value is ignored, so no PropertyChanged is raised for it; the
                // other setters follow the same rule.
                if (_isEnabled.Equals(value)) return;
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            private set
            {
                if (_isReadOnly.Equals(value)) return;
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        protected CameraProperty(PropertySpec spec)
        {
            PropertyId = (int) spec.Id;
            PropertyName = spec.Name;
            UpdateFromSpec(spec);
        }

        protected void UpdateFromSpec(PropertySpec spec)
        {
            IsEnabled = spec.Enabled;
            // A disabled property is always reported read-only, even if the spec marks it
            // writable.
            IsReadOnly = spec.ReadOnly || !IsEnabled;
        }

        /// <summary>
        /// Used on detach. It raises PropertyChanged only for the flags that actually change.
        /// </summary>
        protected void ForceDisable()
        {
            IsEnabled = false;
            IsReadOnly = true;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Exceptions thrown by subscribers are logged and swallowed, so a failing handler
            // cannot interrupt an update in progress.
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (System.Exception e)
            {                
                Logger.LogInformation("Received exception: " + e.ToString() + " - probably OK");
            }

        }        
    }

    internal sealed class CameraProperty<T> : CameraProperty, IMutableCameraProperty<T>
    {
        private Func<CSdkValue, T> _reader;
        private Action<T> _writer;
        private PropertyRange<T> _range;
        private NamedValue<T> _value;

        /// <summary>
        /// The delegates are assigned before the constructor calls Update through the explicit
        /// interface, because Update uses the reader to fill Value and Range from the initial spec.
        /// </summary>
        public CameraProperty(PropertySpec spec, Func<CSdkValue, T> valueReader, Action<T> valueWriter) : base(spec)
        {
            _reader = valueReader;
            _writer = valueWriter;
            ((IMutableCameraProperty)this).Update(spec);
        }

        public PropertyRange<T> Range
        {
            get => _range;
            private set
            {
                if (_range.Equals(value)) return;
                _range = value;
                OnPropertyChanged();
            }
        }

        public NamedValue<T> Value
        {
            get => _value;
            private set
            {
                if (_value.Equals(value)) return;
                _value = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Only forwards to the writer. Value stays as it was until a later Update brings the new
        /// spec.
        /// </summary>
        public void SetValue(T value)
        {
            _writer(value);
        }

        void EngineUtils.ICanBeVisited<Contract.ICameraPropertyFactoryDelegate<T>>.Accept(Contract.ICameraPropertyFactoryDelegate<T> visitor) {
            visitor.Perform(this);
        }

        void IMutableCameraProperty.Update(PropertySpec spec) {
            UpdateFromSpec(spec);
            Value =  new NamedValue<T>(_reader(spec.Value), spec.Value.PresentationString);
            // When the spec has no range, Range is reset to its default.
            Range = (spec.Range != null)
                ? new PropertyRange<T>(spec.Range.Has, _reader(spec.Range.Min), _reader(spec.Range.Max))
                : default(PropertyRange<T>);
        }

        void IMutableCameraProperty.DetachFromCamera() {                        
            ForceDisable();
            // After detach, Update keeps the last raw value but still takes the new presentation
            // string from the spec.
            _reader = ignoredValue => _value.Raw; // returns last known value
            _writer = ignoredValue => { }; ; // ignores set requests
        }
    }

    internal sealed class SelectableCameraProperty<T> : CameraProperty, IMutableSelectableCameraProperty<T>
    {
        private Func<CSdkValue, T> _reader;
        private Action<T> _writer;
        private List<NamedValue<T>> _values;
        private int _currentIndex;


        public SelectableCameraProperty(PropertySpec spec, Func<CSdkValue, T> valueReader, Action<T> valueWriter) : base(spec)
        {
            _reader = valueReader;
            _writer = valueWriter;
            _values = new List<NamedValue<T>>();
            Update(spec);
        }

        public IReadOnlyList<NamedValue<T>> Values => _values;

        /// <summary>
        /// Throws while Values is empty, which happens when the spec lists no values.
        /// </summary>
        public NamedValue<T> Value => Values[CurrentIndex];

        public int CurrentIndex
        {
            get => _currentIndex;
            private set
            {
                if (_currentIndex == value) return;
                _currentIndex = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Checks the index against the current list and writes the raw value. CurrentIndex changes
        /// only when Update later reports the new spec value.
        /// </summary>
        public void Select(int index)
        {
            if (index < 0 || index >= Values.Count) {
                throw new IndexOutOfRangeException($"Property {PropertyName}: index {index} is out of [0,{Values.Count})");                            
            }
            _writer(_values[index].Raw);
        }

        public void SelectValue(T value)
        {
            // Picks the first entry whose Raw equals the value. A value not in the list throws
            // instead of being written.
            var idx = _values.FindIndex(v => v.Raw.Equals(value));
            if (idx < 0) {
                throw new IndexOutOfRangeException($"Property {PropertyName}: {value} can't be selected.");
            }
            Select(idx);
        }

        public void Update(PropertySpec spec) {
            UpdateFromSpec(spec);

            var specMapper = spec.ValueMapper;

            var idx = 0;
            // idx advances inside the lambda, so Any compares entry by entry and stops at the
            // first mismatch. A different length or any mismatch rebuilds the list; otherwise only
            // the current index is refreshed.
            if (specMapper.Length != _values.Count || specMapper.Any(value => idx >= Values.Count || !value.Equals(Values[idx++].Raw)))
            {
                var newCurrentIndex = 0;
                _values = new List<NamedValue<T>>(specMapper.Length);
                foreach (var value in specMapper) {
                    var convertedValue = _reader(value);
                    _values.Add(new NamedValue<T>(convertedValue, value.PresentationString));
                    // If the spec value appears more than once, the last match becomes current.
                    // With no match the index is 0.
                    if (value.Equals(spec.Value)) {
                        newCurrentIndex = _values.Count - 1;
                    }
                }

                CurrentIndex = newCurrentIndex;

                // Raised explicitly because the CurrentIndex setter stays silent when the index is
                // unchanged, yet the list itself is new.
                OnPropertyChanged(nameof(Values));
                OnPropertyChanged(nameof(Value));
            }
            else {
                var convertedValue = _reader(spec.Value);
                // Scanning downward makes the lowest matching index win: with values [A, B, A] and
                // current value A, the index ends at 0. With no match, CurrentIndex keeps its old
                // value.
                for (var i = _values.Count - 1; i >= 0; --i) {
                    if (_values[i].Raw.Equals(convertedValue))
                        CurrentIndex = i;
                }
            }
        }

        public void DetachFromCamera() {                        
            ForceDisable();
            // After detach, a rebuild in Update converts every listed value to default(T).
            _reader = ignoredValue => default(T);
            _writer = ignoredValue => { }; ;
        }

        void EngineUtils.ICanBeVisited<Contract.ICameraPropertyFactoryDelegate<T>>.Accept(Contract.ICameraPropertyFactoryDelegate<T> visitor) {
            visitor.Perform(this);
        }
    }
}
