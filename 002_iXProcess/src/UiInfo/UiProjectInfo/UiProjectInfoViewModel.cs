/*
 * Builds and refreshes a tab that shows a project's flight requirements and the limits actually
 * reached by the project. The constructor subscribes one DataEventDispatcher to project and unit
 * events, then assembles a tree of settings sections, groups and items. Editable requirement items
 * are bound directly to project data events, while the read-only limit items are filled in by the
 * update methods. HandleDataEvent is the single entry point for those events: it maps each client
 * id to a refresh of the full-set limits, the working-set limits, the planned overlap or the
 * oblique group's visibility. Shared state is the three cached display units, which every limit
 * refresh reads when converting values.
 */
using System;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using iXProcess.FlightPlanUtils;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.UiSettings.DataObjectSettings;
using iXProcess.UiSettings.ReadOnly;
using iXProcess.Utils;
using DalveRix.DataObjects;

namespace iXProcess.UiInfo.UiProjectInfo;

internal class UiProjectInfoViewModel : PropertyChangedBase, IDataEventHandler, ITabViewModel
{
    /// <summary>
    /// Client ids given to the dispatcher on subscribe and switched on in HandleDataEvent; the cast
    /// to int uses member order, so kProjectLoadedEvent is 0 and kFullsetLimitsUpdatedEvent is 7.
    /// </summary>
    private enum EventId
    {
        kProjectLoadedEvent,
        kLimitsUpdatedEvent,
        kOverlapUpdatedEvent,
        /// <summary>
        /// Three unit ids that share one handling path: cache the new unit, then recompute both
        /// limit groups.
        /// </summary>
        kAltitudeUnit,
        kSpeedUnit,
        kGsdUnit,
        /// <summary>
        /// Also used for IsProjectAnalyzed, so either event re-checks whether the oblique overlap
        /// group is shown.
        /// </summary>
        kRequiredCameraSystem,
        kFullsetLimitsUpdatedEvent,
    }

    /// <summary>
    /// Routes every subscribed event back to HandleDataEvent, tagged with the EventId given at
    /// subscription.
    /// </summary>
    private DataEventDispatcher _dispatcher;
    private readonly ProjectManager _projectManager;
    private readonly ProjectEventGroup _projectEventGroup;
    private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
    private FlightPlanAnalyzer _flightPlanAnalyzer;
    /// <summary>
    /// Starts true but the constructor sets it to false at once; content appears only after a
    /// project-loaded event reports a loaded project.
    /// </summary>
    private bool _showContent = true;
    /// <summary>
    /// Stays true until a loaded project or a limits update arrives, so the info text is visible
    /// first.
    /// </summary>
    private bool _showInfo = true;
    private string _info;
    /// <summary>
    /// Read-only limit items, filled by UpdateOverlapPlannedRequirements, UpdateLimits and
    /// UpdateWorkingSetLimits; they are fields because those methods rewrite their Value and Unit
    /// after construction.
    /// </summary>
    private readonly SettingsReadOnlyValueViewModel<int> _projectPlannedOverlap;
    private readonly SettingsReadOnlyValueViewModel<int> _projectPlannedSidelap;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMaxPitch;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMaxRoll;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMaxYaw;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMinAltitude;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMaxAltitude;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMinSunAngle;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMaxSpeed;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMinGsd;
    private readonly SettingsReadOnlyValueViewModel<double> _projectMaxGsd;
    /// <summary>
    /// Working-set counterparts of the full-set items above, written only by
    /// UpdateWorkingSetLimits.
    /// </summary>
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMaxPitch;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMaxRoll;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMaxYaw;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMinAltitude;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMaxAltitude;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMinSunAngle;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingSpeed;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMinGsd;
    private readonly SettingsReadOnlyValueViewModel<double> _projectWorkingMaxGsd;
    
    /// <summary>
    /// Cached display units; the limit updates read these instead of the events so every item in
    /// one refresh uses the same unit.
    /// </summary>
    private DistanceUnit _altitudeUnit;
    private DistanceUnit _gsdUnit;
    private SpeedUnit _speedUnit;
    
    /// <summary>
    /// Data objects behind the editable altitude, speed and GSD requirements, bound to the
    /// project's required-value events.
    /// </summary>
    private NumericDataObject<double> _minAltitudeDataObject;
    private NumericDataObject<double> _maxAltitudeDataObject;
    private NumericDataObject<double> _maxSpeedDataObject;
    private NumericDataObject<double> _minGsdDataObject;
    private NumericDataObject<double> _maxGsdDataObject;
    /// <summary>
    /// Kept as a field so HandleDataEvent can toggle its visibility when the camera system or
    /// analysis state changes.
    /// </summary>
    private SettingsGroupViewModel _obliqueOverlapGroup;

    public UiProjectInfoViewModel(ProjectManager projectManager, ProjectEventGroup projectEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup)
    {
        _projectManager = projectManager;
        _projectEventGroup = projectEventGroup;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        // Initial message shown while no project is loaded; ShowContent is hidden so only the info
        // text appears.
        Info = "Project is not loaded";
        ShowContent = false;
        // Dispatcher.CurrentDispatcher is the dispatcher of the thread running this constructor,
        // so that is the dispatcher the DataEventDispatcher receives, at Normal priority.
        _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kProjectLoadedEvent);
        _projectEventGroup.PositionLimitsUpdated.Subscribe(_dispatcher, (int)EventId.kLimitsUpdatedEvent);
        _projectEventGroup.FullsetPositionLimitsUpdated.Subscribe(_dispatcher, (int)EventId.kFullsetLimitsUpdatedEvent);
        _projectEventGroup.OverlapRequirementUpdated.Subscribe(_dispatcher, (int)EventId.kOverlapUpdatedEvent);
        _projectEventGroup.RequiredCameraSystem.Subscribe(_dispatcher, (int)EventId.kRequiredCameraSystem);
        _projectEventGroup.IsProjectAnalyzed.Subscribe(_dispatcher, (int)EventId.kRequiredCameraSystem);
        _uiConfigurationEventGroup.AltitudeUnitDataEvent.Subscribe(_dispatcher, (int)EventId.kAltitudeUnit);
        _uiConfigurationEventGroup.SpeedUnitDataEvent.Subscribe(_dispatcher, (int)EventId.kSpeedUnit);
        _uiConfigurationEventGroup.GsdUnitDataEvent.Subscribe(_dispatcher, (int)EventId.kGsdUnit);
        // The units are read here, before the read-only items are built below, because those items
        // take their first Unit text from these fields.
        _altitudeUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
        _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
        _gsdUnit = _uiConfigurationEventGroup.GsdUnitDataEvent.Data;

        // Root of the settings tree exposed as RequirementsViewModel; sections take an event that
        // holds their expanded state.
        SettingsViewModel requirementsViewModel = new("Requirements");
        SettingsSectionViewModel positionRequirementsSection = new("Position Requirements", _uiConfigurationEventGroup.ExpandPositionRequirements);
        requirementsViewModel.AddSection(positionRequirementsSection);
        SettingsSectionViewModel overlapRequirementsSection = new("Overlap Requirements", _uiConfigurationEventGroup.ExpandOverlapRequirements);
        requirementsViewModel.AddSection(overlapRequirementsSection);
        
        SettingsGroupViewModel cameraGroup = new("Camera System");
        positionRequirementsSection.AddGroup(cameraGroup);
        // Drop-down bound to RequiredCameraSystem, listing the CameraSystems enum.
        cameraGroup.AddSetting(new SettingsDropDownViewModel(new EnumListDataObject<CameraSystems>("System", _projectEventGroup.RequiredCameraSystem)));
        
        SettingsGroupViewModel attitudeGroup = new("Attitude");
        positionRequirementsSection.AddGroup(attitudeGroup);
        // Altitude requirements use a converted view model with a check box from
        // IsRequiredMinAltitude; the converter comes from the altitude unit event and "{0:f0}"
        // shows no decimals, for example 152.7 as 153.
        _minAltitudeDataObject = new NumericDataObject<double>("Min. Altitude", _projectEventGroup.RequiredMinAltitude) { StepValue = 1.0 };
        SettingsConvertedNumericWithCheckBoxViewModel<double, double> minAltitudeViewModel = new(_minAltitudeDataObject, _projectEventGroup.IsRequiredMinAltitude, iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.AltitudeUnitDataEvent), "{0:f0}") { ShowSlider = false };
        // The handler's callback updates this item's unit text whenever the altitude unit changes;
        // the instance itself is not stored.
        _ = new iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler(_uiConfigurationEventGroup.AltitudeUnitDataEvent, unitString =>
        {
            minAltitudeViewModel.Unit = unitString;
        });
        attitudeGroup.AddSetting(minAltitudeViewModel);
        _maxAltitudeDataObject = new NumericDataObject<double>("Max. Altitude", _projectEventGroup.RequiredMaxAltitude) { StepValue = 1.0 };
        SettingsConvertedNumericWithCheckBoxViewModel<double, double> maxAltitudeViewModel = new(_maxAltitudeDataObject, _projectEventGroup.IsRequiredMaxAltitude, iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.AltitudeUnitDataEvent), "{0:f0}") { ShowSlider = false };
        _ = new iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler(_uiConfigurationEventGroup.AltitudeUnitDataEvent, unitString =>
        {
            maxAltitudeViewModel.Unit = unitString;
        });
        attitudeGroup.AddSetting(maxAltitudeViewModel);
        // Sun angle and the attitude deviations below have a fixed degree unit, so they use the
        // plain numeric item from CreateSettings rather than a unit converter.
        attitudeGroup.AddSetting(CreateSettings("Min. Sun Angle", _projectEventGroup.RequiredMinSunAngle, _projectEventGroup.IsRequiredMinSunAngle, 1.0, "°"));
        // Speed uses the speed unit event for both the converter and the unit text; "{0:0.##}"
        // shows up to two decimals, so 12.5 displays as 12.5 and 12.0 as 12.
        _maxSpeedDataObject = new NumericDataObject<double>("Max. Speed", _projectEventGroup.RequiredMaxSpeed) { StepValue = 1.0 };
        SettingsConvertedNumericWithCheckBoxViewModel<double, double> maxSpeedViewModel = new(_maxSpeedDataObject, _projectEventGroup.IsRequiredMaxSpeed, iXProcess.EventHandlers.Settings.SpeedUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.SpeedUnitDataEvent), "{0:0.##}") { ShowSlider = false };
        _ = new iXProcess.EventHandlers.Settings.SpeedUnitTextEventHandler(_uiConfigurationEventGroup.SpeedUnitDataEvent, unitString =>
        {
            maxSpeedViewModel.Unit = unitString;
        });
        attitudeGroup.AddSetting(maxSpeedViewModel);
        
        SettingsGroupViewModel positionGroup = new("Airplane Position");
        positionRequirementsSection.AddGroup(positionGroup);
        // Deviations step by 0.1 degree, finer than the 1.0 step used for sun angle.
        positionGroup.AddSetting(CreateSettings("Max. Pitch Deviation", _projectEventGroup.RequiredMaxPitchDeviation, _projectEventGroup.IsRequiredMaxPitchDeviation, 0.1, "°"));
        positionGroup.AddSetting(CreateSettings("Max. Roll Deviation", _projectEventGroup.RequiredMaxRollDeviation, _projectEventGroup.IsRequiredMaxRollDeviation, 0.1, "°"));
        positionGroup.AddSetting(CreateSettings("Max. Yaw Variation", _projectEventGroup.RequiredMaxYawDeviation, _projectEventGroup.IsRequiredMaxYawDeviation, 0.1, "°"));

        SettingsGroupViewModel nadirOverlapGroup = new("Nadir Camera");
        overlapRequirementsSection.AddGroup(nadirOverlapGroup);
        // Overlap and side-lap requirements step by 5 and carry no unit text.
        nadirOverlapGroup.AddSetting(CreateSettings("Min. Overlap", _projectEventGroup.RequiredNadirOverlap, _projectEventGroup.IsRequiredNadirOverlap, 5));
        nadirOverlapGroup.AddSetting(CreateSettings("Min. Sidelap", _projectEventGroup.RequiredNadirSidelap, _projectEventGroup.IsRequiredNadirSidelap, 5));
        // The oblique group starts in the tree; its visibility is set later from
        // ProjectManager.AnyOblique.
        _obliqueOverlapGroup = new SettingsGroupViewModel("Oblique Cameras");
        overlapRequirementsSection.AddGroup(_obliqueOverlapGroup);        
        _obliqueOverlapGroup.AddSetting(CreateSettings("Min. Overlap", _projectEventGroup.RequiredObliqueOverlap, _projectEventGroup.IsRequiredObliqueOverlap, 5));
        _obliqueOverlapGroup.AddSetting(CreateSettings("Min. Sidelap", _projectEventGroup.RequiredObliqueSidelap, _projectEventGroup.IsRequiredObliqueSidelap, 5));

        // The GSD group is added to the position requirements section, not the overlap section.
        SettingsGroupViewModel gsdGroup = new SettingsGroupViewModel("GSD");
        positionRequirementsSection.AddGroup(gsdGroup);        
        // GSD requirements step by 0.1 and use the GSD unit event, which is separate from the
        // altitude unit event.
        _minGsdDataObject = new NumericDataObject<double>("Min. Footprint GSD", _projectEventGroup.RequiredMinGsd) { StepValue = 0.1 };
        SettingsConvertedNumericWithCheckBoxViewModel<double, double> minGsdViewModel = new(_minGsdDataObject, _projectEventGroup.IsRequiredMinGsd, iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.GsdUnitDataEvent), "{0:0.##}") { ShowSlider = false };
        _ = new iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler(_uiConfigurationEventGroup.GsdUnitDataEvent, unitString =>
        {
            minGsdViewModel.Unit = unitString;
        });
        _maxGsdDataObject = new NumericDataObject<double>("Max. Footprint GSD", _projectEventGroup.RequiredMaxGsd) { StepValue = 0.1 };
        SettingsConvertedNumericWithCheckBoxViewModel<double, double> maxGsdViewModel = new(_maxGsdDataObject, _projectEventGroup.IsRequiredMaxGsd, iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler.CreateUnitConverter(_uiConfigurationEventGroup.GsdUnitDataEvent), "{0:0.##}") { ShowSlider = false };
        _ = new iXProcess.EventHandlers.Settings.DistanceUnitTextEventHandler(_uiConfigurationEventGroup.GsdUnitDataEvent, unitString =>
        {
            maxGsdViewModel.Unit = unitString;
        });
        gsdGroup.AddSetting(minGsdViewModel);
        gsdGroup.AddSetting(maxGsdViewModel);

        // Read-only section showing the planned overlap and the full-set and working-set limits.
        SettingsSectionViewModel limitsSection = new("Actual Project Limits", _uiConfigurationEventGroup.ExpandProjectLimits);
        requirementsViewModel.AddSection(limitsSection);
        SettingsGroupViewModel overlapGroup = new("Overlap / Side-lap");
        limitsSection.AddGroup(overlapGroup);
        // "D2" pads integers to at least two digits, so 5 shows as "05" and 80 as "80"; the
        // initial value is read from the project manager now and refreshed by
        // UpdateOverlapPlannedRequirements.
        _projectPlannedOverlap = new SettingsReadOnlyValueViewModel<int>("Planned Overlap Requirement", _projectManager.FlightPlanOverlapRequirement, "D2");
        overlapGroup.AddSetting(_projectPlannedOverlap);
        _projectPlannedSidelap = new SettingsReadOnlyValueViewModel<int>("Planned Side-lap Requirement", _projectManager.FlightPlanSidelapRequirement, "D2");
        overlapGroup.AddSetting(_projectPlannedSidelap);
        
        SettingsGroupViewModel fullsetGroup = new("Full Set");
        limitsSection.AddGroup(fullsetGroup);
        // Limit items start at 0; "0.#" shows at most one decimal (2.46 as 2.5), "0" shows none.
        _projectMaxPitch = new SettingsReadOnlyValueViewModel<double>("Max. Pitch Deviation", 0, "0.#") { Unit = "°" };
        _projectMaxRoll = new SettingsReadOnlyValueViewModel<double>("Max. Roll Deviation", 0, "0.#") { Unit = "°" };
        _projectMaxYaw = new SettingsReadOnlyValueViewModel<double>("Max. Yaw Variation", 0, "0.#") { Unit = "°" };
        // Unit text comes from the cached unit so it is correct before the first refresh;
        // UpdateLimits rewrites it on each call.
        _projectMinAltitude = new SettingsReadOnlyValueViewModel<double>("Min. Altitude", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit) };
        _projectMaxAltitude = new SettingsReadOnlyValueViewModel<double>("Max. Altitude", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit) };
        _projectMinSunAngle = new SettingsReadOnlyValueViewModel<double>("Min. Sun Angle", 0, "0.#") { Unit = "°" };
        _projectMaxSpeed = new SettingsReadOnlyValueViewModel<double>("Max. Speed", 0, "0") { Unit = StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit) };
        _projectMinGsd = new SettingsReadOnlyValueViewModel<double>("Min. Footprint GSD", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit) };
        _projectMaxGsd = new SettingsReadOnlyValueViewModel<double>("Max. Footprint GSD", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit) };
        fullsetGroup.AddSetting(_projectMaxPitch);
        fullsetGroup.AddSetting(_projectMaxRoll);
        fullsetGroup.AddSetting(_projectMaxYaw);
        fullsetGroup.AddSetting(_projectMinAltitude);
        fullsetGroup.AddSetting(_projectMaxAltitude);
        fullsetGroup.AddSetting(_projectMinSunAngle);
        fullsetGroup.AddSetting(_projectMaxSpeed);
        fullsetGroup.AddSetting(_projectMinGsd);
        fullsetGroup.AddSetting(_projectMaxGsd);
        
        // Built the same way as the full set but filled only by UpdateWorkingSetLimits.
        SettingsGroupViewModel workingsetGroup = new("Working Set");
        limitsSection.AddGroup(workingsetGroup);
        _projectWorkingMaxPitch = new SettingsReadOnlyValueViewModel<double>("Max. Pitch Deviation", 0, "0.#") { Unit = "°" };
        _projectWorkingMaxRoll = new SettingsReadOnlyValueViewModel<double>("Max. Roll Deviation", 0, "0.#") { Unit = "°" };
        _projectWorkingMaxYaw = new SettingsReadOnlyValueViewModel<double>("Max. Yaw Variation", 0, "0.#") { Unit = "°" };
        _projectWorkingMinAltitude = new SettingsReadOnlyValueViewModel<double>("Min. Altitude", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit) };
        _projectWorkingMaxAltitude = new SettingsReadOnlyValueViewModel<double>("Max. Altitude", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit) };
        _projectWorkingMinSunAngle = new SettingsReadOnlyValueViewModel<double>("Min. Sun Angle", 0, "0.#") { Unit = "°" };
        _projectWorkingSpeed = new SettingsReadOnlyValueViewModel<double>("Max. Speed", 0, "0") { Unit = StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit) };
        _projectWorkingMinGsd = new SettingsReadOnlyValueViewModel<double>("Min. Footprint GSD", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit) };
        _projectWorkingMaxGsd = new SettingsReadOnlyValueViewModel<double>("Max. Footprint GSD", 0, "0") { Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit) };
        workingsetGroup.AddSetting(_projectWorkingMaxPitch);
        workingsetGroup.AddSetting(_projectWorkingMaxRoll);
        workingsetGroup.AddSetting(_projectWorkingMaxYaw);
        workingsetGroup.AddSetting(_projectWorkingMinAltitude);
        workingsetGroup.AddSetting(_projectWorkingMaxAltitude);
        workingsetGroup.AddSetting(_projectWorkingMinSunAngle);
        workingsetGroup.AddSetting(_projectWorkingSpeed);
        workingsetGroup.AddSetting(_projectWorkingMinGsd);
        workingsetGroup.AddSetting(_projectWorkingMaxGsd);
        
        // Assigned last so the exposed tree is complete when it is read.
        RequirementsViewModel = requirementsViewModel;
    }

    public SettingsViewModel RequirementsViewModel { get; }

    /// <summary>
    /// No work on tab visibility changes; all refreshes are event driven.
    /// </summary>
    public void OnVisible()
    {
    }

    public void OnInvisible()
    {
    }

    /// <summary>
    /// Creates a numeric item with a check box for values that need no unit conversion; unit
    /// defaults to null, which the overlap items use to show no unit.
    /// </summary>
    private Settings2Item CreateSettings<T>(string name, DataEvent<T> dataEvent, DataEvent<bool> isCheckedEvent, T step, string unit = null)
    {
        NumericDataObject<T> dataObject = new NumericDataObject<T>(name, dataEvent) { StepValue = step };
        return new SettingsNumericWithCheckBoxViewModel<T>(dataObject, isCheckedEvent) { ShowSlider = false, Unit = unit };
    }

    /// <summary>
    /// Runs for each subscribed event; clientId is the EventId given at subscription, and every
    /// case reads current data from the event groups or ProjectManager rather than from dataEvent.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kProjectLoadedEvent:
                // A false value means the project was unloaded; only visibility changes, and the
                // limit items keep their last values.
                if (!_projectEventGroup.IsProjectLoaded.Data)
                {
                    OnUnloadProject();
                    break;
                }
                
                // A load refreshes the full set and the planned overlap but not the working set,
                // which changes on kLimitsUpdatedEvent.
                UpdateLimits();
                UpdateOverlapPlannedRequirements();
                ShowContent = true;
                ShowInfo = false;
                break;
            // Position limit updates refresh only the working set and hide the info text, even if
            // content is still hidden.
            case EventId.kLimitsUpdatedEvent:
                UpdateWorkingSetLimits();
                ShowInfo = false;
                break;
            case EventId.kOverlapUpdatedEvent:
                UpdateOverlapPlannedRequirements();
                break;
            // Each unit change caches the new unit and recomputes both limit groups, since values
            // and unit texts both depend on it; the planned overlap has no unit and is left alone.
            case EventId.kAltitudeUnit:
                _altitudeUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
                UpdateLimits();
                UpdateWorkingSetLimits();
                break;
            case EventId.kSpeedUnit:
                _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
                UpdateLimits();
                UpdateWorkingSetLimits();
                break;
            case EventId.kGsdUnit:
                _gsdUnit = _uiConfigurationEventGroup.GsdUnitDataEvent.Data;
                UpdateLimits();
                UpdateWorkingSetLimits();
                break;
            case EventId.kRequiredCameraSystem:
                // AnyOblique is read from the project manager at the time of the event, so both
                // the camera-system and analyzed events show or hide the group from the same
                // source.
                _obliqueOverlapGroup.IsVisible = _projectManager.AnyOblique;
                break;
            case EventId.kFullsetLimitsUpdatedEvent:
                UpdateLimits();
                break;
        }
    }

    /// <summary>
    /// Converts the full-set limits into display values; angles are copied unchanged, while
    /// altitude, speed and GSD are converted with the cached units and rounded to whole numbers.
    /// </summary>
    private void UpdateLimits()
    {
        _projectMaxPitch.Value = _projectManager.FullSetPositionLimits.ProjectMaxPitch;
        _projectMaxRoll.Value = _projectManager.FullSetPositionLimits.ProjectMaxRoll;
        _projectMaxYaw.Value = _projectManager.FullSetPositionLimits.ProjectMaxYaw;
        // Math.Round uses banker's rounding by default, so a converted 120.5 becomes 120 and 121.5
        // becomes 122.
        _projectMinAltitude.Value = Math.Round(StandardToUiUnitConverter.GetDistance(_projectManager.FullSetPositionLimits.ProjectMinAltitude, _altitudeUnit));
        // The unit text is rewritten on every call so it matches a unit that changed since the
        // item was built.
        _projectMinAltitude.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit);
        _projectMaxAltitude.Value = Math.Round(StandardToUiUnitConverter.GetDistance(_projectManager.FullSetPositionLimits.ProjectMaxAltitude, _altitudeUnit));
        _projectMaxAltitude.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit);
        _projectMinSunAngle.Value = _projectManager.FullSetPositionLimits.ProjectMinSunAngle;
        // The project speed is treated as knots, converted to meters per second and then into the
        // display unit; at 100 knots the middle value is about 51.4 m/s.
        var speedInMeterPerSecond = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(_projectManager.FullSetPositionLimits.ProjectMaxSpeed, SpeedUnit.Knots);
        _projectMaxSpeed.Value = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(speedInMeterPerSecond, _speedUnit));
        _projectMaxSpeed.Unit = StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit);
        // The project GSD is treated as centimeters and goes through meters before the display
        // unit; the rounded result is stored in a local and then assigned.
        var minGsd = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_projectManager.FullSetPositionLimits.ProjectMinGsd, DistanceUnit.Centimeter), _gsdUnit));
        _projectMinGsd.Value = minGsd; 
        _projectMinGsd.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit);
        var maxGsd = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_projectManager.FullSetPositionLimits.ProjectMaxGsd, DistanceUnit.Centimeter), _gsdUnit));
        _projectMaxGsd.Value = maxGsd; 
        _projectMaxGsd.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit);
    }
    
    /// <summary>
    /// Mirrors UpdateLimits for WorkingSetPositionLimits, writing the working-set items with the
    /// same conversions, units and rounding.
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
        // Same knots-to-meters-per-second path as the full set, so both groups show speed in the
        // same unit.
        var speedInMeterPerSecond = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(_projectManager.WorkingSetPositionLimits.ProjectMaxSpeed, SpeedUnit.Knots);
        _projectWorkingSpeed.Value = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(speedInMeterPerSecond, _speedUnit));
        _projectWorkingSpeed.Unit = StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit);
        var minGsd = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_projectManager.WorkingSetPositionLimits.ProjectMinGsd, DistanceUnit.Centimeter), _gsdUnit));
        _projectWorkingMinGsd.Value = minGsd; 
        _projectWorkingMinGsd.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit);
        var maxGsd = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(_projectManager.WorkingSetPositionLimits.ProjectMaxGsd, DistanceUnit.Centimeter), _gsdUnit));
        _projectWorkingMaxGsd.Value = maxGsd; 
        _projectWorkingMaxGsd.Unit = StandardToUiUnitConverter.GetDistanceUnitText(_gsdUnit);
    }
    
    /// <summary>
    /// Copies the planned overlap and side-lap integers with no conversion; "D2" formatting applies
    /// at display.
    /// </summary>
    private void UpdateOverlapPlannedRequirements()
    {
        _projectPlannedOverlap.Value = _projectManager.FlightPlanOverlapRequirement;
        _projectPlannedSidelap.Value = _projectManager.FlightPlanSidelapRequirement;
    }

    /// <summary>
    /// Shows the info text in place of the content; Info is not changed here, so it shows whatever
    /// message was last set.
    /// </summary>
    private void OnUnloadProject()
    {
        ShowContent = false;
        ShowInfo = true;
    }

    public bool ShowContent
    {
        get => _showContent;
        // Caliburn.Micro's Set stores the value and raises a property change only when the value
        // differs.
        set => Set(ref _showContent, value);
    }

    public bool ShowInfo
    {
        get => _showInfo;
        set => Set(ref _showInfo, value);
    }

    public string Info
    {
        get => _info;
        set => Set(ref _info, value);
    }

    /// <summary>
    /// Setting null switches the info text to the not-analyzed message and hides content; a
    /// non-null value is only stored and does not change visibility.
    /// </summary>
    public FlightPlanAnalyzer FlightPlan
    {
        get => _flightPlanAnalyzer;
        set
        {
            _flightPlanAnalyzer = value;
            if (null == _flightPlanAnalyzer)
            {
                Info = "Project is not analyzed";
                ShowContent = false;
                return;
            }
        }
    }
}
