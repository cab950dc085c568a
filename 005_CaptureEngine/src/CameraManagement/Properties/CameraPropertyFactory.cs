/*
 * Builds a typed wrapper for each camera property whose value type it recognizes, and keeps the
 * wrappers in a dictionary keyed by the integer property id. Callers never get a property
 * directly: Apply and ApplyForAll pass a visitor to one or all wrappers, and an unknown id is
 * reported back to the visitor through NotFound. Update and DetachProperty reach the mutable side
 * of a wrapper through MutableCameraPropertyAction. The constructor enumerates the camera at once,
 * so the camera must be usable when the factory is built. Disposal detaches every wrapper and
 * drops the camera reference.
 */
using System;
using System.Collections.Generic;
using CaptureEngine.Contract;
using CaptureEngine.InternalInterfaces;
using EngineUtils;
using GARTARO.CameraSdk;

namespace CaptureEngine.CameraManagement.Properties
{
    /// <summary>
    /// Implements both the read-only visitor interface and the mutable interface over one
    /// dictionary. Anything that changes the dictionary goes through DetachProperty or disposal.
    /// </summary>
    internal sealed class CameraPropertyFactory : Disposable, IMutableCameraPropertyFactory
    {
        /// <summary>
        /// Only the constructor, CreateProperties and disposal use this field. The setter lambdas
        /// capture the camera argument passed to the local Add functions instead.
        /// </summary>
        private Camera _camera;
        /// <summary>
        /// The 50 is only the starting capacity; the dictionary grows past it. Each key is the
        /// property id cast to int, so two specs with the same id would make Add throw during
        /// construction.
        /// </summary>
        private readonly Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> _properties = 
                    new Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>>(50);
        #region  ICameraPropertyFactory
        /// <summary>
        /// The dictionary is filled before the constructor returns, so an exception from the camera
        /// or a duplicate id escapes from the constructor and no factory is produced.
        /// </summary>
        public CameraPropertyFactory(Camera camera)
        {
            _camera = camera;
            CreateProperties();
        }
        /// <summary>
        /// The receiver is wrapped in TypedCameraPropertyAction&lt;T&gt; so that it sees the
        /// property as the type it asked for. Only KeyNotFoundException is turned into NotFound;
        /// any other exception raised during the visit reaches the caller.
        /// </summary>
        void ICameraPropertyFactory.Apply<T>(int id, ICameraPropertyFactoryDelegate<T> receiver)
        {
            var action = new TypedCameraPropertyAction<T>(receiver);
            try
            {
                // The indexer throws KeyNotFoundException for an absent id. This covers ids the
                // camera never reported, ids whose type had no case in CreateProperties, and ids
                // already removed by DetachProperty.
                _properties[id].Accept(action);
            }
            catch (KeyNotFoundException)
            {
                receiver.NotFound(id);
            }
        }

        /// <summary>
        /// Unlike the generic overload, this one catches every exception. An error raised while the
        /// receiver handles a property that does exist is therefore also reported to it as
        /// NotFound(id).
        /// </summary>
        void ICameraPropertyFactory.Apply(int id, ICameraPropertyAllTypesDelegate receiver)
        {
            try
            {
                _properties[id].Accept(receiver);
            }
            catch (Exception)
            {
                receiver.NotFound(id);
            }
        }

        /// <summary>
        /// Visits the wrappers in dictionary enumeration order. An empty dictionary, for example
        /// after disposal, makes no calls and never calls NotFound.
        /// </summary>
        void ICameraPropertyFactory.ApplyForAll(ICameraPropertyAllTypesDelegate receiver)
        {
            Foreach(receiver);
        }
        #endregion
        #region IMutableCameraPropertyFactory
        /// <summary>
        /// The spec's id is cast to int to match the dictionary key. The matching wrapper applies
        /// the spec to itself through its mutable interface.
        /// </summary>
        void IMutableCameraPropertyFactory.Update(PropertySpec spec)
        {
            var id = (int) spec.Id;
            try
            {
                _properties[id].Accept(new MutableCameraPropertyAction(p =>
                    p.Update(spec)));
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown with throw; so the caller still
                // gets the original exception and stack trace. An unknown id arrives here as
                // KeyNotFoundException.
                Logger.LogError(ex, $"Can't update property with id {id}.");
                throw;
            }
        }

        /// <summary>
        /// The wrapper is detached before it is removed. If the detach throws, Remove is never
        /// reached and the entry stays in the dictionary.
        /// </summary>
        void IMutableCameraPropertyFactory.DetachProperty(int id)
        {
            try
            {
                _properties[id].Accept(new MutableCameraPropertyAction(p => p.DetachFromCamera()));
                // Once the entry is removed, Apply for this id answers NotFound and ApplyForAll
                // skips it.
                _properties.Remove(id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Can't remove(detach) property with id {id}.");
                throw;
            }
        }
        #endregion IMutableCameraPropertyFactory

        #region Disposable

        /// <summary>
        /// Dispose managed resources
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Every wrapper is detached while the dictionary still holds it. Clearing first would
            // leave nothing to visit.
            Foreach(new MutableCameraPropertyAction(p => p.DetachFromCamera()));
            // The setter lambdas still hold the camera they captured at creation, because they
            // close over the method argument and not this field.
            _camera = null;
            _properties.Clear();
        }

        /// <summary>
        /// Dispose unmanaged resources
        /// </summary>
        protected override void DisposeUnmanagedResources()
        {}
        #endregion

        /// <summary>
        /// Dictionary enumeration throws InvalidOperationException if the dictionary changes during
        /// the loop. A receiver passed here must not cause DetachProperty or any other add or
        /// remove on _properties.
        /// </summary>
        private void Foreach(ICameraPropertyAllTypesDelegate receiver)
        {
            foreach (var entry in _properties)
            {
                entry.Value.Accept(receiver);
            }
        }

        /// <summary>
        /// A debug visitor. For each property it logs the id, the generic argument type name, the
        /// name, the enabled and read-only flags, and the current value as raw text and as
        /// presentation text.
        /// </summary>
        private class DumpProperties : GenericCameraPropertyAction
        {
            #region GenericCameraPropertyAction
            protected override void Invoke<T>(ICameraProperty<T> property)
            {
                Logger.LogDebug($"Property {property.PropertyId}: Type ICameraProperty<{typeof(T).Name}> Name {property.PropertyName}, Enabled {property.IsEnabled}, Read-Only {property.IsReadOnly}");
                Logger.LogDebug($"Value: {property.Value.Raw} ({property.Value.PresentationString})");
            }

            /// <summary>
            /// Selectable properties log their current raw value and then the count of allowed
            /// values, followed by each option's raw and presentation form.
            /// </summary>
            protected override void Invoke<T>(ISelectableCameraProperty<T> property)
            {
                Logger.LogDebug($"Selectable Property {property.PropertyId}: Type ISelectableCameraProperty<{typeof(T).Name}> Name {property.PropertyName}, Enabled {property.IsEnabled}, Read-Only {property.IsReadOnly}");
                Logger.LogDebug($"Value: {property.Value.Raw}");
                Logger.LogDebug($"Values  [{property.Values.Count}]:");
                foreach(var v in property.Values)
                {
                    Logger.LogDebug($" {v.Raw} - {v.PresentationString}");
                }
            }
            #endregion
        }

        /// <summary>
        /// Adapts an untyped Action&lt;IMutableCameraProperty&gt; to the generic visitor. The same
        /// lambda, such as Update or DetachFromCamera, can then run on a wrapper of any value type.
        /// </summary>
        private class MutableCameraPropertyAction : GenericCameraPropertyAction
        {
            private readonly Action<IMutableCameraProperty> _action;
            public MutableCameraPropertyAction(Action<IMutableCameraProperty> action)
            {
                _action = action;
            }

            protected override void Invoke<T>(ICameraProperty<T> property)
            {
                // The as cast yields null when the property does not implement the mutable
                // interface for its T. In that case the action is called with null.
                _action((property as IMutableCameraProperty<T>));
            }

            protected override void Invoke<T>(ISelectableCameraProperty<T> property)
            {
                _action((property as IMutableSelectableCameraProperty<T>));
            }
        }

        #region property factory
        /// <summary>
        /// Static converters that match the read lambdas used in CreateProperties, one for each
        /// value kind. The casts on PropertyValue are conversions defined by that type.
        /// </summary>
        internal static bool ConvertToBool(PropertyValue v) => (bool)v;
        internal static int ConvertValueInt32(PropertyValue v) => (int)v;
        internal static uint ConvertValueUInt32(PropertyValue v) => (uint)v;
        /// <summary>
        /// IntValue is nullable, so .Value throws InvalidOperationException when the camera value
        /// carries no integer.
        /// </summary>
        internal static long ConvertValueInt64(PropertyValue v) => v.IntValue.Value;
        /// <summary>
        /// A missing integer reads as 0. In an unchecked context a negative long wraps, so -1
        /// becomes 18446744073709551615.
        /// </summary>
        internal static ulong ConvertValueUInt64(PropertyValue v) => (ulong)v.IntValue.GetValueOrDefault();
        internal static double ConvertToDouble(PropertyValue v) => (double)(double)v;
        internal static string ConvertToString(PropertyValue v) => v.StringValue;
        internal static ValuePoint ConvertToPoint(PropertyValue v) => v.PointValue;
        internal static ValueArea ConvertToArea(PropertyValue v) => v.AreaValue;
        internal static ValueAreaFloat ConvertToAreaFloat(PropertyValue v) => v.AreaFloatValue;
        internal static ValueRect ConvertToRect(PropertyValue v) => v.RectValue;
        internal static ValueColorFloat ConvertToColor(PropertyValue v) => v.ColorValue;
        internal static ValueRange ConvertToRange(PropertyValue v) => v.RangeValue;
        internal static ValueRangeFloat ConvertToRangeFloat(PropertyValue v) => v.RangeFloatValue;
        #endregion
        /// <summary>
        /// A spec with a non-null ValueMapper is wrapped as a selectable property. Otherwise it
        /// gets a plain property.
        /// </summary>
        private static bool IsSelectable(PropertySpec spec) => spec.ValueMapper != null;
        /// <summary>
        /// Each local Add function below pairs a reader, from PropertyValue to T, with a writer,
        /// from T to camera.SetProperty. Every writer builds a new PropertyValue tagged with the
        /// type the spec reported.
        /// </summary>
        private void CreateProperties()
        {
            // The writer sends the integer 1 for true and 0 for false, so setting true calls
            // SetProperty with IntValue = 1 under the spec's type.
            void AddPropertyBool(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int)spec.Id, 
                        new SelectableCameraProperty<bool>(spec, 
                            v => (bool)v, 
                            b => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = b == true ? 1 : 0 })));
                    return;
                }
                _properties.Add((int)spec.Id,
                    new CameraProperty<bool>(spec, 
                        v => (bool)v, 
                        b => camera.SetProperty(spec.Id, new PropertyValue(propertyType){ IntValue = b==true?1:0})));
            }
            // The int value goes straight into IntValue and is read back through the PropertyValue
            // conversion to int.
            void AddPropertyInt(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<int>(spec, 
                            v => (int)v, 
                            i => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = i})));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<int>(spec, 
                        v => (int)v,
                        i => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = i })));
            }
            // A uint fits in IntValue without a cast. Reading uses the PropertyValue conversion to
            // uint.
            void AddPropertyUint(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id, 
                        new SelectableCameraProperty<uint>(spec,
                                v => (uint)v, 
                                ui=> camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = ui })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<uint>(spec, 
                            v => (uint) v,
                            ui => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = ui })));
            }
            // Used for both Int64 and Enum. The reader takes IntValue.Value, so a value without an
            // integer throws on read.
            void AddPropertyLong(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int)spec.Id, 
                        new SelectableCameraProperty<long>(spec, 
                                v=>v.IntValue.Value, 
                                l=>camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = l })));
                    return;
                }
                _properties.Add((int)spec.Id,
                    new CameraProperty<long>(spec, 
                        v => v.IntValue.Value,
                        l => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = l })));
            }
            // Used for both UInt64 and Flags. The writer casts to long and the reader casts back,
            // which keeps all 64 bits in an unchecked context. For example, 18446744073709551615
            // is written as -1 and read back as 18446744073709551615. A missing integer reads as
            // 0.
            void AddPropertyUlong(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id, 
                        new SelectableCameraProperty<ulong>(spec, 
                        v => (ulong) v.IntValue.GetValueOrDefault(),
                        i => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = (long)i })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<ulong>(spec,
                        v => (ulong) v.IntValue.GetValueOrDefault(),
                        i => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { IntValue = (long)i })));
            }
            // Doubles are written through FloatValue. Reading uses the PropertyValue conversion to
            // double.
            void AddPropertyDouble(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<double>(spec,
                        v => (double) v,
                        f => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { FloatValue = f })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<double>(spec, 
                        v => (double)v,
                        f => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { FloatValue = f })));
            }
            // Strings are read from and written to StringValue unchanged.
            void AddPropertyString(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<string>(spec,
                        v => v.StringValue,
                        s=> camera.SetProperty(spec.Id, new PropertyValue(propertyType) { StringValue = s })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<string>(spec,
                        v => v.StringValue,
                        s => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { StringValue = s })));
            }
            // The writer wraps the point in a new PropertyValue of the spec's type. The structured
            // kinds that follow use the same pattern, each with its own field.
            void AddPropertyPoint(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<ValuePoint>(spec,
                            v => v.PointValue,
                            p => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { PointValue = p })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<ValuePoint>(spec,
                        v => v.PointValue,
                        p => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { PointValue = p })));
            }
            // Integer areas use AreaValue in both directions. Floating-point areas are handled
            // separately in AddPropertyAreaFloat.
            void AddPropertyArea(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<ValueArea>(spec,
                                v => v.AreaValue,
                                a => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { AreaValue = a })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<ValueArea>(spec, 
                        v=> v.AreaValue,
                        a => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { AreaValue = a })));
            }
            // The reader and writer both use AreaFloatValue.
            void AddPropertyAreaFloat(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<ValueAreaFloat>(spec,
                                v => v.AreaFloatValue,
                                a => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { AreaFloatValue = a })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<ValueAreaFloat>(spec, 
                            v => v.AreaFloatValue,
                            a => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { AreaFloatValue = a })));
            }
            // The reader and writer both use RectValue.
            void AddPropertyRect(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int)spec.Id,
                        new SelectableCameraProperty<ValueRect>(spec,
                            v => v.RectValue,
                            r => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { RectValue = r })));
                    return;
                }
                _properties.Add((int)spec.Id,
                    new CameraProperty<ValueRect>(spec,
                        v => v.RectValue,
                        r => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { RectValue = r })));
            }
            // Used for both ColorInt and ColorFloat. Both are exposed as ValueColorFloat through
            // ColorValue, but writes keep the spec's own type tag.
            void AddPropertyAreaColor(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int) spec.Id,
                        new SelectableCameraProperty<ValueColorFloat>(spec,
                                 v => v.ColorValue,
                                 c => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { ColorValue = c })));
                    return;
                }
                _properties.Add((int) spec.Id,
                    new CameraProperty<ValueColorFloat>(spec,
                        v => v.ColorValue,
                        c => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { ColorValue = c })));
            }
            // The reader and writer both use RangeValue.
            void AddPropertyRange(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int)spec.Id,
                        new SelectableCameraProperty<ValueRange>(spec,
                                v => v.RangeValue,
                                r => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { RangeValue = r })));
                    return;
                }
                _properties.Add((int)spec.Id,
                    new CameraProperty<ValueRange>(spec,
                        v => v.RangeValue,
                        r => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { RangeValue = r })));
            }
            // The reader and writer both use RangeFloatValue.
            void AddPropertyRangeFloat(PropertySpec spec, Camera camera)
            {
                var propertyType = spec.Value.Type;
                if (IsSelectable(spec))
                {
                    _properties.Add((int)spec.Id,
                        new SelectableCameraProperty<ValueRangeFloat>(spec,
                                v => v.RangeFloatValue,
                                r => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { RangeFloatValue = r })));
                    return;
                }
                _properties.Add((int)spec.Id,
                    new CameraProperty<ValueRangeFloat>(spec,
                        v => v.RangeFloatValue,
                        r => camera.SetProperty(spec.Id, new PropertyValue(propertyType) { RangeFloatValue = r })));
            }
            // The rebuild always starts from an empty dictionary.
            _properties.Clear();
            // buffSeparate8B is written to the camera before any property id is listed or any spec
            // is read.
            var buffSeparate8B = new PropertyValue(PropertyType.UInt32) {IntValue = 1};
            _camera.SetProperty(1027297u, buffSeparate8B);
            // create properties
            foreach (var propertyId in _camera.GetAllPropertyIds())
            {
                // Each spec is fetched once here, and its id, type and ValueMapper decide the key
                // and wrapper class for this property.
                var propertySpec = _camera.GetPropertySpec(propertyId);
                // A type with no case below is skipped without an error. No wrapper is added, and
                // later lookups of that id answer NotFound.
                switch (propertySpec.Value.Type)
                {
                    case PropertyType.Bool:
                        AddPropertyBool(propertySpec, _camera);
                        break;
                    case PropertyType.Int32:
                        AddPropertyInt(propertySpec, _camera);
                        break;
                    case PropertyType.UInt32:
                        AddPropertyUint(propertySpec, _camera);
                        break;
                    // Enum shares the long wrapper with Int64, but its writer still tags values as
                    // Enum.
                    case PropertyType.Int64:
                    case PropertyType.Enum:
                        AddPropertyLong(propertySpec, _camera);
                        break;
                    // Flags shares the ulong wrapper with UInt64, including the long round-trip on
                    // writes.
                    case PropertyType.UInt64:
                    case PropertyType.Flags:
                        AddPropertyUlong(propertySpec, _camera);
                        break;
                    case PropertyType.Double:
                        AddPropertyDouble(propertySpec, _camera);
                        break;
                    case PropertyType.String:
                        AddPropertyString(propertySpec, _camera);
                        break;
                    case PropertyType.Point:
                        AddPropertyPoint(propertySpec, _camera);
                        break;
                    case PropertyType.Area:
                        AddPropertyArea(propertySpec, _camera);
                        break;
                    case PropertyType.AreaFloat:
                        AddPropertyAreaFloat(propertySpec, _camera);
                        break;
                    case PropertyType.Rect:
                        AddPropertyRect(propertySpec, _camera);
                        break;
                    // Both color kinds go to the same function, so an integer color is exposed as
                    // ValueColorFloat.
                    case PropertyType.ColorInt:
                    case PropertyType.ColorFloat:
                        AddPropertyAreaColor(propertySpec, _camera);
                        break;
                    case PropertyType.Range:
                        AddPropertyRange(propertySpec, _camera);
                        break;
                    case PropertyType.RangeFloat:
                        AddPropertyRangeFloat(propertySpec, _camera);
                        break;
                }
            }
        }

    }
}
