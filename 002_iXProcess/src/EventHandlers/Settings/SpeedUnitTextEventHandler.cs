using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Localization;
using System;
using System.Windows.Threading;

namespace iXProcess.EventHandlers.Settings
{
    /// <summary>
    /// Speed counterpart of the distance unit handler. It works the same way except for the fixed
    /// output format in its converter.
    /// </summary>
    class SpeedUnitTextEventHandler : IDataEventHandler
    {
        #region Public

        /// <summary>
        /// Event, which gets raised when the unit was changed.
        /// </summary>
        public event Action? OnUnitChanged;

        #endregion

        #region Private

        DataEvent<SpeedUnit> _unitDataEvent;
        Action<string> _unitTextUpdateAction;

        #endregion

        #region Public

        /// <summary>
        /// The subscription is never removed in the shown code, so this handler lives as long as
        /// the data event does.
        /// </summary>
        public SpeedUnitTextEventHandler(DataEvent<SpeedUnit> unitDataEvent, Action<string> unitTextUpdateAction)
        {
            _unitDataEvent = unitDataEvent;
            _unitTextUpdateAction = unitTextUpdateAction;

            // The dispatcher is bound to the constructing thread, so updates are marshalled back
            // to that thread.
            DataEventDispatcher dispatcher = new(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            unitDataEvent.Subscribe(dispatcher);
            // Sets the label at construction, because the data event only reports later changes.
            UpdateUnitTextFromUnitDataEvent();
        }

        /// <summary>
        /// Gets called, when the unit was changed and updates the unit text.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="dataEvent"></param>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // The label is refreshed before subscribers are notified.
            UpdateUnitTextFromUnitDataEvent();
            if(OnUnitChanged != null) OnUnitChanged();
        }

        /// <summary>
        /// Returns a value converter, which converts UI values into underlying values and vice versa depending on the current unit in the passed data event.
        /// </summary>
        /// <param name="unitDataEvent"></param>
        /// <returns></returns>
        public static ValueConverter<double, double> CreateUnitConverter(DataEvent<SpeedUnit> unitDataEvent)
        {
            // Reads unitDataEvent.Data on every call, so the converter follows the current speed
            // unit.
            return new ValueConverter<double, double>
            {
                ToPresentation = (double stdValue) =>
                {
                    // Convert "standard" speed value to UI unit value.
                    double output = StandardToUiUnitConverter.GetSpeedInUnit(stdValue, unitDataEvent.Data);

                    // are we at the extremes of infinity? fix this because the JSON serializer does not handle it right
                    if (double.IsPositiveInfinity(output))
                    {
                        // Clamps infinities to finite limits so the value never reaches a
                        // serializer as infinity.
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
                    // Convert value from UI unit to "standard" speed value. This value gets saved to the data base or settings file.
                    return StandardToUiUnitConverter.GetSpeedInMeterPerSecond(uiValue, unitDataEvent.Data);
                },
                ToPresentationFromString = (string pValueString) =>
                {
                    // Culture-dependent parse that throws on invalid input. The value is taken as
                    // already in UI units.
                    return double.Parse(pValueString);
                },
                ToPresentationString = (double pValue, string format) =>
                {
                    // The format argument is ignored and speeds are always rounded to whole
                    // numbers, for example 12.6 becomes "13".
                    return string.Format("{0:0}", pValue);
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
            
            // The unit text doubles as the localization key.
            string unitText = StandardToUiUnitConverter.GetSpeedUnitText(_unitDataEvent.Data);
            string localizedUnitText = Strings.Lookup("Settings.Unit", unitText);
            _unitTextUpdateAction(localizedUnitText);
        }

        #endregion
    }
}
