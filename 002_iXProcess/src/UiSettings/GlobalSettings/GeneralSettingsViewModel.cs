/*
 * Exposes global UI and project preferences to a settings view; each property reads and writes the
 * Data of a shared data event in UiConfigurationEventGroup or ProjectEventGroup rather than a
 * field of its own. The constructor subscribes each of those events to one DataEventDispatcher
 * under an integer client id, and HandleDataEvent switches on that id to raise the matching
 * property-change notifications, so bindings refresh whenever a value changes. Dropdowns are fed
 * lists of enum names, and the selected string is parsed back to the enum on write. Restore,
 * import and export are passed on to Action fields that the owner assigns.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using MathNet.Numerics.LinearAlgebra;
using iXProcess.EventGroups;
using iXProcess.ImageAdjustment;
using iXProcess.UiImageTree;
using iXProcess.Utils;
using DalveRix.DataEvents;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace iXProcess.UiSettings.GlobalSettings
{
    internal class GeneralSettingsViewModel : ClosableViewModel, IDataEventHandler
    {
        public enum BrowserType
        {
            Folder,
            File
        }

        /// <summary>
        /// Declaration order gives these members the values 0 to 11, matching the literal client
        /// ids passed to Subscribe and switched on in HandleDataEvent; for example
        /// kUsePhysicalCameraOrientationEvent is 1, the id used for UsePhysicalCameraOrientation.
        /// </summary>
        private enum EventId
        {
            kScrollWheelZoomReversedEvent,
            kUsePhysicalCameraOrientationEvent,
            kRotationIn90StepEvent,
            kShowWizardOnOpenProjectEvent,
            kAltitudeUnit,
            kSpeedUnit,
            kWorkFlowToolbar,
            kShowButtons,
            kResourceMonitor,
            kTemplatesChanged,
            kUseBuiltinTerrainChanged,
            kUseGainMapAsDefaultChanged
        }

        private UiConfigurationEventGroup _uiConfigurationEventGroup;

        private ProjectEventGroup _projectEventGroup;

        /// <summary>
        /// Single handler passed to every Subscribe call below; the client id given with each
        /// subscription tells HandleDataEvent which event fired.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Assigned by whoever owns this view model; while null, OnRestore does nothing because it
        /// invokes with ?. (OpenImport and OpenExport behave the same).
        /// </summary>
        public Action OpenRestore;

        public Action OpenImport;

        public Action OpenExport;

        public ShowTagsViewModel ShowTagsViewModel { get; }

        public GeneralSettingsViewModel(ProgramOptions programOptions, UiConfigurationEventGroup uiConfigurationEventGroup, ProjectEventGroup projectEventGroup, ShowTagsViewModel showTagsViewModel)
            : base("Close")
        {
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _projectEventGroup = projectEventGroup;
            ShowTagsViewModel = showTagsViewModel;
            // Dispatcher.CurrentDispatcher belongs to the thread running this constructor, so this
            // object must be built on the thread whose dispatcher should deliver the event
            // callbacks.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            // Each id here must match a case label in HandleDataEvent; changing one side only
            // leaves the bound property without refreshes.
            _uiConfigurationEventGroup.ScrollWheelZoomReversedEvent.Subscribe(_dataEventDispatcher, 0);
            _uiConfigurationEventGroup.RotateImageIn90StepsEvent.Subscribe(_dataEventDispatcher, 2);
            _uiConfigurationEventGroup.ShowWizardOnOpenProject.Subscribe(_dataEventDispatcher, 3);
            _uiConfigurationEventGroup.AltitudeUnitDataEvent.Subscribe(_dataEventDispatcher, 4);
            _uiConfigurationEventGroup.SpeedUnitDataEvent.Subscribe(_dataEventDispatcher, 5);
            _uiConfigurationEventGroup.AdjustmentTemplateListChanged.Subscribe(_dataEventDispatcher, 9);
            _uiConfigurationEventGroup.UseGainMapAsDefault.Subscribe(_dataEventDispatcher, 11);
            _projectEventGroup.WorkflowToolbarVisibility.Subscribe(_dataEventDispatcher, 6);
            _projectEventGroup.ShowButtonsTitle.Subscribe(_dataEventDispatcher, 7);
            _projectEventGroup.ResourceMonitorVisibility.Subscribe(_dataEventDispatcher, 8);
            _projectEventGroup.UsePhysicalCameraOrientation.Subscribe(_dataEventDispatcher, 1);
            _projectEventGroup.UseBuiltInTerrain.Subscribe(_dataEventDispatcher, 10);
            // Read once; the property is get-only, so a later change to EnableGainMaps is not
            // reflected while this view model exists.
            IsDefaultUseGainMapVisible = programOptions.EnableGainMaps;
        }

        /// <summary>
        /// The dataEvent argument is not read: each case only names properties, and their getters
        /// re-read the current value from the event groups. An id with no case is ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case 0:
                    NotifyOfPropertyChange("ScrollWheelZoomReversed");
                    break;
                case 2:
                    NotifyOfPropertyChange("RotationIn90Steps");
                    break;
                case 1:
                    NotifyOfPropertyChange("UsePhysicalCameraOrientation");
                    break;
                case 3:
                    NotifyOfPropertyChange("ShowWizardOnProjectOpen");
                    break;
                // Both the option list and the selected item are raised so the dropdown refreshes
                // its choices and its selection.
                case 4:
                    NotifyOfPropertyChange("AltitudeUnit");
                    NotifyOfPropertyChange("OnAltitudeUnitDrop");
                    break;
                case 5:
                    NotifyOfPropertyChange("SpeedUnitList");
                    NotifyOfPropertyChange("OnSpeedUnitDrop");
                    break;
                case 6:
                    NotifyOfPropertyChange(() => ShowWorkflowToolbar);
                    break;
                case 7:
                    NotifyOfPropertyChange(() => ShowWorkflowToolbarButtonsTitles);
                    break;
                case 8:
                    NotifyOfPropertyChange(() => ShowResourceMonitor);
                    break;
                case 9:
                    NotifyOfPropertyChange(() => DefaultTemplateList);
                    NotifyOfPropertyChange(() => DefaultTemplateItem);
                    break;
                case 10:
                    NotifyOfPropertyChange(() => DefaultUseBuiltinTerrainList);
                    NotifyOfPropertyChange(() => DefaultUseBuiltinTerrainItem);
                    break;
                case 11:
                    NotifyOfPropertyChange(() => DefaultUseGainMap);
                    NotifyOfPropertyChange(() => DefaultUseGainMap);
                    break;
            }
        }

        /// <summary>
        /// The setter raises no notification itself; the view is refreshed through the client-id 0
        /// subscription handled in HandleDataEvent. The boolean properties below follow the same
        /// pattern.
        /// </summary>
        public bool ScrollWheelZoomReversed
        {
            get
            {
                return _uiConfigurationEventGroup.ScrollWheelZoomReversedEvent.Data;
            }
            set
            {
                _uiConfigurationEventGroup.ScrollWheelZoomReversedEvent.Data = value;
            }
        }

        public bool RotationIn90Steps
        {
            get
            {
                return _uiConfigurationEventGroup.RotateImageIn90StepsEvent.Data;
            }
            set
            {
                _uiConfigurationEventGroup.RotateImageIn90StepsEvent.Data = value;
            }
        }

        public bool UsePhysicalCameraOrientation
        {
            get
            {
                return _projectEventGroup.UsePhysicalCameraOrientation.Data;
            }
            set
            {
                _projectEventGroup.UsePhysicalCameraOrientation.Data = value;
            }
        }

        public bool ShowWizardOnProjectOpen
        {
            get
            {
                return _uiConfigurationEventGroup.ShowWizardOnOpenProject.Data;
            }
            set
            {
                _uiConfigurationEventGroup.ShowWizardOnOpenProject.Data = value;
            }
        }

        public bool ShowWorkflowToolbar
        {
            get
            {
                return _projectEventGroup.WorkflowToolbarVisibility.Data;
            }
            set
            {
                _projectEventGroup.WorkflowToolbarVisibility.Data = value;
            }
        }

        public bool ShowWorkflowToolbarButtonsTitles
        {
            get
            {
                return _projectEventGroup.ShowButtonsTitle.Data;
            }
            set
            {
                _projectEventGroup.ShowButtonsTitle.Data = value;
            }
        }

        public bool ShowResourceMonitor
        {
            get
            {
                return _projectEventGroup.ResourceMonitorVisibility.Data;
            }
            set
            {
                _projectEventGroup.ResourceMonitorVisibility.Data = value;
            }
        }

        /// <summary>
        /// Starts from every DistanceUnit name and removes Km, NauticalMile, Mile, Inch and
        /// Centimeter, so only the remaining units can be picked as altitude units. List.Remove
        /// does nothing for a name that is absent, and a new list is built on each read.
        /// </summary>
        public List<string> AltitudeUnit
        {
            get
            {
                List<string> result = Enum.GetValues(typeof(DistanceUnit)).Cast<DistanceUnit>().Select((DistanceUnit v) => v.ToString()).ToList();
                result.Remove(DistanceUnit.Km.ToString());
                result.Remove(DistanceUnit.NauticalMile.ToString());
                result.Remove(DistanceUnit.Mile.ToString());
                result.Remove(DistanceUnit.Inch.ToString());
                result.Remove(DistanceUnit.Centimeter.ToString());
                return result;
            }
        }

        public string OnAltitudeUnitDrop
        {
            get
            {
                // Returns the stored unit's enum name, which is the same string form that
                // AltitudeUnit lists, so the selection matches an entry.
                return _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data.ToString();
            }
            set
            {
                // Enum.Parse throws for a string that is not a DistanceUnit name; the dropdown
                // normally supplies names from AltitudeUnit.
                _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), value);
                NotifyOfPropertyChange("OnAltitudeUnitDrop");
                // The GSD unit follows the altitude unit and is written after it, so the
                // comparison sees the new value: picking Meter sets Centimeter, and picking any
                // other unit sets Inch.
                _uiConfigurationEventGroup.GsdUnitDataEvent.Data = ((_uiConfigurationEventGroup.AltitudeUnitDataEvent.Data == iXProcess.Utils.DistanceUnit.Meter) ? DistanceUnit.Centimeter : DistanceUnit.Inch);
            }
        }

        /// <summary>
        /// Raising AltitudeUnit makes the view call the getter again, which builds a fresh filtered
        /// list.
        /// </summary>
        public void OnPreviewDrop()
        {
            NotifyOfPropertyChange("AltitudeUnit");
        }

        /// <summary>
        /// Unlike AltitudeUnit, every SpeedUnit name is offered, with none removed.
        /// </summary>
        public List<string> SpeedUnitList => Enum.GetValues(typeof(SpeedUnit)).Cast<SpeedUnit>().Select((SpeedUnit v) => v.ToString()).ToList();

        public string OnSpeedUnitDrop
        {
            get
            {
                return _uiConfigurationEventGroup.SpeedUnitDataEvent.Data.ToString();
            }
            set
            {
                _uiConfigurationEventGroup.SpeedUnitDataEvent.Data = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), value);
                NotifyOfPropertyChange("OnSpeedUnitDrop");
            }
        }

        public void OnSpeedPreviewDrop()
        {
            NotifyOfPropertyChange("SpeedUnitList");
        }

        public void OnRestore()
        {
            OpenRestore?.Invoke();
        }

        public void OnImport()
        {
            OpenImport?.Invoke();
        }

        public void OnExport()
        {
            OpenExport?.Invoke();
        }

        /// <summary>
        /// Template names are projected from the current template list on each read; client id 9
        /// refreshes this list and the selected item together.
        /// </summary>
        public List<string> DefaultTemplateList
        {
            get
            {
                return _uiConfigurationEventGroup.AdjustmentTemplateList.Select((AdjustmentTemplate l) => l.Name).ToList();
            }
        }

        public string DefaultTemplateItem
        {
            get
            {
                return _uiConfigurationEventGroup.DefaultAdjustmentTemplate.Data;
            }
            // Stores whatever name is given; nothing here checks that it appears in
            // DefaultTemplateList.
            set
            {
                _uiConfigurationEventGroup.DefaultAdjustmentTemplate.Data = value;
                NotifyOfPropertyChange("DefaultTemplateItem");
            }
        }

        /// <summary>
        /// The display strings are taken from the list's Values; the setter below maps a chosen
        /// string back to its key.
        /// </summary>
        public List<string> DefaultUseBuiltinTerrainList => _projectEventGroup.UseBuiltInTerrainList.Values.ToList();

        public string DefaultUseBuiltinTerrainItem
        {
            get
            {
                // The current UseBuiltInTerrain value is used as the key to fetch its display
                // string.
                return _projectEventGroup.UseBuiltInTerrainList[_projectEventGroup.UseBuiltInTerrain.Data];
            }
            set
            {
                // This is a reverse lookup by display text. If no entry matches, FirstOrDefault
                // yields a default KeyValuePair whose Key is the enum's zero value, and that value
                // is stored.
                KeyValuePair<UseBuiltInTerrain, string> keyValuePair = _projectEventGroup.UseBuiltInTerrainList.FirstOrDefault((KeyValuePair<UseBuiltInTerrain, string> u) => u.Value == value);
                _projectEventGroup.UseBuiltInTerrain.Data = keyValuePair.Key;
            }
        }

        public bool IsDefaultUseGainMapVisible { get; }

        public bool DefaultUseGainMap
        {
            get
            {
                return _uiConfigurationEventGroup.UseGainMapAsDefault.Data;
            }
            set
            {
                _uiConfigurationEventGroup.UseGainMapAsDefault.Data = value;
                // Raises the change right away, and also again when client id 11 fires.
                NotifyOfPropertyChange(() => DefaultUseGainMap);
            }
        }

        /// <summary>
        /// Re-raises the selected template so the dropdown re-reads and shows the stored name.
        /// </summary>
        public void OnPreviewDefaults()
        {
            NotifyOfPropertyChange(() => DefaultTemplateItem);
        }

        public void OnPreviewUseBuiltInTerrain()
        {
            NotifyOfPropertyChange(() => DefaultUseBuiltinTerrainItem);
        }

        public BrowserType Type { get; set; }
    }
}
