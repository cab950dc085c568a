/*
 * Holds two inspector display toggles, clip mask (off by default) and large image (on by default),
 * and republishes each property change as OptionsChangedEvent with the property name. Forwarding
 * starts only once Initialize subscribes to the object's own PropertyChanged, so changes made
 * before that call reach no listener.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    // Manage view options.
    internal class InspectorOptions : PropertyChangedBase, IDataEventHandler
    {
        private enum EventId
        {
            kEnableMidTones,
        }

        public event Action<string> OptionsChangedEvent;

        ColorBalancingEventGroup _colorBalancingEventGroup;
        bool _showClipMask = false;
        bool _showLargeImage = true;


        public InspectorOptions(ColorBalancingEventGroup colorBalancingEventGroup)
        {
            _colorBalancingEventGroup = colorBalancingEventGroup;
        }

        public void Initialize()
        {
            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            OptionsChangedEvent?.Invoke(e.PropertyName);
        }

        public bool ShowClipMask
        {
            get => _showClipMask;
            // Set raises PropertyChanged, and so OptionsChangedEvent, only when the value actually
            // changes.
            set => Set(ref _showClipMask, value);
        }

        public bool ShowLargeImage
        {
            get => _showLargeImage;
            set => Set(ref _showLargeImage, value);
        }

        /// <summary>
        /// Received data events are not acted on.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
        }
    }
}
