/*
 * Drives an attitude check panel that compares every logged image of the working set against
 * adjustable tolerances for pitch, roll, yaw, altitude, sun angle, ground speed and footprint GSD.
 * The constructor builds a three-section settings tree whose data objects write straight into the
 * position event group, and routes project, position and unit events through one dispatcher into
 * HandleDataEvent, which tells them apart by the integer EventId. When a project loads, the
 * tolerances are first set from the working-set project limits and then overridden by any flagged
 * required limits, and only afterwards are the tolerance values subscribed.
 * UpdateSelectionToolList is a quick counting pass that is skipped when the filter is unchanged,
 * while Calculate rebuilds PositionList with the per-image reasons and flags the images.
 * SetApproveForAll then acts on the listed positions.
 */
using iXProcess.EventHandlers.Settings;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using VelvaTo.FlightManagement.Helpers;
using DalveRix.DataEvents;
using DalveRix.DataObjects;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using iXProcess.UiSettings.ReadOnly;
using iXProcess.Utils;

namespace iXProcess.UiInfo.UiPositionInfo
{
    /// <summary>
    /// View model of the attitude tab: it owns the settings tree, the list of out-of-tolerance
    /// positions and the summary text, and it reacts to data events through IDataEventHandler.
    /// </summary>
    internal class UiPositionInfoViewModel : ClosableViewModel, IDataEventHandler, ITabViewModel
    {
        #region DataItem Id

        /// <summary>
        /// Each value is passed as the client id in a Subscribe call and cast back in
        /// HandleDataEvent, so one handler can serve many events. Several sources can share an id,
        /// as kApply does for ShowAllCameras, ShowOnlyApproval and ApplySelection.
        /// </summary>
        private enum EventId
        {
            kIsProjectLoaded,
            kWorkingSetUpdatedEvent,
            kLimitsUpdatedEvent,
            kApproveAll,
            kApproveNone,
            kResetTolerances,
            kResetTolerancesToProjectLimits,
            kResetTolerancesToRequiredLimits,
            kCalculate,
            kMinAltitude,
            kMaxAltitude,
            kAltitudeUnit,
            kSpeedUnit,
            kMinFootprintGsd,
            kMaxFootprintGsd,
            kGsdUnit,
            kApply,
            kShowAllCameras,
            kImagesLoadedEvent,
        };

        #endregion

        #region Fields

        /// <summary>
        /// Read-only rows of the "Working Set" group. UpdateWorkingSetLimits fills them from the
        /// project manager's working-set limits, converted to the current UI units, and they hold 0
        /// until then.
        /// </summary>
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMaxPitch;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMaxRoll;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMaxYaw;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMinAltitude;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMaxAltitude;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMinSunAngle;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMaxSpeed;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMinGsd;
        private SettingsReadOnlyValueViewModel<double> _projectWorkingMaxGsd;
        /// <summary>
        /// Given the WPF dispatcher of the constructing thread at Normal priority. Every
        /// subscription in this class passes this one instance, which is how events reach
        /// HandleDataEvent.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;

        private ProjectManager _projectManager;
        private ProjectEventGroup _projectEventGroup;
        private PositionEventGroup _positionEventGroup;
        private UiConfigurationEventGroup _uiConfigurationEventGroup;
        private ImageSelection _imageSelection;
        /// <summary>
        /// Bind the setting widgets to the tolerance values of the position event group. The ranges
        /// set in the constructor are replaced by ResetTolerancesToProjectLimits once a project or
        /// its images load.
        /// </summary>
        private NumericDataObject<double> _pitchDataObject;
        private NumericDataObject<double> _rollDataObject;
        private NumericDataObject<double> _yawDataObject;
        private NumericDataObject<double> _minAltitudeDataObject;
        private NumericDataObject<double> _maxAltitudeDataObject;
        private NumericDataObject<double> _minSunAngleDataObject;
        private NumericDataObject<double> _maxSpeedDataObject;
        private NumericDataObject<double> _minGsdDataObject;
        private NumericDataObject<double> _maxGsdDataObject;
        /// <summary>
        /// Triggers that only this class holds. The Approve and Clear buttons fire them, and
        /// HandleDataEvent turns them into SetApproveForAll(true) or SetApproveForAll(false).
        /// </summary>
        private TriggerEvent _approveAllTrigger = new TriggerEvent("ApproveAllPositions");
        private TriggerEvent _approveNoneTrigger = new TriggerEvent("ApproveClearAllPositions");

        // settings values with unit conversion
        private DistanceUnit _altitudeUnit;
        /// <summary>
        /// Cached copies of the UI unit settings. They are refreshed on the unit events and are
        /// used only to convert values for display, never for the tolerance comparisons.
        /// </summary>
        private DistanceUnit _gsdUnit;
        private SpeedUnit _speedUnit;

        /// <summary>
        /// Backing field of Info, the one-line summary written by Calculate and
        /// UpdateSelectionToolList.
        /// </summary>
        private string _info = "";
        /// <summary>
        /// Filter used by the last full pass of UpdateSelectionToolList. It is null until the first
        /// call, and Filter.Equals returns false for null, so the first call always walks the
        /// images.
        /// </summary>
        private Filter? _lastFilter;
        /// <summary>
        /// Unique ids of the images that the last UpdateSelectionToolList pass found outside the
        /// filter and present in WorkingSet.Images.
        /// </summary>
        private List<string> _selectionToolImageList = new();
        /// <summary>
        /// How many images in that pass broke a flagged required limit and so need approval.
        /// </summary>
        private int _noOfImagesOutsideRequired;

        /// <summary>
        /// Sum of the section heights plus a 5-unit margin, recomputed by UpdateHeight before each
        /// sizing decision.
        /// </summary>
        private double _height;
        /// <summary>
        /// ActualHeight of the hosting Grid, captured on load and on every size change.
        /// </summary>
        private double _windowHeight;
        /// <summary>
        /// Height of the settings row. It starts at a fixed 600 until SetSettingsHeight has run.
        /// </summary>
        private GridLength _settingsViewHeight = new GridLength(600);

        /// <summary>
        /// Converted view models show the stored value through a unit converter built from the
        /// matching unit event, so the data object keeps its standard unit while the slider shows
        /// UI units.
        /// </summary>
        private SettingsConvertedNumericViewModel<double, double> _minAltitudeViewModel;
        private SettingsConvertedNumericViewModel<double, double> _maxAltitudeViewModel;
        private SettingsConvertedNumericViewModel<double, double> _maxSpeedViewModel;
        private SettingsNumericViewModel<double> _pitchViewModel;
        private SettingsNumericViewModel<double> _rollViewModel;
        private SettingsNumericViewModel<double> _yawViewModel;
        private SettingsNumericViewModel<double> _minSunAngleViewModel;
        private SettingsConvertedNumericViewModel<double, double> _minFootprintGsdViewModel;
        private SettingsConvertedNumericViewModel<double, double> _maxFootprintGsdViewModel;

        #endregion

        #region Construction

        /// <summary>
        /// Stores the collaborators, subscribes to the events that matter whether or not a project
        /// is loaded, reads the current units and builds the settings tree. The tolerance-value
        /// subscriptions are left to SubscribeForCalculation on project load.
        /// </summary>
        public UiPositionInfoViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, PositionEventGroup positionEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup, ImageSelection imageSelection)
            : base("Close")
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
            _positionEventGroup = positionEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _imageSelection = imageSelection;

            // Must exist before any Subscribe call below, because each one registers this
            // dispatcher.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

            // Project load state, limit updates and map image loading drive the resets and limit
            // refreshes in HandleDataEvent.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
            _projectEventGroup.PositionLimitsUpdated.Subscribe(_dataEventDispatcher, (int)EventId.kLimitsUpdatedEvent);
            _projectEventGroup.IsImagesLoadedOnMap.Subscribe(_dataEventDispatcher, (int)EventId.kImagesLoadedEvent);
            // The Limits and Required buttons signal these events; the events come back here and
            // run the resets.
            _positionEventGroup.ResetTolerancesToProjectLimits.Subscribe(_dataEventDispatcher, (int)EventId.kResetTolerancesToProjectLimits);
            _positionEventGroup.ResetTolerancesToProjectRequirements.Subscribe(_dataEventDispatcher, (int)EventId.kResetTolerancesToRequiredLimits);
            // Both display toggles map to kApply, so flipping either one reruns Calculate right
            // away, the same as pressing Apply.
            _positionEventGroup.ShowAllCameras.Subscribe(_dataEventDispatcher, (int)EventId.kApply);
            _positionEventGroup.ShowOnlyApproval.Subscribe(_dataEventDispatcher, (int)EventId.kApply);
            // Unit changes refresh the working-set labels and rerun Calculate so the value strings
            // in PositionList use the new unit.
            _uiConfigurationEventGroup.AltitudeUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kAltitudeUnit);
            _uiConfigurationEventGroup.SpeedUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSpeedUnit);
            _uiConfigurationEventGroup.GsdUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kGsdUnit);
            // Current units are read once here so the working-set rows below can be labelled
            // before the first unit event arrives.
            _altitudeUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
            _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
            _gsdUnit = _uiConfigurationEventGroup.GsdUnitDataEvent.Data;

            // The approval triggers are wired like any other data event, so the buttons reach
            // SetApproveForAll through HandleDataEvent.
            _approveAllTrigger.Subscribe(_dataEventDispatcher, (int)EventId.kApproveAll);
            _approveNoneTrigger.Subscribe(_dataEventDispatcher, (int)EventId.kApproveNone);

            // Starting ranges that apply until the project limits are known. Pitch, roll and yaw
            // start at 0.1 to 20 with a step of 0.1, and ResetTolerancesToProjectLimits later
            // replaces the maximum.
            _pitchDataObject = new NumericDataObject<double>("Pitch", _positionEventGroup.PitchTolerance) { MinValue = 0.1, MaxValue = 20, StepValue = 0.1 };
            _rollDataObject = new NumericDataObject<double>("Roll", _positionEventGroup.RollTolerance) { MinValue = 0.1, MaxValue = 20, StepValue = 0.1 };
            _yawDataObject = new NumericDataObject<double>("Yaw", _positionEventGroup.YawTolerance) { MinValue = 0.1, MaxValue = 20, StepValue = 0.1 };
            // Altitude and speed start at 0 to 50000 with a step of 1. These bounds are on the
            // stored values, before any display conversion.
            _minAltitudeDataObject = new NumericDataObject<double>("Min. Altitude", _positionEventGroup.MinAltitude) { MinValue = 0, MaxValue = 50000, StepValue = 1};
            _maxAltitudeDataObject = new NumericDataObject<double>("Max. Altitude", _positionEventGroup.MaxAltitude) { MinValue = 0, MaxValue = 50000, StepValue = 1};
            _minSunAngleDataObject = new NumericDataObject<double>("Min. Sun Angle", _positionEventGroup.MinSunAngle) { MinValue = 0, MaxValue = 90, StepValue = 1 };
            _maxSpeedDataObject = new NumericDataObject<double>("Max. Speed", _positionEventGroup.MaxSpeed) { MinValue = 0, MaxValue = 50000, StepValue = 1 };
            // GSD values are kept in meters; ResetTolerancesToProjectLimits converts the
            // centimeter project limits with GetDistanceInMeter. So 0 to 0.2 with a step of 0.001
            // spans 20 cm in 1 mm steps.
            _minGsdDataObject = new NumericDataObject<double>("Min. Footprint GSD", _positionEventGroup.MinFootprintGsd) { MinValue = 0, MaxValue = 0.2, StepValue = 0.001  };
            _maxGsdDataObject = new NumericDataObject<double>("Max. Footprint GSD", _positionEventGroup.MaxFootprintGsd) { MinValue = 0, MaxValue = 0.2, StepValue = 0.001  };

            // Each of the three sections is tied to an expand flag of the UI configuration group.
            // SetSettingsHeight reads the same three flags to choose between a fixed and an
            // automatic height.
            SettingsViewModel settingsViewModel = new SettingsViewModel("Settings");
            // Limits
            SettingsSectionViewModel limitsViewModel = new SettingsSectionViewModel("Actual Project Limits", _uiConfigurationEventGroup.ExpandAttitudeLimits);
            settingsViewModel.AddSection(limitsViewModel);
            SettingsGroupViewModel workingLimitsViewModel = new SettingsGroupViewModel("Working Set");
            limitsViewModel.AddGroup(workingLimitsViewModel);
            // Working-set display rows start at 0. Angles use the "0.#" format, while altitude and
            // speed use "0" because UpdateWorkingSetLimits rounds them to whole numbers. Their
            // unit labels come from the cached units and are rewritten on every refresh.
            _projectWorkingMaxPitch = new("Max. Pitch Deviation", 0, "0.#") { Unit = "°"};
            _projectWorkingMaxRoll = new("Max. Roll Deviation", 0, "0.#") { Unit = "°"};
            _projectWorkingMaxYaw = new("Max. Yaw Variation", 0, "0.#") { Unit = "°"};
            _projectWorkingMinAltitude = new("Min. Altitude", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit) };
            _projectWorkingMaxAltitude = new("Max. Altitude", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit) };
            _projectWorkingMinSunAngle = new("Min. Sun Angle", 0, "0.#") { Unit = "°"};
            _projectWorkingMaxSpeed = new("Max. Speed", 0, "0") { Unit = StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit) };
            _projectWorkingMinGsd = new("Min. Footprint GSD", 0, "0.#") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit) };
            _projectWorkingMaxGsd = new("Max. Footprint GSD", 0, "0.#") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit) };
            workingLimitsViewModel.AddSetting(_projectWorkingMaxPitch);
            workingLimitsViewModel.AddSetting(_projectWorkingMaxRoll);
            workingLimitsViewModel.AddSetting(_projectWorkingMaxYaw);
            workingLimitsViewModel.AddSetting(_projectWorkingMinAltitude);
            workingLimitsViewModel.AddSetting(_projectWorkingMaxAltitude);
            workingLimitsViewModel.AddSetting(_projectWorkingMinSunAngle);
            workingLimitsViewModel.AddSetting(_projectWorkingMaxSpeed);
            workingLimitsViewModel.AddSetting(_projectWorkingMinGsd);
            workingLimitsViewModel.AddSetting(_projectWorkingMaxGsd);

            // Options
            SettingsSectionViewModel optionsViewModel = new SettingsSectionViewModel("Options", _uiConfigurationEventGroup.ExpandAttitudeOptions);
            settingsViewModel.AddSection(optionsViewModel);
            SettingsGroupViewModel tolerancesViewModel = new SettingsGroupViewModel("Tolerances");
            optionsViewModel.AddGroup(tolerancesViewModel);
            // Angle tolerances are edited in degrees with no conversion, so the slider value
            // equals the stored value.
            _pitchViewModel = new SettingsNumericViewModel<double>(_pitchDataObject) { ShowSlider = true, Unit = "°"};
            tolerancesViewModel.AddSetting(_pitchViewModel);
            _rollViewModel = new SettingsNumericViewModel<double>(_rollDataObject) { ShowSlider = true, Unit = "°"};
            tolerancesViewModel.AddSetting(_rollViewModel);
            _yawViewModel = new SettingsNumericViewModel<double>(_yawDataObject) { ShowSlider = true, Unit = "°"};
            tolerancesViewModel.AddSetting(_yawViewModel);

            SettingsGroupViewModel attitudeViewModel = new SettingsGroupViewModel("Attitude");
            optionsViewModel.AddGroup(attitudeViewModel);
            // The converter comes from the altitude unit event. The DistanceUnitTextEventHandler
            // on the next line is not stored; its callback writes the unit text it is handed into
            // this view model's label.
            _minAltitudeViewModel = new SettingsConvertedNumericViewModel<double, double>(_minAltitudeDataObject, DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.AltitudeUnitDataEvent), "{0:f0}") { ShowSlider = true };
            new DistanceUnitTextEventHandler(_uiConfigurationEventGroup.AltitudeUnitDataEvent, (string unitString) => _minAltitudeViewModel.Unit = unitString);
            attitudeViewModel.AddSetting(_minAltitudeViewModel);
            _maxAltitudeViewModel = new SettingsConvertedNumericViewModel<double, double>(_maxAltitudeDataObject, DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.AltitudeUnitDataEvent), "{0:f0}") { ShowSlider = true };
            new DistanceUnitTextEventHandler(_uiConfigurationEventGroup.AltitudeUnitDataEvent, (string unitString) => _maxAltitudeViewModel.Unit = unitString);
            attitudeViewModel.AddSetting(_maxAltitudeViewModel);

            // Sun angle has no unit conversion, so it uses a plain numeric view model with a fixed
            // degree label.
            _minSunAngleViewModel = new SettingsNumericViewModel<double>(_minSunAngleDataObject) { ShowSlider = true, Unit = "°"};
            attitudeViewModel.AddSetting(_minSunAngleViewModel);

            // Speed uses the "0.##" display format, so a converted value shows at most two
            // decimals.
            _maxSpeedViewModel = new SettingsConvertedNumericViewModel<double, double>(_maxSpeedDataObject, SpeedUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.SpeedUnitDataEvent), "{0:0.##}")
            { ShowSlider = true };
            new SpeedUnitTextEventHandler(_uiConfigurationEventGroup.SpeedUnitDataEvent, (string unitString) => _maxSpeedViewModel.Unit = unitString);
            attitudeViewModel.AddSetting(_maxSpeedViewModel);

            SettingsGroupViewModel gsdViewModel = new SettingsGroupViewModel("GSD");
            optionsViewModel.AddGroup(gsdViewModel);
            // GSD bounds and values are stored in meters and shown through the GSD unit converter
            // with up to two decimals.
            _minFootprintGsdViewModel = new SettingsConvertedNumericViewModel<double, double>(_minGsdDataObject, DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.GsdUnitDataEvent), "{0:0.##}") { ShowSlider = true };
            new DistanceUnitTextEventHandler(_uiConfigurationEventGroup.GsdUnitDataEvent, (string unitString) => _minFootprintGsdViewModel.Unit = unitString);
            gsdViewModel.AddSetting(_minFootprintGsdViewModel);
            _maxFootprintGsdViewModel = new SettingsConvertedNumericViewModel<double, double>(_maxGsdDataObject, DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.GsdUnitDataEvent), "{0:0.##}") { ShowSlider = true };
            new DistanceUnitTextEventHandler(_uiConfigurationEventGroup.GsdUnitDataEvent, (string unitString) => _maxFootprintGsdViewModel.Unit = unitString);
            gsdViewModel.AddSetting(_maxFootprintGsdViewModel);

            SettingsGroupViewModel optionsActionsViewModel = new SettingsGroupViewModel("Actions");
            optionsViewModel.AddGroup(optionsActionsViewModel);
            // These toggles write ShowAllCameras and ShowOnlyApproval directly. Both events were
            // routed to kApply above, so a change recalculates at once.
            optionsActionsViewModel.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Show All Cameras", _positionEventGroup.ShowAllCameras)));
            optionsActionsViewModel.AddSetting(new SettingsBoolViewModel(new BoolDataObject("Only Show Images To Approve", _positionEventGroup.ShowOnlyApproval)));
            // Apply signals ApplySelection. This reaches kApply only after
            // SubscribeForCalculation, that is only while a project is loaded.
            optionsActionsViewModel.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Apply Limits", _positionEventGroup.ApplySelection), false) { ButtonContent = "Apply" });

            // Actions
            SettingsSectionViewModel actionsViewModel = new SettingsSectionViewModel("Actions", _uiConfigurationEventGroup.ExpandAttitudeActions);
            settingsViewModel.AddSection(actionsViewModel);
            SettingsGroupViewModel limitsActionsViewModel = new SettingsGroupViewModel("Set Limits");
            actionsViewModel.AddGroup(limitsActionsViewModel);
            // Signals ResetTolerancesToProjectLimits, which HandleDataEvent answers by setting
            // every tolerance to the working-set limits and recalculating.
            limitsActionsViewModel.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Set To Limits", _positionEventGroup.ResetTolerancesToProjectLimits), false)
            {
                ButtonContent = "Limits",
                ToolTip = "Set all the position tolerances to the project limits"
            });
            // Signals ResetTolerancesToProjectRequirements. HandleDataEvent applies the project
            // limits first and then the flagged required limits, so unflagged values also return
            // to the project limits.
            limitsActionsViewModel.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Set To Required", _positionEventGroup.ResetTolerancesToProjectRequirements), false)
            {
                ButtonContent = "Required",
                ToolTip = "Set all the position tolerances to the project requirements"
            });
            
            SettingsGroupViewModel limitsApprovedViewModel = new SettingsGroupViewModel("Approve");
            actionsViewModel.AddGroup(limitsApprovedViewModel);
            // These buttons act only on positions currently in PositionList that have ShowApproved
            // set, which is why the tooltips speak of the actual filter.
            limitsApprovedViewModel.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Approve All", _approveAllTrigger), false) { ButtonContent = "Approve", ToolTip = "Approve all images with actual filter" });
            limitsApprovedViewModel.AddSetting(new SettingsButtonViewModel(new EmptyDataObject("Clear Approval", _approveNoneTrigger), false) { ButtonContent = "Clear", ToolTip = "Clear all approvals with actual filter" });
            // Assigned before the loop so the expander handlers attach to the same sections that
            // UpdateHeight later sums.
            SettingsViewModel = settingsViewModel;
            foreach (var section in SettingsViewModel.Sections)
            {
                // Expanding or collapsing a section changes its height, so the settings row size
                // is recomputed each time.
                section.OnExpanderSizeChangedEvent += OnExpanderChanged;
            }
        }

        /// <summary>
        /// Called once a project is loaded. Pitch, roll, yaw, sun angle and speed go to kCalculate,
        /// which only refreshes the quick selection count. Altitude and GSD get their own ids so
        /// that min and max can be kept ordered before counting.
        /// </summary>
        private void SubscribeForCalculation()
        {
            _positionEventGroup.PitchTolerance.Subscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.RollTolerance.Subscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.YawTolerance.Subscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.MinAltitude.Subscribe(_dataEventDispatcher, (int)EventId.kMinAltitude);
            _positionEventGroup.MaxAltitude.Subscribe(_dataEventDispatcher, (int) EventId.kMaxAltitude);
            _positionEventGroup.MinSunAngle.Subscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.MaxSpeed.Subscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.MinFootprintGsd.Subscribe(_dataEventDispatcher, (int)EventId.kMinFootprintGsd);
            _positionEventGroup.MaxFootprintGsd.Subscribe(_dataEventDispatcher, (int)EventId.kMaxFootprintGsd);
            _positionEventGroup.ApplySelection.Subscribe(_dataEventDispatcher, (int)EventId.kApply);
            // WorkingSetUpdated is subscribed here with the other load-time events, and its case
            // in HandleDataEvent does nothing.
            _projectEventGroup.WorkingSetUpdated.Subscribe(_dataEventDispatcher, (int)EventId.kWorkingSetUpdatedEvent);
        }

        /// <summary>
        /// Called on project unload. It removes the tolerance and ApplySelection subscriptions made
        /// in SubscribeForCalculation, using the same client ids.
        /// </summary>
        private void UnsubscribeForCalculation()
        {
            _positionEventGroup.PitchTolerance.Unsubscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.RollTolerance.Unsubscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.YawTolerance.Unsubscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.MinAltitude.Unsubscribe(_dataEventDispatcher, (int)EventId.kMinAltitude);
            _positionEventGroup.MaxAltitude.Unsubscribe(_dataEventDispatcher, (int) EventId.kMaxAltitude);
            _positionEventGroup.MinSunAngle.Unsubscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.MaxSpeed.Unsubscribe(_dataEventDispatcher, (int)EventId.kCalculate);
            _positionEventGroup.MinFootprintGsd.Unsubscribe(_dataEventDispatcher, (int)EventId.kMinFootprintGsd);
            _positionEventGroup.MaxFootprintGsd.Unsubscribe(_dataEventDispatcher, (int)EventId.kMaxFootprintGsd);
            _positionEventGroup.ApplySelection.Unsubscribe(_dataEventDispatcher, (int)EventId.kApply);
        }

        /// <summary>
        /// The dataEvent argument is not read. Each case reads the current value from the event
        /// groups directly, so only clientId decides what runs.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoaded:
                    // On load, the display limits are refreshed, then the tolerances are set from
                    // the project limits and the flagged required limits replace some of them. The
                    // calculation subscriptions are made only after these resets have been
                    // written.
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        UpdateWorkingSetLimits();
                        ResetTolerancesToProjectLimits();
                        ResetTolerancesToRequiredLimits();
                        SubscribeForCalculation();
                    }
                    else
                    {
                        // On unload, map highlighting stops, the tolerance events are dropped and
                        // the list and summary are emptied, so nothing refers to the old working
                        // set.
                        SelectImagesWhenCalculating = false;
                        UnsubscribeForCalculation();
                        PositionList.Clear();
                        Info = "";
                    }
                    // ShowContent is computed from IsProjectLoaded and has no setter, so its
                    // change must be announced here in both branches.
                    NotifyOfPropertyChange(nameof(ShowContent));
                    break;

                // New images on the map can change the working-set limits, so the display and both
                // resets are repeated. The subscriptions already exist from the load.
                case EventId.kImagesLoadedEvent:
                    UpdateWorkingSetLimits();
                    ResetTolerancesToProjectLimits();
                    ResetTolerancesToRequiredLimits();
                    break;
                // A limit update changes only the read-only rows. The tolerances keep their
                // current values and ranges.
                case EventId.kLimitsUpdatedEvent:
                    UpdateWorkingSetLimits();
                    break;

                case EventId.kApproveAll:
                    SetApproveForAll(true);
                    break;
                case EventId.kApproveNone:
                    SetApproveForAll(false);
                    break;
                // Copies every Default tolerance from the position event group, then rebuilds
                // PositionList with them.
                case EventId.kResetTolerances:
                    _positionEventGroup.PitchTolerance.Data = _positionEventGroup.DefaultPitchTolerance.Data;
                    _positionEventGroup.RollTolerance.Data = _positionEventGroup.DefaultRollTolerance.Data;
                    _positionEventGroup.YawTolerance.Data = _positionEventGroup.DefaultYawTolerance.Data;
                    _positionEventGroup.MinAltitude.Data = _positionEventGroup.DefaultMinAltitude.Data;
                    _positionEventGroup.MaxAltitude.Data = _positionEventGroup.DefaultMaxAltitude.Data;
                    _positionEventGroup.MinSunAngle.Data = _positionEventGroup.DefaultMinSunAngle.Data;
                    _positionEventGroup.MaxSpeed.Data = _positionEventGroup.DefaultMaxSpeed.Data;
                    _positionEventGroup.MinFootprintGsd.Data = _positionEventGroup.DefaultMinGsd.Data;
                    _positionEventGroup.MaxFootprintGsd.Data = _positionEventGroup.DefaultMaxGsd.Data;
                    Calculate();
                    break;
                // Unlike kApply, this path first rewrites every tolerance from the working-set
                // limits and then rebuilds the list.
                case EventId.kResetTolerancesToProjectLimits:
                    ResetTolerancesToProjectLimits();
                    Calculate();
                    break;
                // The project-limit reset runs first so that tolerances without a required flag
                // also get defined values. For example, with only the pitch flag set, pitch takes
                // the required value and all the others keep the project limits.
                case EventId.kResetTolerancesToRequiredLimits:
                    ResetTolerancesToProjectLimits();
                    ResetTolerancesToRequiredLimits();
                    Calculate();
                    break;
                // Only the cheap selection count runs on a single tolerance change. PositionList
                // is rebuilt only through kApply, a reset or a unit change.
                case EventId.kCalculate:
                    UpdateSelectionToolList();
                    break;
                // Keeps min ≤ max by dragging max up. For example, min 1200 with max 1000 sets max
                // to 1200. If that write raises kMaxAltitude, its check sees max equal to min and
                // changes nothing, so the pair settles.
                case EventId.kMinAltitude:
                    if (_positionEventGroup.MinAltitude.Data > _positionEventGroup.MaxAltitude.Data)
                    {
                        _positionEventGroup.MaxAltitude.Data = _positionEventGroup.MinAltitude.Data;
                    }
                    UpdateSelectionToolList();
                    break;
                // Mirror rule: when max drops below min, min is pulled down to max.
                case EventId.kMaxAltitude:
                    if (_positionEventGroup.MaxAltitude.Data < _positionEventGroup.MinAltitude.Data)
                    {
                        _positionEventGroup.MinAltitude.Data = _positionEventGroup.MaxAltitude.Data;
                    }
                    UpdateSelectionToolList();
                    break;
                // The new unit is cached first because UpdateWorkingSetLimits and Calculate both
                // read _altitudeUnit for their labels and value strings.
                case EventId.kAltitudeUnit:
                    {
                        _altitudeUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
                        UpdateWorkingSetLimits();
                        Calculate();
                    }
                    break;
                case EventId.kSpeedUnit:
                    {
                        _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
                        UpdateWorkingSetLimits();
                        Calculate();
                    }
                    break;
                // Same ordering rule as altitude. A GSD min above max raises max to match, in
                // meters.
                case EventId.kMinFootprintGsd:
                    if (_positionEventGroup.MinFootprintGsd.Data > _positionEventGroup.MaxFootprintGsd.Data)
                    {
                        _positionEventGroup.MaxFootprintGsd.Data = _positionEventGroup.MinFootprintGsd.Data;
                    }
                    UpdateSelectionToolList();
                    break;
                case EventId.kMaxFootprintGsd:
                    if (_positionEventGroup.MaxFootprintGsd.Data < _positionEventGroup.MinFootprintGsd.Data)
                    {
                        _positionEventGroup.MinFootprintGsd.Data = _positionEventGroup.MaxFootprintGsd.Data;
                    }
                    UpdateSelectionToolList();
                    break;
                case EventId.kGsdUnit:
                    _gsdUnit = _uiConfigurationEventGroup.GsdUnitDataEvent.Data;
                    UpdateWorkingSetLimits();
                    Calculate();
                    break;
                // Reached from Apply, Show All Cameras and Only Show Images To Approve, and always
                // does a full rebuild.
                case EventId.kApply:
                    Calculate();
                    break;
                // These ids have no handling; WorkingSetUpdated is subscribed but causes no work
                // here.
                case EventId.kWorkingSetUpdatedEvent:
                case EventId.kShowAllCameras:
                    break;
            }
        }

        /// <summary>
        /// Adds up the current height of every section and then a 5-unit margin. SetSettingsHeight
        /// calls it each time so collapsed sections are counted at their collapsed size.
        /// </summary>
        private void UpdateHeight()
        {
            _height = 0f;
            foreach (SettingsSectionViewModel section in SettingsViewModel.Sections)
            {
                _height += section.Height;
            }
            _height += 5f;
        }

        /// <summary>
        /// The sender must be a Grid: with any other sender the as-cast yields null and reading
        /// ActualHeight throws a NullReferenceException.
        /// </summary>
        public void OnSizeChanged(object sender, EventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            _windowHeight = grid.ActualHeight;
            SetSettingsHeight();
        }

        /// <summary>
        /// Same capture as OnSizeChanged, so the first sizing decision uses the real height before
        /// any resize happens.
        /// </summary>
        public void OnLoaded(object sender, EventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            _windowHeight = grid.ActualHeight;
            SetSettingsHeight();
        }

        /// <summary>
        /// Runs whenever a section's expander changes size; it keeps only the sizing step, because
        /// the window height has not changed.
        /// </summary>
        private void OnExpanderChanged(object sender, EventArgs e)
        {
            SetSettingsHeight();
        }

        /// <summary>
        /// Below a window height of 800, an implausible total (under 50 or over 600) is capped at a
        /// fixed 600. A total in between becomes a fixed height only when all three sections are
        /// expanded, otherwise Auto. From 800 up the row is always Auto. For example, window 700
        /// with height 450: all expanded gives a fixed 450, one collapsed gives Auto, and height
        /// 650 gives 600.
        /// </summary>
        private void SetSettingsHeight()
        {
            UpdateHeight();
            if (_windowHeight < 800)
            {
                if (_height < 50 || _height > 600)
                {
                    SettingsViewHeight = new GridLength(600);
                }
                else
                {
                    if (_uiConfigurationEventGroup.ExpandAttitudeLimits.Data && _uiConfigurationEventGroup.ExpandAttitudeOptions.Data && _uiConfigurationEventGroup.ExpandAttitudeActions.Data)
                    {
                        SettingsViewHeight = new GridLength(_height);
                    }
                    else
                    {
                        SettingsViewHeight = new GridLength(_height, GridUnitType.Auto);
                    }
                }
            }
            else
            {
                SettingsViewHeight = new GridLength(_height, GridUnitType.Auto);
            }

        }

        /// <summary>
        /// Showing the tab turns on map highlighting for later Calculate runs and refreshes the
        /// selection count at once.
        /// </summary>
        public void OnVisible()
        {
            IsVisible = true;
            SelectImagesWhenCalculating = true;
            UpdateSelectionToolList();
        }

        /// <summary>
        /// Hiding the tab stops Calculate and AddPosition from changing ParentIsHighlighted.
        /// </summary>
        public void OnInvisible()
        {
            IsVisible = false;
            SelectImagesWhenCalculating = false;
        }

        /// <summary>
        /// Refreshes the read-only working-set rows from the project manager, converting each value
        /// into the current UI unit and rewriting its unit label. Altitude, speed and GSD are
        /// rounded to whole numbers after conversion, so a value under half a display unit shows as
        /// 0.
        /// </summary>
        private void UpdateWorkingSetLimits()
        {
            _projectWorkingMaxPitch.Value = _projectManager.WorkingSetPositionLimits.ProjectMaxPitch;
            _projectWorkingMaxRoll.Value = _projectManager.WorkingSetPositionLimits.ProjectMaxRoll;
            _projectWorkingMaxYaw.Value = _projectManager.WorkingSetPositionLimits.ProjectMaxYaw;
            _projectWorkingMinAltitude.Value = Math.Round(StandardToUiUnitConverter.GetDistance(_projectManager.WorkingSetPositionLimits.ProjectMinAltitude, _altitudeUnit));
            _projectWorkingMinAltitude.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit);
            _projectWorkingMaxAltitude.Value = Math.Round(StandardToUiUnitConverter.GetDistance(_projectManager.WorkingSetPositionLimits.ProjectMaxAltitude, _altitudeUnit));
            _projectWorkingMaxAltitude.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit);
            _projectWorkingMinSunAngle.Value = _projectManager.WorkingSetPositionLimits.ProjectMinSunAngle;
            // The project speed limit is treated as knots: it is first taken to meters per second
            // and then to the UI speed unit.
            var speedInMeterPerSecond = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(_projectManager.WorkingSetPositionLimits.ProjectMaxSpeed, SpeedUnit.Knots);
            _projectWorkingMaxSpeed.Value = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(speedInMeterPerSecond, _speedUnit));
            _projectWorkingMaxSpeed.Unit = StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit);
            // GSD limits are treated as centimeters: they are converted to meters, then to the GSD
            // display unit, and then rounded to a whole number.
            double minGsd = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_projectManager.WorkingSetPositionLimits.ProjectMinGsd, DistanceUnit.Centimeter), _gsdUnit));
            _projectWorkingMinGsd.Value = minGsd;
            _projectWorkingMinGsd.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit);
            double maxGsd = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_projectManager.WorkingSetPositionLimits.ProjectMaxGsd, DistanceUnit.Centimeter), _gsdUnit));
            _projectWorkingMaxGsd.Value = maxGsd;
            _projectWorkingMaxGsd.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit);
        }

        // fit sliders to project limits
        private void ResetTolerancesToProjectLimits()
        {
            // Fits each slider range to the project limits and then sets every tolerance to its
            // limit. Each NotifyOfPropertyChange call follows the range change of its own view
            // model.
            var projectLimits = _projectManager.WorkingSetPositionLimits;
            // set min/max from project limits and round to +/-0.5
            _pitchDataObject.MaxValue = Math.Round(projectLimits.ProjectMaxPitch + 0.5);
            _pitchViewModel.NotifyOfPropertyChange();
            _rollDataObject.MaxValue = Math.Round(projectLimits.ProjectMaxRoll + 0.5);
            _rollViewModel.NotifyOfPropertyChange();
            _yawDataObject.MaxValue = Math.Round(projectLimits.ProjectMaxYaw + 0.5);
            _yawViewModel.NotifyOfPropertyChange();
            // Minima use −0.5 the same way. For example, a minimum altitude of 812.4 becomes
            // Round(811.9) = 812, so the range starts at or near the limit.
            _minAltitudeDataObject.MinValue = Math.Round(projectLimits.ProjectMinAltitude - 0.5);
            _minAltitudeDataObject.MaxValue = Math.Round(projectLimits.ProjectMaxAltitude + 0.5);
            _minAltitudeViewModel.NotifyOfPropertyChange();
            _maxAltitudeDataObject.MaxValue = Math.Round(projectLimits.ProjectMaxAltitude + 0.5);
            _maxAltitudeViewModel.NotifyOfPropertyChange();
            _minSunAngleDataObject.MinValue = Math.Round(projectLimits.ProjectMinSunAngle - 0.5);
            _minSunAngleViewModel.NotifyOfPropertyChange();
            // The speed limit is rounded in knots, converted to meters per second and rounded
            // again, so the slider maximum is a whole number in the stored unit.
            _maxSpeedDataObject.MaxValue = Math.Round(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(Math.Round(projectLimits.ProjectMaxSpeed + 0.5), SpeedUnit.Knots));
            _maxSpeedViewModel.NotifyOfPropertyChange();
            // The GSD range top is the project maximum in centimeters plus 1, rounded up, and then
            // converted to meters. For example, 4.2 cm gives Ceiling(5.2) = 6 cm = 0.06 m. The
            // minimum is pinned at 0.
            double maxGsd = Math.Ceiling(projectLimits.ProjectMaxGsd + 1);
            _minGsdDataObject.MinValue = 0;
            _minGsdDataObject.MaxValue = StandardToUiUnitConverter.GetDistanceInMeter(maxGsd, DistanceUnit.Centimeter);
            _minFootprintGsdViewModel.NotifyOfPropertyChange();
            _maxGsdDataObject.MaxValue = StandardToUiUnitConverter.GetDistanceInMeter(maxGsd, DistanceUnit.Centimeter);
            _maxFootprintGsdViewModel.NotifyOfPropertyChange();

            // set values from project limits
            _positionEventGroup.PitchTolerance.Data = Math.Round(projectLimits.ProjectMaxPitch, 1);
            _positionEventGroup.RollTolerance.Data = Math.Round(projectLimits.ProjectMaxRoll, 1);
            _positionEventGroup.YawTolerance.Data = Math.Round(projectLimits.ProjectMaxYaw, 1);
            _positionEventGroup.MinAltitude.Data = Math.Round(projectLimits.ProjectMinAltitude);
            _positionEventGroup.MaxAltitude.Data = Math.Round(projectLimits.ProjectMaxAltitude);
            _positionEventGroup.MinSunAngle.Data = Math.Round(projectLimits.ProjectMinSunAngle, 1);
            _positionEventGroup.MaxSpeed.Data = Math.Round(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(projectLimits.ProjectMaxSpeed, SpeedUnit.Knots));
            double minGsd = StandardToUiUnitConverter.GetDistanceInMeter(projectLimits.ProjectMinGsd, DistanceUnit.Centimeter);
            _positionEventGroup.MinFootprintGsd.Data = Math.Round(minGsd, 3);
            double maxGsdMeters = StandardToUiUnitConverter.GetDistanceInMeter(projectLimits.ProjectMaxGsd, DistanceUnit.Centimeter);
            _positionEventGroup.MaxFootprintGsd.Data = Math.Round(maxGsdMeters, 3);
        }

        // set tolerances to required limits
        private void ResetTolerancesToRequiredLimits()
        {
            if(_projectEventGroup.IsRequiredMaxPitchDeviation.Data)
            {
                _positionEventGroup.PitchTolerance.Data = _projectEventGroup.RequiredMaxPitchDeviation.Data;
            }
            if (_projectEventGroup.IsRequiredMaxRollDeviation.Data)
            {
                _positionEventGroup.RollTolerance.Data = _projectEventGroup.RequiredMaxRollDeviation.Data;
            }
            if (_projectEventGroup.IsRequiredMaxYawDeviation.Data)
            {
                _positionEventGroup.YawTolerance.Data = _projectEventGroup.RequiredMaxYawDeviation.Data;
            }
            if(_projectEventGroup.IsRequiredMinAltitude.Data)
            {
                _positionEventGroup.MinAltitude.Data = _projectEventGroup.RequiredMinAltitude.Data;
            }
            if (_projectEventGroup.IsRequiredMaxAltitude.Data)
            {
                _positionEventGroup.MaxAltitude.Data = _projectEventGroup.RequiredMaxAltitude.Data;
            }
            if (_projectEventGroup.IsRequiredMinSunAngle.Data)
            {
                _positionEventGroup.MinSunAngle.Data = _projectEventGroup.RequiredMinSunAngle.Data;
            }
            if (_projectEventGroup.IsRequiredMaxSpeed.Data)
            {
                _positionEventGroup.MaxSpeed.Data = _projectEventGroup.RequiredMaxSpeed.Data;
            }
            if (_projectEventGroup.IsRequiredMinGsd.Data)
            {
                _positionEventGroup.MinFootprintGsd.Data = _projectEventGroup.RequiredMinGsd.Data;
            }
            if (_projectEventGroup.IsRequiredMaxGsd.Data)
            {
                _positionEventGroup.MaxFootprintGsd.Data = _projectEventGroup.RequiredMaxGsd.Data;
            }
        }

        // approves or disapproves all images shown in UiPositionInfo
        private void SetApproveForAll(bool value)
        {
            var count = 0;
            foreach (var position in PositionList)
            {
                if (position.ShowApproved)
                {
                    position.Approved = value;
                    count++;
                }
            }
            var approval = value ? "approved" : "cleared";
            string info;
            if (count == 0)
            {
                info = "No images to " + approval;
            }
            else
            {
                info = $"{count} out of {PositionList.Count} images {approval}";
            }
            Logger.LogInformation(info);
            PopupMessage.Show(-1, "Attitude Approval", info);
        }

        /// <summary>
        /// Counts what the current tolerances would select without touching PositionList or the
        /// image flags. The rounding of altitude (whole), yaw (one decimal) and speed (two
        /// decimals) matches Calculate, so both passes start from the same thresholds.
        /// </summary>
        public void UpdateSelectionToolList()
        {
            double minAltitude = Math.Round(_positionEventGroup.MinAltitude.Data);
            double maxAltitude = Math.Round(_positionEventGroup.MaxAltitude.Data);
            double maxPitch = _positionEventGroup.PitchTolerance.Data;
            double maxRoll = _positionEventGroup.RollTolerance.Data;
            double maxYaw = Math.Round(_positionEventGroup.YawTolerance.Data, 1);
            double minSunAngle = _positionEventGroup.MinSunAngle.Data;
            double maxSpeed = Math.Round(_positionEventGroup.MaxSpeed.Data, 2);
            double minGsdMeters = _positionEventGroup.MinFootprintGsd.Data;
            double maxGsdMeters = _positionEventGroup.MaxFootprintGsd.Data;
            // Required-limit flags and values are read once into locals and handed to
            // CheckIsOutside for every image, so the event groups are not read again inside the
            // loop.
            var isProjectMaxPitch = _projectEventGroup.IsRequiredMaxPitchDeviation.Data;
            var isProjectMaxRoll = _projectEventGroup.IsRequiredMaxRollDeviation.Data;
            var isProjectMaxYaw = _projectEventGroup.IsRequiredMaxYawDeviation.Data;
            var isProjectMaxAltitude = _projectEventGroup.IsRequiredMaxAltitude.Data;
            var isProjectMinAltitude = _projectEventGroup.IsRequiredMinAltitude.Data;
            var isProjectMinSunAngle = _projectEventGroup.IsRequiredMinSunAngle.Data;
            var isProjectMaxSpeed = _projectEventGroup.IsRequiredMaxSpeed.Data;
            var isProjectMaxGsd = _projectEventGroup.IsRequiredMaxGsd.Data;
            var isProjectMinGsd = _projectEventGroup.IsRequiredMinGsd.Data;
            double projectMaxPitch = _projectEventGroup.RequiredMaxPitchDeviation.Data;
            double projectMaxRoll = _projectEventGroup.RequiredMaxRollDeviation.Data;
            double projectMaxYaw = _projectEventGroup.RequiredMaxYawDeviation.Data;
            double projectMaxAltitude = _projectEventGroup.RequiredMaxAltitude.Data;
            double projectMinAltitude = _projectEventGroup.RequiredMinAltitude.Data;
            double projectMinSunAngle = _projectEventGroup.RequiredMinSunAngle.Data;
            double projectMaxSpeed = _projectEventGroup.RequiredMaxSpeed.Data;
            double projectMaxGsdMeters = _projectEventGroup.RequiredMaxGsd.Data;
            double projectMinGsdMeters = _projectEventGroup.RequiredMinGsd.Data;
            bool showAllCameras = _positionEventGroup.ShowAllCameras.Data;
            bool showApproval = _positionEventGroup.ShowOnlyApproval.Data;

            // The list and counter are reset before the filter comparison.
            _selectionToolImageList.Clear();
            _noOfImagesOutsideRequired = 0;

            Filter filter = new Filter(minAltitude, maxAltitude, maxPitch, maxRoll, maxYaw, minSunAngle, maxSpeed, minGsdMeters, maxGsdMeters, showAllCameras, showApproval);
            // When the filter equals the previous one, the method returns before walking the
            // images and Info keeps its earlier text.
            if (filter.Equals(_lastFilter))
            {
                return;
            }
            _lastFilter = filter;
            var numImages = 0;
            foreach (Mission mission in _projectManager.WorkingSet.Missions)
            {
                foreach (var linepass in mission.Lines)
                {
                    foreach (var capturePointPass in linepass.Value.CapturePoints)
                    {
                        foreach (var image in capturePointPass.Value.Images)
                        {
                            // numImages counts only images of the selected camera unless all
                            // cameras are shown. CheckIsOutside applies the same camera test and
                            // returns false for the others, so those images add to neither count.
                            if (_positionEventGroup.ShowAllCameras.Data || _projectEventGroup.SelectedCamera.Data == image.Value.GetCorrectedCameraOrientation())
                            {
                                numImages++;
                            }

                            bool showApproved = false;
                            // The ref arguments only pass the locals along: CheckIsOutside writes
                            // none of them except showApproved. That flag is reset to false here
                            // for every image.
                            bool isOutside = CheckIsOutside(image.Value, linepass.Value, ref showApproved, ref filter, ref projectMaxPitch, ref projectMaxRoll, ref projectMaxYaw,
                                ref projectMaxAltitude, ref projectMinAltitude, ref projectMinSunAngle, ref projectMaxSpeed, ref projectMaxGsdMeters,
                                ref projectMinGsdMeters, ref isProjectMaxPitch, ref isProjectMaxRoll, ref isProjectMaxYaw, ref isProjectMaxAltitude,
                                ref isProjectMinAltitude, ref isProjectMinSunAngle, ref isProjectMaxSpeed, ref isProjectMaxGsd, ref isProjectMinGsd);
                            // showApproved is set only when a flagged required limit is broken,
                            // which also makes the image outside, so this counts the images
                            // needing approval.
                            if (showApproved)
                            {
                                _noOfImagesOutsideRequired++;
                            }
                            // Only images that are also in WorkingSet.Images get an id in the
                            // list. Contains scans the Values collection for each outside image.
                            if (isOutside && _projectManager.WorkingSet.Images.Values.Contains(image.Value))
                            {
                                _selectionToolImageList.Add(image.Value.UniqueID);
                            }
                        }
                    }
                }
            }
            Info = $"Attitude will select {_selectionToolImageList.Count} of {numImages} images. {_noOfImagesOutsideRequired} of these requires approval.";
        }

        /// <summary>
        /// Rebuilds PositionList from scratch. Tolerances and required limits are read once, then
        /// every image of the selected camera (or all cameras) is checked in the order altitude,
        /// pitch, roll, sun angle, speed, GSD and yaw. Each broken check adds a name, a display
        /// value and a unit to three parallel lists. Breaking a check is isOutside; breaking a
        /// flagged required limit as well is isOutsideRequired.
        /// </summary>
        private void Calculate()
        {
            UiBusyCursor busyCursor = new UiBusyCursor();
            ScopedActivity activity = new ScopedActivity("Calculating attitude...");
            double minAltitude = Math.Round(_positionEventGroup.MinAltitude.Data);
            double maxAltitude = Math.Round(_positionEventGroup.MaxAltitude.Data);
            double maxPitch = _positionEventGroup.PitchTolerance.Data;
            double maxRoll = _positionEventGroup.RollTolerance.Data;
            double maxYaw = Math.Round(_positionEventGroup.YawTolerance.Data, 1);
            double minSunAngle = _positionEventGroup.MinSunAngle.Data;
            double maxSpeed = Math.Round(_positionEventGroup.MaxSpeed.Data, 2);
            double minGsdMeters = _positionEventGroup.MinFootprintGsd.Data;
            double maxGsdMeters = _positionEventGroup.MaxFootprintGsd.Data;
            var isRequiredMaxPitch = _projectEventGroup.IsRequiredMaxPitchDeviation.Data;
            var isRequiredMaxRoll = _projectEventGroup.IsRequiredMaxRollDeviation.Data;
            var isRequiredMaxYaw = _projectEventGroup.IsRequiredMaxYawDeviation.Data;
            var isRequiredMaxAltitude = _projectEventGroup.IsRequiredMaxAltitude.Data;
            var isRequiredMinAltitude = _projectEventGroup.IsRequiredMinAltitude.Data;
            var isRequiredMinSunAngle = _projectEventGroup.IsRequiredMinSunAngle.Data;
            var isRequiredMaxSpeed = _projectEventGroup.IsRequiredMaxSpeed.Data;
            var isRequiredMaxGsd = _projectEventGroup.IsRequiredMaxGsd.Data;
            var isRequiredMinGsd = _projectEventGroup.IsRequiredMinGsd.Data;
            double requiredMaxPitch = _projectEventGroup.RequiredMaxPitchDeviation.Data;
            double requiredMaxRoll = _projectEventGroup.RequiredMaxRollDeviation.Data;
            double requiredMaxYaw = _projectEventGroup.RequiredMaxYawDeviation.Data;
            double requiredMaxAltitude = _projectEventGroup.RequiredMaxAltitude.Data;
            double requiredMinAltitude = _projectEventGroup.RequiredMinAltitude.Data;
            double requiredMinSunAngle = _projectEventGroup.RequiredMinSunAngle.Data;
            double requiredMaxSpeed = Math.Round(_projectEventGroup.RequiredMaxSpeed.Data, 2);
            double requiredMaxGsdMeters = _projectEventGroup.RequiredMaxGsd.Data;
            double requiredMinGsdMeters = _projectEventGroup.RequiredMinGsd.Data;
            var numImages = 0;
            var numImagesOutside = 0;
            // The same three list instances are passed to AddPosition for every image and are
            // cleared at the start of each image.
            var listOutside = new List<string>();
            var listOutsideValue = new List<string>();
            var listOutsideUnit = new List<string>();
            PositionList.Clear();
            // Target yaw per line, keyed by the line's unique key. Lines without an entry skip the
            // yaw check.
            var linesYaw = _projectManager.WorkingSetPositionLimits.LineYaw;
            foreach (Mission mission in _projectManager.WorkingSet.Missions)
            {
                foreach (var linepass in mission.Lines)
                {
                    foreach (var capturePointPass in linepass.Value.CapturePoints)
                    {
                        foreach (var image in capturePointPass.Value.Images)
                        {
                            if (_positionEventGroup.ShowAllCameras.Data || _projectEventGroup.SelectedCamera.Data == image.Value.GetCorrectedCameraOrientation())
                            {
                                Position pos = image.Value.LoggedImage.Position;
                                bool isOutsideRequired = false;
                                bool isOutside = false;
                                listOutside.Clear();
                                listOutsideValue.Clear();
                                listOutsideUnit.Clear();

                                numImages++;

                                // altitude
                                double convertedAltitude = Math.Round(StandardToUiUnitConverter.GetDistance(Math.Round(pos.Altitude),
                                                                                             _altitudeUnit));
                                // The comparison uses the stored altitude rounded to a whole
                                // number; the converted value is only for display. For example,
                                // 1234.6 rounds to 1235, which exceeds a maximum of 1200 and adds
                                // "Altitude".
                                double absAltitude = Math.Round(pos.Altitude);
                                if (absAltitude > maxAltitude || absAltitude < minAltitude)
                                {
                                    if ((isRequiredMaxAltitude && absAltitude > requiredMaxAltitude) || (isRequiredMinAltitude && absAltitude < requiredMinAltitude))
                                    {
                                        isOutsideRequired = true;
                                    }
                                    isOutside = true;
                                    listOutside.Add("Altitude");
                                    listOutsideValue.Add(convertedAltitude.ToString(""));
                                    listOutsideUnit.Add(StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit));
                                }
                                // pitch
                                double absPitch = Math.Round(Math.Abs(pos.Pitch), 1);
                                if (absPitch > maxPitch)
                                {
                                    if (isRequiredMaxPitch && absPitch > requiredMaxPitch)
                                    {
                                        isOutsideRequired = true;
                                    }
                                    isOutside = true;
                                    listOutside.Add("Pitch");
                                    listOutsideValue.Add(absPitch.ToString());
                                    listOutsideUnit.Add("°");
                                }
                                // roll
                                double absRoll = Math.Round(Math.Abs(pos.Roll), 1);
                                if (absRoll > maxRoll)
                                {
                                    if (isRequiredMaxRoll && absRoll > requiredMaxRoll)
                                    {
                                        isOutsideRequired = true;
                                    }
                                    isOutside = true;
                                    listOutside.Add("Roll");
                                    listOutsideValue.Add(absRoll.ToString());
                                    listOutsideUnit.Add("°");
                                }
                                // sun angle
                                double absSunAngle = Math.Round(Math.Abs(image.Value.SunAngleData), 1);
                                if (absSunAngle < minSunAngle)
                                {
                                    if (isRequiredMinSunAngle && absSunAngle < requiredMinSunAngle)
                                    {
                                        isOutsideRequired = true;
                                    }
                                    isOutside = true;
                                    listOutside.Add("SunAngle");
                                    listOutsideValue.Add(absSunAngle.ToString(""));
                                    listOutsideUnit.Add("°");
                                }
                                // speed
                                double absSpeedKnots = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(image.Value.LoggedImage.GroundSpeed, SpeedUnit.Knots);
                                double convertedSpeed =
                                    Math.Round(Math.Abs(StandardToUiUnitConverter.GetSpeedInUnit(absSpeedKnots, _speedUnit)), 1);
                                absSpeedKnots = Math.Round(Math.Abs(absSpeedKnots), 2);
                                if (absSpeedKnots > maxSpeed)
                                {
                                    if (isRequiredMaxSpeed && absSpeedKnots > requiredMaxSpeed)
                                    {
                                        isOutsideRequired = true;
                                    }
                                    isOutside = true;
                                    string speedtext = "Speed";
                                    // GsEst marks an estimated ground speed, and the reason label
                                    // says so.
                                    if (image.Value.LoggedImage.GsEst)
                                    {
                                        speedtext = "Speed (est.)";
                                    }
                                    listOutside.Add(speedtext);
                                    listOutsideValue.Add(convertedSpeed.ToString(""));
                                    listOutsideUnit.Add(StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit));
                                }
                                // gsd
                                double absGsdCm = Math.Round(StandardToUiUnitConverter.GetDistanceInMeter(image.Value.GsdFromFootprint, DistanceUnit.Centimeter), 3);
                                double convertedGsdMeters = Math.Round(StandardToUiUnitConverter.GetDistance(absGsdCm, _gsdUnit), 1);
                                if (absGsdCm > maxGsdMeters || absGsdCm < minGsdMeters)
                                {
                                    if ((isRequiredMaxGsd && absGsdCm > requiredMaxGsdMeters) || (isRequiredMinGsd && absGsdCm < requiredMinGsdMeters))
                                    {
                                        isOutsideRequired = true;
                                    }
                                    isOutside = true;
                                    listOutside.Add("GSD");
                                    listOutsideValue.Add(convertedGsdMeters.ToString(""));
                                    listOutsideUnit.Add(StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit));
                                }
                                // yaw
                                string uniqueKey = linepass.Value.UniqueKey;
                                if (linesYaw.ContainsKey(uniqueKey))
                                {
                                    double optimalYaw = linesYaw[uniqueKey];
                                    double absYaw = Math.Round(Math.Abs(AngleDifference(pos.Yaw, optimalYaw)), 1);
                                    if (absYaw > maxYaw)
                                    {
                                        if (isRequiredMaxYaw && absYaw > requiredMaxYaw)
                                        {
                                            isOutsideRequired = true;
                                        }
                                        isOutside = true;
                                        listOutside.Add("Yaw");
                                        listOutsideValue.Add(absYaw.ToString());
                                        listOutsideUnit.Add("°");
                                    }
                                }

                                if (isOutside)
                                {
                                    // With ShowOnlyApproval off, every outside image is listed.
                                    // With it on, only images that broke a required limit are
                                    // listed.
                                    if ((_positionEventGroup.ShowOnlyApproval.Data & isOutsideRequired) || (!_positionEventGroup.ShowOnlyApproval.Data))
                                    {
                                        AddPosition(image.Value, isOutsideRequired, listOutside, SelectImagesWhenCalculating, listOutsideValue, listOutsideUnit);
                                        if (isOutsideRequired)
                                        {
                                            numImagesOutside++;
                                        }
                                    }
                                }
                                else
                                {
                                    // An image inside all tolerances is marked OK on both flags,
                                    // and it loses its map highlight only while highlighting is
                                    // active.
                                    if (SelectImagesWhenCalculating)
                                    {
                                        image.Value.ParentIsHighlighted = false;
                                    }
                                    image.Value.IsPositionOK = true;
                                    image.Value.IsRequiredPositionOK = true;
                                }
                            }
                        }
                    }
                }
            }
            Info = $"Attitude will select {PositionList.Count} of {numImages} images. {numImagesOutside} of these requires approval.";

            // Signalled after every image flag has been written and the list is complete.
            _positionEventGroup.ImagesChanged.Signal();
            // The activity and the busy cursor are disposed in reverse order of creation at the
            // end of the pass.
            activity.Dispose();
            busyCursor.Dispose();
        }

        /// <summary>
        /// Marks the image as failing and, if asked, highlights it. IsRequiredPositionOK is false
        /// only when a required limit was broken. It then wraps the image with its reason, value
        /// and unit lists in a PositionViewModel.
        /// </summary>
        private void AddPosition(ImageData image, bool isOutsideRequired, List<string> outsideList, bool selectImages,
            List<string> valueList, List<string> unitList)
        {
            if (selectImages)
            {
                image.ParentIsHighlighted = true;
            }

            image.IsPositionOK = false;
            if (isOutsideRequired)
            {
                image.IsRequiredPositionOK = false;
            }
            else
            {
                image.IsRequiredPositionOK = true;
            }

            var newPosition = new PositionViewModel(image, isOutsideRequired, outsideList, _positionEventGroup,
                    valueList, unitList, _projectEventGroup.UsePhysicalCameraOrientation.Data);
            PositionList.Add(newPosition);
        }

        /// <summary>
        /// Signed difference a2 − a1 in degrees, wrapped into −180..180. Negative inputs are first
        /// shifted up by 360. C# % keeps the sign of the dividend, hence the two-sided correction.
        /// For example, a1 = 350 and a2 = 10 give −340 % 360 = −340, then +360 = 20. For a1 = −170
        /// (190) and a2 = 170 the result is −20.
        /// </summary>
        private double AngleDifference(double a1, double a2)
        {
            if (a1 < 0)
            {
                a1 += 360;
            }

            if (a2 < 0)
            {
                a2 += 360;
            }

            double d = (a2 - a1) % 360;
            if (d > 180)
            {
                d -= 360;
            }
            else if (d < -180)
            {
                d += 360;
            }

            return d;
        }

        #endregion

        #region Events

        /// <summary>
        /// The image is focused first. The project setting then decides whether its whole capture
        /// point or only the single image is selected on the map.
        /// </summary>
        private void OnShowImagesOnMap(PositionViewModel position)
        {
            string uniqueId = position.Image.UniqueID;
            _imageSelection.SetFocusedImage(uniqueId);
            if (_projectEventGroup.ShowAllImagesOfSameColorTypeOnMap.Data)
            {
                _imageSelection.SelectCapturePoints(new List<string> { uniqueId });
            }
            else
            {
                _imageSelection.SelectImages(new List<string> { uniqueId });
            }
        }

        /// <summary>
        /// Uses only the first selected entry of PositionList; with nothing selected the map is
        /// left unchanged.
        /// </summary>
        public void OnChangedEvent()
        {
            PositionViewModel? selectedPosition = PositionList.FirstOrDefault(x => x.IsSelected);
            if (selectedPosition is not null)
            {
                OnShowImagesOnMap(selectedPosition);
            }
        }

        /// <summary>
        /// Built once in the constructor and never replaced.
        /// </summary>
        public SettingsViewModel SettingsViewModel { get; }

        public bool ShowContent => _projectEventGroup.IsProjectLoaded.Data; // true if project is loaded

        /// <summary>
        /// Changes go through the base class Set helper so the bound summary text updates.
        /// </summary>
        public string Info
        {
            get => _info;

            set => Set(ref _info, value);
        }

        /// <summary>
        /// Filled by Calculate and emptied on project unload; SetApproveForAll and OnChangedEvent
        /// read it.
        /// </summary>
        public ObservableCollection<PositionViewModel> PositionList { get; set; } = new();

        /// <summary>
        /// Decides whether one image falls outside the snapshot filter and sets showApproved when a
        /// flagged required limit is broken. It checks pitch, roll, yaw, altitude, sun angle, speed
        /// and then GSD, and returns at the first required breach because the outcome cannot change
        /// after that. A plain tolerance breach keeps going, since a later check may still set
        /// showApproved.
        /// </summary>
        private bool CheckIsOutside(ImageData image, LinePass linePass, ref bool showApproved, ref Filter filter, ref double projectMaxPitch,
            ref double projectMaxRoll, ref double projectMaxYaw, ref double projectMaxAltitude, ref double projectMinAltitude,
            ref double projectMinSunAngle, ref double projectMaxSpeed, ref double projectMaxGsdMeters, ref double projectMinGsdMeters, 
            ref bool isProjectMaxPitch, ref bool isProjectMaxRoll, ref bool isProjectMaxYaw, ref bool isProjectMaxAltitude,
            ref bool isProjectMinAltitude, ref bool isProjectMinSunAngle, ref bool isProjectMaxSpeed, ref bool isProjectMaxGsd, ref bool isProjectMinGsd)
        {
            bool isOutside = false;

            // The camera test uses the filter's ShowAllCameras snapshot, so it matches the state
            // when the filter was built.
            if (!filter.ShowAllCameras && _projectEventGroup.SelectedCamera.Data != image.GetCorrectedCameraOrientation())
            {
                return false;
            }
            var linesYaw = _projectManager.WorkingSetPositionLimits.LineYaw;

            // pitch
            double absPitch = Math.Round(Math.Abs(image.LoggedImage.Position.Pitch), 1);
            if (absPitch > filter.MaxPitch)
            {
                if (isProjectMaxPitch && absPitch > projectMaxPitch)
                {
                    showApproved = true;
                }
                isOutside = true;
                if (showApproved)
                {
                    return isOutside;
                }
            }
            // roll
            double absRoll = Math.Round(Math.Abs(image.LoggedImage.Position.Roll), 1);
            if (absRoll > filter.MaxRoll)
            {
                if (isProjectMaxRoll && absRoll > projectMaxRoll)
                {
                    showApproved = true;
                }
                isOutside = true;
                if (showApproved)
                {
                    return isOutside;
                }
            }
            // yaw
            string uniqueKey = linePass.UniqueKey;
            if (linesYaw.ContainsKey(uniqueKey))
            {
                double optimalYaw = linesYaw[uniqueKey];
                double absYaw = Math.Round(Math.Abs(AngleDifference(image.LoggedImage.Position.Yaw, optimalYaw)), 1);
                if (absYaw > filter.MaxYaw)
                {
                    if (isProjectMaxYaw && absYaw > projectMaxYaw)
                    {
                        showApproved = true;
                    }
                    isOutside = true;
                    if (showApproved)
                    {
                        return isOutside;
                    }
                }
            }
            // altitude
            double absAltitude = Math.Round(image.LoggedImage.Position.Altitude);
            if (filter.MaxAltitude < absAltitude || filter.MinAltitude > absAltitude)
            {
                if ((isProjectMaxAltitude && absAltitude > projectMaxAltitude) || (isProjectMinAltitude && absAltitude < projectMinAltitude))
                {
                    showApproved = true;
                }
                isOutside = true;
                if (showApproved)
                {
                    return isOutside;
                }
            }
            // sun angle
            double absSunAngle = Math.Round(Math.Abs(image.SunAngleData), 1);
            if (absSunAngle < filter.MinSunAngle)
            {
                if ((isProjectMinSunAngle && absSunAngle < projectMinSunAngle))
                {
                    showApproved = true;
                }
                isOutside = true;
                if (showApproved)
                {
                    return isOutside;
                }
            }
            // speed
            double absSpeedKnots = Math.Round(Math.Abs(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(image.LoggedImage.GroundSpeed, SpeedUnit.Knots)));
            if (absSpeedKnots > filter.MaxSpeed)
            {
                if (isProjectMaxSpeed && absSpeedKnots > projectMaxSpeed)
                {
                    showApproved = true;
                }
                isOutside = true;
                if (showApproved)
                {
                    return isOutside;
                }
            }
            // gsd
            double absGsd = Math.Round(StandardToUiUnitConverter.GetDistanceInMeter(image.GsdFromFootprint, DistanceUnit.Centimeter), 3);
            if (filter.MaxGsdMeters < absGsd || filter.MinGsdMeters > absGsd)
            {
                if ((isProjectMaxGsd && absGsd > projectMaxGsdMeters) || (isProjectMinGsd && absGsd < projectMinGsdMeters))
                {
                    showApproved = true;
                }
                isOutside = true;
                if (showApproved)
                {
                    return isOutside;
                }
            }


            return isOutside;
        }

        #endregion

        #region Internal Class

        /// <summary>
        /// Immutable snapshot of the tolerances and display toggles. It lets
        /// UpdateSelectionToolList tell whether anything changed since the last pass.
        /// </summary>
        internal class Filter : IEquatable<Filter>
        {
            public Filter(double minAltitude, double maxAltitude, double maxPitch, double maxRoll, double maxYaw, double minSunAngle, double maxSpeed,
                double minGsdMeters, double maxGsdMeters, bool showAllCameras, bool showApproval)
            {
                MinAltitude = minAltitude;
                MaxAltitude = maxAltitude;
                MaxPitch = maxPitch;
                MaxRoll = maxRoll;
                MaxYaw = maxYaw;
                MinSunAngle = minSunAngle;
                MaxSpeed = maxSpeed;
                MinGsdMeters = minGsdMeters;
                MaxGsdMeters = maxGsdMeters;
                ShowAllCameras = showAllCameras;
                ShowApproval = showApproval;
            }

            internal double MinAltitude { get; }
            internal double MaxAltitude { get; }
            internal double MaxPitch { get; }
            internal double MaxRoll { get; }
            internal double MaxYaw { get; }
            internal double MinSunAngle { get; }
            internal double MaxSpeed { get; }
            internal double MinGsdMeters { get; }
            internal double MaxGsdMeters { get; }
            internal bool ShowAllCameras { get; }
            internal bool ShowApproval { get; }

            /// <summary>
            /// Compares all eleven fields. double.Equals treats NaN as equal to NaN, unlike ==. The
            /// call in UpdateSelectionToolList binds to this overload because _lastFilter is typed
            /// Filter?, and a null argument returns false.
            /// </summary>
            public bool Equals(Filter? other)
            {
                if (other is not null)
                {
                    if (MinAltitude.Equals(other.MinAltitude) && MaxAltitude.Equals(other.MaxAltitude) &&
                        MaxPitch.Equals(other.MaxPitch) && MaxRoll.Equals(other.MaxRoll) && MaxYaw.Equals(other.MaxYaw) && 
                        MinSunAngle.Equals(other.MinSunAngle) && MaxSpeed.Equals(other.MaxSpeed) && MinGsdMeters.Equals(other.MinGsdMeters) &&
                        MaxGsdMeters.Equals(other.MaxGsdMeters) &&
                        ShowAllCameras == other.ShowAllCameras &&
                        ShowApproval == other.ShowApproval)
                    {
                        return true;
                    }
                }

                return false;

            }
        }

        #endregion


        /// <summary>
        /// Set only by OnVisible and OnInvisible.
        /// </summary>
        public bool IsVisible { get; private set; }
        /// <summary>
        /// When true, Calculate and AddPosition change ParentIsHighlighted on the images. It is
        /// turned on when the tab becomes visible and off when it is hidden or the project unloads.
        /// </summary>
        public bool SelectImagesWhenCalculating { get; set; }
        /// <summary>
        /// Bound height of the settings row; SetSettingsHeight assigns it through the base class
        /// Set helper.
        /// </summary>
        public GridLength SettingsViewHeight
        {
            get => _settingsViewHeight;

            set => Set(ref _settingsViewHeight, value);
        }
    }
}
