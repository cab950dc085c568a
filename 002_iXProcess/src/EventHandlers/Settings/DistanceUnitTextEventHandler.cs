using DalveRix.DataEvents;
using DalveRix.Localization;
using System;
using System.Windows.Threading;
using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.Utils;

namespace iXProcess.EventHandlers.Settings
{
    /// <summary>
    /// Keeps the unit label text in step with the distance unit data event and hands it to the
    /// caller through the update action.
    /// </summary>
    class DistanceUnitTextEventHandler : IDataEventHandler
    {
        #region Public

        /// <summary>
        /// Event, which gets raised when the unit was changed.
        /// </summary>
        public event Action? OnUnitChanged;

        #endregion

        #region Private

        DataEvent<DistanceUnit> _unitDataEvent;
        Action<string> _unitTextUpdateAction;

        #endregion

        #region Public

        /// <summary>
        /// The handler subscribes itself for its whole lifetime. The shown code has no unsubscribe,
        /// so the data event keeps this handler and the update action alive.
        /// </summary>
        public DistanceUnitTextEventHandler(DataEvent<DistanceUnit> unitDataEvent, Action<string> unitTextUpdateAction)
        {
            _unitDataEvent = unitDataEvent;
            _unitTextUpdateAction = unitTextUpdateAction;

            // The dispatcher is captured on the constructing thread, so this object has to be
            // built on the UI thread when the update action touches UI elements.
            DataEventDispatcher dispatcher = new(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            
            unitDataEvent.Subscribe(dispatcher);
            // Sets the label once at construction, because no data event fires until the unit
            // actually changes.
            UpdateUnitTextFromUnitDataEvent();
        }

        /// <summary>
        /// Gets called, when the unit was changed and updates the unit text.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="dataEvent"></param>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // The text is updated before OnUnitChanged is raised, so listeners already see the new
            // label.
            UpdateUnitTextFromUnitDataEvent();
            if(OnUnitChanged != null) OnUnitChanged();
        }

        /// <summary>
        /// Returns a value converter, which converts UI values into underlying values and vice versa depending on the current unit in the passed data event.
        /// </summary>
        /// <param name="unitDataEvent"></param>
        /// <returns></returns>
        public static ValueConverter<double, double> CreateUnitConverter(DataEvent<DistanceUnit> unitDataEvent)
        {
            // Every lambda reads unitDataEvent.Data each time it runs, so a converter made once
            // follows later unit changes without being rebuilt.
            return new ValueConverter<double, double>
            {
                ToPresentation = (double stdValue) =>
                {
                    // Convert "standard" distance value to UI unit value.
                    double output = StandardToUiUnitConverter.GetDistance(stdValue, unitDataEvent.Data);

                    // are we at the extremes of infinity? fix this because the JSON serializer does not handle it right
                    if (double.IsPositiveInfinity(output))
                    {
                        // Infinities are clamped to the largest finite double. Any value shown or
                        // stored from here is therefore finite, never infinity.
                        output = double.MaxValue;
                    }
                    if (double.IsNegativeInfinity(output))
                    {
                        output = double.MinValue;
                    }

                    return output;
                },
                ToUnderlying = (double uiValue) =>
                {
                    // Convert value from UI unit to "standard" distance value. This value gets saved to the data base or settings file.
                    return StandardToUiUnitConverter.GetDistanceInMeter(uiValue, unitDataEvent.Data);
                },
                ToPresentationFromString = (string pValueString) =>
                {
                    // Parses with the current culture and throws on empty or malformed text. The
                    // result is taken as already being in UI units, so no conversion is applied.
                    return double.Parse(pValueString);
                },
                ToPresentationString = (double pValue, string format) =>
                {
                    // The caller's format string is used as is, for example "{0:0.00}" turns
                    // 12.345 into "12.35".
                    return string.Format(format, pValue);
                }
            };
        }

        #endregion

        #region Private

        /// <summary>
        /// Updates the unit text from the current unit data event.
        /// </summary>
        private void UpdateUnitTextFromUnitDataEvent()
        {
            // The unit text acts as the lookup key in the "Settings.Unit" localization section.
            string unitText = StandardToUiUnitConverter.GetDistanceUnitText(_unitDataEvent.Data);
            string localizedUnitText = Strings.Lookup("Settings.Unit", unitText);
            _unitTextUpdateAction(localizedUnitText);
        }

        #endregion
    }
}
