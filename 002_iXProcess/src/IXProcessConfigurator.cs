/*
 * Builds and wires the whole application at startup, then shows the first window. The constructor
 * runs in a fixed order. It sets up popups, the progress bar and keyboard routing, then creates
 * the settings storage and registers each persisted setting in an event group. Next it checks
 * licenses and either shows only the license window or goes on to set up the image SDK, copy
 * bundled files and build the managers and the main window view model. Its last step picks the
 * welcome screen or the main window. Terminate is handed to both windows; it shuts the application
 * down once and backs up the settings storage last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using EngineUtils;
using P1.ImageSdk;
using P1License;
using DalveRix.DataEventStorage;
using DalveRix.Logging;
using DalveRix.Utils;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiProgressBarDialog.Apartment;
using P1WindowsFoundation.Utils;
using P1WindowsFoundation.Window;
using iXProcess.Calibrations;
using iXProcess.EventGroups;
using iXProcess.ImportFormats;
using iXProcess.Logging;
using iXProcess.PreviewsManagement;
using iXProcess.Project;
using iXProcess.ProcessingEngine;
using iXProcess.SummaryExport;
using iXProcess.ThumbnailBatchEngine;
using iXProcess.UiInfo.UiImageInfo;
using iXProcess.UiLicense;
using iXProcess.UiMainWindow;
using iXProcess.UiWelcomeScreen;
using iXProcess.Utils;
using ImageEngine;
using ImageEngine.Contract;
using DalveRix.Localization;
using DalveRix.DataObjects;
using DalveRix.DataEvents;
using iXProcess.KeyboardManager;
using Logger = DalveRix.Logging.Logger;

namespace iXProcess
{
	/// <summary>
	/// Does all its work in the constructor and keeps only what Terminate needs afterwards: the
	/// settings storage and a re-entry flag.
	/// </summary>
	class IXProcessConfigurator
	{
		/// <summary>
		/// Static, so every instance shares one storage. It is assigned in the constructor before
		/// anything is registered, and Terminate backs it up as its final step.
		/// </summary>
		private static DataEventStorage _storage;
		/// <summary>
		/// Kept as a field because the license, test-mode and gain-map steps later in the
		/// constructor still change its values after registration.
		/// </summary>
		private UiConfigurationEventGroup _uiConfigurationEventGroup;
		/// <summary>
		/// Set by the first call to Terminate so that later calls return without repeating the
		/// shutdown sequence.
		/// </summary>
		private bool _isTerminating;

		/// <summary>
		/// The progress argument is the splash screen's progress sink, version is only logged and
		/// passed on, and args supplies the command line used for license mode, test mode, CPU mode
		/// and the choice of first window.
		/// </summary>
		public IXProcessConfigurator(UiSplashScreen.IProgress progress, ApplicationVersion version, StartupEventArgs args)
		{
			Logger.LogInformation($"iX Process Version: {version.major}.{version.minor}.{version.build} {version.releaseType}");

			// One window manager is shared by the popup service, the license window, the welcome
			// screen, the project manager and the main window.
			var windowManager = new WindowManager();

			var keyboardManager = new iXProcessKeyboardManager();

			// Initialized before anything else that might raise a popup, so later steps in startup
			// can report through it.
			PopupMessage.Init(new MessageBoxService(windowManager, "Popup.Title", "Popup.Message"));

			// The progress view model is registered with the multi-progress bar, given a shutdown
			// job in Terminator (which Terminate runs through Terminator.OnTerminate) and made a
			// keyboard client.
			var progressViewModel = ProgressViewModel.Create(keyboardManager);
			MultiProgressBar.Initialize(progressViewModel);
			Terminator.AddJob(progressViewModel.Exit);
			keyboardManager.AddClient(progressViewModel);
			((App)Application.Current).RegisterWindowPlace(progressViewModel.ProgressWindow, "ProgressBar");
			((App)Application.Current).Activated += ActivateProgress;

			// The parsed arguments are read again further down for -License, -TestMode and
			// -UseCpu, and the raw args decide which window opens first.
			var pArgs = new ProgramArguments(args);

			var options = new ProgramOptions(pArgs);

			// The string lookup is installed before any data object or setting is created, so
			// anything that resolves a localized string during construction finds resources here.
			Strings.StringResourceManager = new ResourceManager("iXProcess.Resources.Strings", Assembly.GetExecutingAssembly());
			DataObjectBase.Lookup = Strings.Lookup;

			// Storage is built from the application's first-run flag, config folder and backup
			// folder, under the name "settings".
			_storage = new DataEventStorage(((App)Application.Current).FirstTimeRun, ((App)Application.Current).ConfigFolder, ((App)Application.Current).ConfigBackupFolder, "settings");
			// Every RegisterDataEvent call below names one of these two groups, so both must be
			// added before the first registration.
			_storage.AddGroup("Workflow", "Options, filters, actions, etc.", true, true, true);
			_storage.AddGroup("General", "General settings, UI, etc.", true, true, true);

			// Each RegisterDataEvent call ties an event object to a storage key and a group. The
			// key is the string argument, not the property name (for example DistanceThreshold is
			// stored as "DistanceMarquee"), so changing a key string means the setting is read
			// from and written to a different entry.
			var projectEventGroup = new ProjectEventGroup();
			_storage.RegisterDataEvent(projectEventGroup.RecentProjects, "RecentProjects", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.WorkflowStep, "WorkflowStep", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.UsePhysicalCameraOrientation, "UsePhysicalCameraOrientation", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMinAltitude, "IsRequiredMinAltitude", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMinAltitude, "RequiredMinAltitude", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMaxAltitude, "IsRequiredMaxAltitude", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMaxAltitude, "RequiredMaxAltitude", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMaxPitchDeviation, "IsRequiredMaxPitchDeviation", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMaxPitchDeviation, "RequiredMaxPitchDeviation", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMaxRollDeviation, "IsRequiredMaxRollDeviation", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMaxRollDeviation, "RequiredMaxRollDeviation", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMaxYawDeviation, "IsRequiredMaxYawDeviation", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMaxYawDeviation, "RequiredMaxYawDeviation", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMinSunAngle, "IsRequiredMinSunAngle", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMinSunAngle, "RequiredMinSunAngle", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredMaxSpeed, "IsRequiredMaxSpeed", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredMaxSpeed, "RequiredMaxSpeed", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredNadirOverlap, "IsRequiredNadirOverlap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredNadirOverlap, "RequiredNadirOverlap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredNadirSidelap, "IsRequiredNadirSidelap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredNadirSidelap, "RequiredNadirSidelap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredObliqueOverlap, "IsRequiredObliqueOverlap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredObliqueOverlap, "RequiredObliqueOverlap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.IsRequiredObliqueSidelap, "IsRequiredObliqueSidelap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.RequiredObliqueSidelap, "RequiredObliqueSidelap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.ShowButtonsTitle, "ShowButtonsTitle", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.WorkflowToolbarVisibility, "WorkflowToolbarVisibility", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.ResourceMonitorVisibility, "ResourceMonitorVisibility", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.ShowAllImagesOfSameColorTypeOnMap, "ShowAllImagesOfSameColorTypeOnMap", "Workflow", true, true);
			_storage.RegisterDataEvent(projectEventGroup.DistanceThreshold, "DistanceMarquee", "General", true, true);
			_storage.RegisterDataEvent(projectEventGroup.UseBuiltInTerrain, "UseBuiltInTerrain", "General", true, true);

			var overlapEventGroup = new OverlapEventGroup();
			// Hands over the project group's event object itself, so both groups observe the same
			// loaded-overlaps state.
			overlapEventGroup.IsOverlapsLoaded = projectEventGroup.IsOverlapsLoaded;

			// Holds no persisted settings; it is created only to be passed to the main window.
			var positionEventGroup = new PositionEventGroup();

			var imageAdjustmentsListEventGroup = new ImageAdjustmentsListEventGroup();
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.FollowCameraSelector, "FollowCameraSelector", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.MinSunAngleFilter, "MinSunAngleFilter", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.UseMinSunAngle, "UseMinSunAngle", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.MaxSunAngleFilter, "MaxSunAngleFilter", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.UseMaxSunAngle, "UseMaxSunAngle", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.MinTimeFilter, "MinTimeFilter", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.MaxTimeFilter, "MaxTimeFilter", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.UseDays, "UseDays", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.UseTime, "UseTime", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.SortedList, "SortedList", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.ReverseList, "ReverseList", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.HasAdjustmentFilter, "HasAdjustmentFilter", "Workflow", true, true);
			_storage.RegisterDataEvent(imageAdjustmentsListEventGroup.IsColorBalancedFilter, "IsColorBalancedFilter", "Workflow", true, true);

			var checkImagesEventGroup = new CheckImagesEventGroup();
			_storage.RegisterDataEvent(checkImagesEventGroup.FindIIQFile, "CheckFindIIQFile", "Workflow", true, true);
			_storage.RegisterDataEvent(checkImagesEventGroup.CheckSize, "CheckSize", "Workflow", true, true);
			_storage.RegisterDataEvent(checkImagesEventGroup.VerifyCompound, "VerifyCompound", "Workflow", true, true);

			var imagesOfPointEventGroup = new ImagesOfPointEventGroup();
			// Shares the project group's selected-camera event, so both groups see one camera
			// selection.
			imagesOfPointEventGroup.SelectedCamera = projectEventGroup.SelectedCamera;
			// This DistanceThreshold uses the key "DistanceThreshold". The project group's
			// DistanceThreshold above uses "DistanceMarquee", so the two are stored separately.
			_storage.RegisterDataEvent(imagesOfPointEventGroup.DistanceThreshold, "DistanceThreshold", "General", true, true);

			var mapEventGroup = new MapEventGroup();
			_storage.RegisterDataEvent(mapEventGroup.ShowAllFlightLines, "ShowAllFlightLines", "General", true, true);
			_storage.RegisterDataEvent(mapEventGroup.ShowCapturePoints, "ShowCapturePoints", "General", true, true);
			_storage.RegisterDataEvent(mapEventGroup.ShowLineNumbers, "ShowLineNumbers", "General", true, true);

			var diskManagementEventGroup = new DiskManagementEventGroup();
			_storage.RegisterDataEvent(diskManagementEventGroup.DestinationRoot, "DestinationRoot", "Workflow", true, true);
			_storage.RegisterDataEvent(diskManagementEventGroup.CheckImageSize, "CheckImageSize", "Workflow", true, true);
			_storage.RegisterDataEvent(diskManagementEventGroup.CheckFileBytes, "CheckFileBytes", "Workflow", true, true);
			_storage.RegisterDataEvent(diskManagementEventGroup.DrivesBlackList, "DrivesBlackList", "Workflow", true, true);
			_storage.RegisterDataEvent(diskManagementEventGroup.DrivesScanDepth, "DrivesScanDepth", "Workflow", true, true);

			// LatestProject is created here with an empty string as its default before it is
			// registered under the same name further down.
			_uiConfigurationEventGroup = new UiConfigurationEventGroup();
			_uiConfigurationEventGroup.LatestProject = new DataEvent<string>("LatestProject", "");
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowLineInfoInTreeViewEvent, "ShowLineInfoInTreeView", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowNotesInfoInTreeViewEvent, "ShowMoreNotesInfoInTreeView", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowTagInfoInTreeViewEvent, "ShowMoreTagInfoInTreeView", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowMoreCameraInfoInTreeViewEvent, "ShowMoreCameraInfoInTreeView", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowTreeViewLegendEvent, "ShowTreeViewLegend", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowGuideEvent, "ShowGuide", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowMarkedBadInTreeViewEvent, "ShowMarkedBadInTreeViewEvent", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ScrollWheelZoomReversedEvent, "ScrollWheelZoomReversed", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.RotateImageIn90StepsEvent, "RotateImageIn90Steps", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.LatestProject, "LatestProject", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.TagList, "TagList", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.Colors, "Colors", "General", true, true);

			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowIncludedDuplicatesOnMapEvent, "ShowIncludedDuplicatesOnMap", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.MapSplit, "MapSplit", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.WorkflowSplit, "WorkflowSplit", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ImageTreeSplit, "ImageTreeSplit", "General", true, true);

			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowWizardOnOpenProject, "ShowWizardOnOpenProject", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.AltitudeUnitDataEvent, "AltitudeUnitDataEvent", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.SpeedUnitDataEvent, "SpeedUnitDataEvent", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.GsdUnitDataEvent, "GsdUnitDataEvent", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.DefaultAdjustmentTemplate, "DefaultAdjustmentTemplate", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowBeforeImage, "ShowBeforeImage", "Workflow", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ShowImage, "ShowImage", "Workflow", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.FileMoveReportUseIncluded, "FileMoveReportUseIncluded", "Workflow", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.FileMoveReportUseExcluded, "FileMoveReportUseExcluded", "Workflow", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.FileMoveReportUseUnused, "FileMoveReportUseUnused", "Workflow", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.FileMoveReportShowImageInfo, "FileMoveReportShowImageInfo", "Workflow", true, true);
			// The key is the string "Recepies" as written here. Renaming it would point the
			// recipes setting at a different storage entry.
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.Recipes, "Recepies", "Workflow", true, true);

			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandAdjustmentFilters, "ExpandAdjustmentFilters", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandRecipeDetails, "ExpandRecipeDetails", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandProcessStatus, "ExpandProcessStatus", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandPositionRequirements, "ExpandPositionRequirements", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandOverlapRequirements, "ExpandOverlapRequirements", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandProjectLimits, "ExpandProjectLimits", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandCheckImageOptions, "ExpandCheckImageOptions", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandCheckImageAction, "ExpandCheckImageAction", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandOverlapTolerances, "ExpandOverlapTolerances", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandOverlapFilters, "ExpandOverlapFilters", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandOverlapActions, "ExpandOverlapActions", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandAttitudeLimits, "ExpandAttitudeLimits", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandAttitudeOptions, "ExpandAttitudeOptions", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.ExpandAttitudeActions, "ExpandAttitudeActions", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.UseGainMapAsDefault, "UseGainMapAsDefault", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.SelectedEoImportFormat, "SelectedEoImportFormat", "General", true, true);
			_storage.RegisterDataEvent(_uiConfigurationEventGroup.SelectedProjectCreateTabNo, "SelectedProjectCreateTabNo", "General", true, true);

			// Derives the GSD unit from the altitude unit rather than keeping it on its own: Meter
			// gives Centimeter and any other unit gives Inch, overwriting whatever
			// GsdUnitDataEvent held. It comes after both registrations, so it reads the altitude
			// value as registration leaves it.
			_uiConfigurationEventGroup.GsdUnitDataEvent.Data = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data == DistanceUnit.Meter ? DistanceUnit.Centimeter : DistanceUnit.Inch;

			var processJobManagerEventGroup = new ProcessJobManagerEventGroup();
			_storage.RegisterDataEvent(processJobManagerEventGroup.JobCreationTable, "JobCreationTable", "Workflow", true, true);

			var colorBalancingEventGroup = new ColorBalancingEventGroup();

			_storage.RegisterDataEvent(colorBalancingEventGroup.IsAdvancedExpandedDataEvent, "IsAdvancedExpandedDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.IsDevelopmentExpandedDataEvent, "IsDevelopmentExpandedDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.IsExcludedAreasExpandedDataEvent, "IsExcludedAreasExpandedDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.EnableUpdateOnMapDataEvent, "EnableUpdateOnMapDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.EnableMidTonesDataEvent, "EnableMidTonesDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.MidToneLowerLimitDataEvent, "MidToneLowerLimitDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.MidToneUpperLimitDataEvent, "MidToneUpperLimitDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.EnableDeHazeDataEvent, "EnableDeHazeDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.EnableSunAngleDataEvent, "EnableSunAngleDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.DeHazeRedAmountDataEvent, "DeHazeRedAmountDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.DeHazeGreenAmountDataEvent, "DeHazeGreenAmountDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.DeHazeBlueAmountDataEvent, "DeHazeBlueAmountDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.EnableBlackPointDataEvent, "EnableBlackPointDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.EnableWhitePointDataEvent, "EnableWhitePointDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.BlackPointThresholdDataEvent, "BlackPointThresholdDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.WhitePointThresholdDataEvent, "WhitePointThresholdDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.BlackPointNoiseThresholdDataEvent, "BlackPointNoiseThresholdDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.WhitePointNoiseThresholdDataEvent, "WhitePointNoiseThresholdDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent, "WhitePointIndividualBalanceDataEvent", "General", true, true);
			// Rescales a stored value below 1 by 100, so 0.5 becomes 50. Values of 1 or more are
			// left unchanged, and 0 stays 0. The check sits right after registration so it acts on
			// the value registration leaves in place.
			if (colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Data < 1)
			{
				colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Data *= 100;
			}

			_storage.RegisterDataEvent(colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent, "BlackPointIndividualBalanceDataEvent", "General", true, true);
			// Same rescaling as the white-point value, applied to the black-point balance, so 0.25
			// becomes 25.
			if (colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Data < 1)
			{
				colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Data *= 100;
			}

			_storage.RegisterDataEvent(colorBalancingEventGroup.BackOffDataEvent, "BackOffDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.HiLightClippedPixelsDataEvent, "HiLightClippedPixelsDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.ClipPreventionAmountDataEvent, "ClipPreventionAmountDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.MinimizeExposureDeviationDataEvent, "MinimizeExposureDeviationDataEvent", "General", true, true);
			_storage.RegisterDataEvent(colorBalancingEventGroup.AnalyzeExposureDeviationDataEvent, "AnalyzeExposureDeviationDataEvent", "General", true, true);


			// Holds no persisted settings; it is only passed to the main window.
			var uiImageInspectorEventGroup = new UiImageInspectorEventGroup();

			#region license.

			// Routes the license library's log output through this application's logger before any
			// license call is made.
			P1License.Logger.SetLogger(new P1LicenseLogger());
			bool projectModuleLicense = false;
			bool collectingModuleLicense = false;
			bool trainingModuleLicense = false;
			// "Install" and "Demo" (the demo passes true to Setup) both set up the license manager
			// and read the three feature flags. "Trial" reads nothing and leaves all three false.
			// Any other value, including a missing one, sets up, reinitializes and then reads the
			// flags.
			switch (pArgs.GetNamedParameter("-License"))
			{
				case "Install":
					LicenseManager.Setup(LicenseManager.ProductId.ixProcess);
					collectingModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.TerraLensCollecting);
					projectModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.IxProcessProject);
					trainingModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.TerraLensTraining);
					break;
				case "Demo":
					LicenseManager.Setup(LicenseManager.ProductId.ixProcess, true);
					collectingModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.TerraLensCollecting);
					projectModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.IxProcessProject);
					trainingModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.TerraLensTraining);
					break;
				case "Trial":
					break;
				default:
					LicenseManager.Setup(LicenseManager.ProductId.ixProcess);
					LicenseManager.ReInitialize();
					collectingModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.TerraLensCollecting);
					projectModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.IxProcessProject);
					trainingModuleLicense = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.TerraLensTraining);
					break;
			}

			// "Review" falls into the default case above, so all three flags are read normally,
			// and then the project flag is cleared here. The license check below can still pass if
			// collecting and training are available, but the main window gets licenseToProcess as
			// false.
			if (pArgs.GetNamedParameter("-License") == "Review")
			{
				projectModuleLicense = false;
			}

			// Needs training plus at least one of collecting or project. With collecting true,
			// project false and training true, startup continues. If training is false, the
			// license window opens whatever the other two are. "Trial" always leads here because
			// all three flags stay false.
			if ((!collectingModuleLicense && !projectModuleLicense) || !trainingModuleLicense)
			{
				// no  - present license ui
				var licenseViewModel = new LicenseViewModel(keyboardManager);
				// Once the license window has been shown, popups are marked ready. The return that
				// follows ends the constructor, so the SDK, the managers and the main or welcome
				// window are never set up on this path.
				windowManager.ShowWindowAsync(licenseViewModel)
					.ContinueWith(_ =>
					{
						var isReady = true;
						PopupMessage.AppIsReady = isReady;
						return isReady;
					});
				return;
			}

			// Runs only after the license check passes, and before the plugin load and version
			// query that use the same geo library.
			InstallLicense();
			// A failed plugin load is only logged as a warning, and startup carries on.
			if (!SolviZa.Utils.LoadPlugin("MapBoxSource.dll"))
				Logger.LogWarning("Load MapBox support failed");

			// Asks the geo library for its version and logs it.
			var interMAPhicsApiVersion = SolviZa.Utils.getLibraryInformation("");
			Logger.LogInformation($"GeoLibrary version: {interMAPhicsApiVersion}");
			#endregion

			// -TestMode only switches on the debug flag in the UI configuration; nothing else in
			// this constructor reads it.
			if (pArgs.IsNamedParameter("-TestMode"))
			{
				_uiConfigurationEventGroup.IsDebugMode.Data = true;
			}

			// Gain maps can be turned off by program options, and that overrides the stored
			// default. The user's saved preference is overwritten here, not just hidden.
			if (!options.EnableGainMaps)
			{
				_uiConfigurationEventGroup.UseGainMapAsDefault.Data = false;
			}

			// The SDK is initialized before the convert preprocessor is installed and before the
			// sensor profile location is set, and all later Sdk calls depend on it.
			Sdk.Initalize();

			// The preprocessor is given the gain map folder and the live UseGainMapAsDefault
			// event, not a copy of its value, so it follows later changes to the setting.
			RawImagePriorityExtensions.ConvertConfigPreprocessor = new ConvertConfigPreprocessor(((App)Application.Current).GainMapFolder, _uiConfigurationEventGroup.UseGainMapAsDefault);

			//Move over recipes
			if (!FileUtil.CopyApplicationFiles("Recipes", ((App)Application.Current).RecipeFolder, "*.txt", true))
			{
				Logger.LogWarning("Could not move process recipes.");
			}

			if (!FileUtil.CopyApplicationFiles("ColorProfiles", ((App)Application.Current).ColorProfileFolder, "*.icm", true))
			{
				Logger.LogWarning("Could not move Color Profiles.");
			}

			// Moves the splash screen's progress on by one partway through the file copies.
			progress.IncrementProgress = 1;

			if (!FileUtil.CopyApplicationFiles("FilmCurves", ((App)Application.Current).FilmCurveFolder, "*.fcrv", true))
			{
				Logger.LogWarning("Could not move Film Curves.");
			}

			// Geometric calibrations are kept in a JSON file inside the config folder.
			var geometricCalibrationManager = new GeometricCalibrationManager(Path.Combine(((App)Application.Current).ConfigFolder, "GeometricCalibrations.json"));
			// The import format manager receives the persisted SelectedEoImportFormat event so the
			// selected format can be restored and saved.
			var importFormatManager = new ImportFormatManager(((App)Application.Current).ImportFormatFolder, _uiConfigurationEventGroup.SelectedEoImportFormat);
			// Sensor profiles are read from a folder next to the executable, not from the config
			// folder.
			Sdk.SetSensorProfilesLocation(Path.Combine(System.Windows.Forms.Application.StartupPath, "SensorProfiles"));

			var convertConfigProvider = new ImageAdjustment.ConvertConfigProvider(_uiConfigurationEventGroup);
			// The project manager is the shared hub. The thumbnail generator, previews manager,
			// template manager, summary creators and job manager all take it as a dependency.
			var projectManager = new ProjectManager(windowManager, keyboardManager, projectEventGroup, overlapEventGroup, mapEventGroup, _uiConfigurationEventGroup, convertConfigProvider, options.VerboseLogging);
			var thumbnailGenerator = new ThumbnailGenerator(projectManager, projectEventGroup.ThumbnailProcessingState, mapEventGroup.MapRotationAngle, projectEventGroup.FastStitchingPreviews);
			var previewsManager = new PreviewsManager(projectManager, thumbnailGenerator, projectEventGroup);
			// The previews manager needs the project manager in its constructor, so the link back
			// is set through this property after both objects exist.
			projectManager.PreviewsManager = previewsManager;
			var adjustmentTemplateManager = new ImageAdjustment.AdjustmentTemplateManager(_uiConfigurationEventGroup, projectManager);

			var pdfSummaryCreator = new PDFSummaryCreator(projectManager, overlapEventGroup, projectEventGroup, _uiConfigurationEventGroup);
			var jsonSummaryCreator = new JsonSummaryCreator(projectManager, projectEventGroup, _uiConfigurationEventGroup);

			var processJobManager = new ProcessJobManager(processJobManagerEventGroup, projectEventGroup, projectManager, geometricCalibrationManager);

			var mapCacheFolder = ((App)Application.Current).MapCacheFolder;


			// The main window view model is built now, but it is only shown by the welcome screen
			// handlers, by ProjectCreated, or directly at the end of the constructor. It receives
			// Terminate as its shutdown callback and the raw startup args.
			var mainWindow = new iXProcessWindowViewModel(
				keyboardManager,
				Terminate,
				windowManager,
				version,
				options,
				_uiConfigurationEventGroup,
				projectEventGroup,
				overlapEventGroup,
				positionEventGroup,
				checkImagesEventGroup,
				imagesOfPointEventGroup,
				diskManagementEventGroup,
				imageAdjustmentsListEventGroup,
				colorBalancingEventGroup,
				uiImageInspectorEventGroup,
				projectManager,
				previewsManager,
				thumbnailGenerator,
				processJobManager,
				pdfSummaryCreator,
				jsonSummaryCreator,
				importFormatManager,
				mapEventGroup,
				mapCacheDirectory: mapCacheFolder,
				_storage,
				licenseToProcess: projectModuleLicense,
				geometricCalibrationManager: geometricCalibrationManager,
				convertConfigProvider: convertConfigProvider,
				adjustmentTemplateManager: adjustmentTemplateManager,
				args: args
				);

			// The welcome screen gets the same Terminate callback, so closing from either window
			// runs one shutdown.
			var welcomeViewModel = new UiWelcomeViewModel(keyboardManager, Terminate, projectEventGroup);

			// Shows the main window, then opens the chosen recent project and closes the welcome
			// screen. The message box owner is set in the continuation, once the main window's
			// view exists. The busy cursor covers only the synchronous part of this handler.
			welcomeViewModel.OnOpenProject += (path) =>
			{
				var busyCursor = new UiBusyCursor();
				windowManager.ShowWindowAsync(mainWindow).ContinueWith(_ =>
				{
					if (mainWindow.GetView() is Window mainWindowView)
						MessageBoxViewModel.Owner = mainWindowView;
					return;
				});
				mainWindow.MenuView.OpenRecentProject(path);
				welcomeViewModel.TryCloseAsync();

				busyCursor.Dispose();
			};
			// Same as opening a project, but no project is loaded; the main window opens empty.
			welcomeViewModel.OnOpenNoProject += () =>
			{
				var busyCursor = new UiBusyCursor();

				windowManager.ShowWindowAsync(mainWindow).ContinueWith(_ =>
				{
					if (mainWindow.GetView() is Window mainWindowView)
						MessageBoxViewModel.Owner = mainWindowView;
					return;
				});
				welcomeViewModel.TryCloseAsync();

				busyCursor.Dispose();
			};
			// A null path from the file browser leaves the welcome screen open and only clears the
			// busy cursor. Any other path is handled like a recent project.
			welcomeViewModel.OnBrowseProject += () =>
			{
				var busyCursor = new UiBusyCursor();
				var path = projectManager.GetFilePathFromBrowser();
				if (path != null)
				{
					windowManager.ShowWindowAsync(mainWindow).ContinueWith(_ =>
					{
						if (mainWindow.GetView() is Window mainWindowView)
							MessageBoxViewModel.Owner = mainWindowView;
						return;
					});
					mainWindow.MenuView.OpenRecentProject(path);
					welcomeViewModel.TryCloseAsync();
				}

				busyCursor.Dispose();
			};
			// Only starts the create-project flow from the main window's menu. Showing the main
			// window and closing the welcome screen happen later in ProjectCreated.
			welcomeViewModel.OnCreateProject += () =>
			{
				mainWindow.MenuView.OnMenuItemCreateProject();
			};
			// When project creation was started from the welcome screen, the main window is not
			// yet active, so it is shown here and the welcome screen is closed inside the
			// continuation. A main window that is already active is left as it is.
			mainWindow.ProjectCreated += () =>
			{
				if (!mainWindow.IsActive)
				{
					windowManager.ShowWindowAsync(mainWindow).ContinueWith(_ =>
					{
						if (mainWindow.GetView() is Window view)
							MessageBoxViewModel.Owner = view;
						welcomeViewModel.TryCloseAsync();
						return;
					});
				}
			};

			// Keyboard input is routed to the main window and to its image tree and map view
			// models as separate clients.
			keyboardManager.AddClient(mainWindow);
			keyboardManager.AddClient(mainWindow.ImageTreeViewModel);
			keyboardManager.AddClient(mainWindow.MapViewModel);
			// The progress maximum is zero, and the splash screen is given the label
			// "Initializing" and a progress value of 1.
			int progressMaxValue = 0;

			progress.ProgressText = "Initializing";
			progress.MaxProgress = progressMaxValue;
			progress.Progress = 1;
			for (int prog = 1; prog < progressMaxValue; prog++)
			{
				Thread.Sleep(100);
				progress.Progress = prog;
			}

			// A major version equal to the default 0 drops the version from the log line. A
			// version of 3.2.1 gives "ImageSDK 3.2.1, #" followed by the build hash and date.
			Version sdkVersion = Sdk.GetVersion();
			var sdkVersionString = sdkVersion.Major != default ? $" {sdkVersion.Major}.{sdkVersion.Minor}.{sdkVersion.Build}," : "";
			Logger.LogInformation($"Processing Engine using ImageSDK{sdkVersionString} #{Sdk.GetBuildHash()}, from: {Sdk.GetBuildDate()}");

			// CUDA support and the SDK's explanation text are logged whether or not CPU mode is
			// chosen below.
			var isSupported = Sdk.IsCudaSupported(out var supportedText);
			var supportString = isSupported ? "Yes" : "No";
			Logger.LogInformation($"Cuda support: {supportString}. {supportedText}");

			// -UseCpu makes the SDK use the CPU for processing, after the CUDA check has already
			// been logged.
			if (pArgs.IsNamedParameter("-UseCpu"))
			{
				Sdk.SetArchitecture(Sdk.Architecture.CPU);
				Logger.LogInformation("Use CPU for processing");
			}

			// The image engine and the SDK each get a logger. The SDK handler maps Error, Warning
			// and Info to the matching logger calls and sends any other level to debug, with every
			// message prefixed by "ImageSDK: ".
			EntryPoint.SetLogger(new ImageEngineLogger());
			Sdk.SetLoggingHandler((level, message) =>
			{
				switch (level)
				{
					case Sdk.LogMessageLevel.Error:
						Logger.LogError($"ImageSDK: {message}");
						return;
					case Sdk.LogMessageLevel.Warning:
						Logger.LogWarning($"ImageSDK: {message}");
						return;
					case Sdk.LogMessageLevel.Info:
						Logger.LogInformation($"ImageSDK: {message}");
						return;
					default:
						Logger.LogDebug($"ImageSDK: {message}");
						return;
				}
			});

			// If no startup argument names an existing file, the welcome screen is shown and
			// popups are marked ready once it is up. Otherwise the main window opens directly, and
			// it also received args when it was constructed.
			if (!args.Args.Any(arg => File.Exists(arg)))
			{
				windowManager.ShowWindowAsync(welcomeViewModel)
					.ContinueWith(_ =>
					{
						var isReady = true;
						PopupMessage.AppIsReady = isReady;
						return isReady;
					});
				return;
			}

			// Sets the message box owner to the main window's view before popups are marked ready,
			// so popups raised after that point have the main window as their owner.
			windowManager.ShowWindowAsync(mainWindow).ContinueWith(_ =>
			{
				if (mainWindow.GetView() is Window mainWindowView)
					MessageBoxViewModel.Owner = mainWindowView;
				PopupMessage.AppIsReady = true;
			});
		}

		/// <summary>
		/// Handles the application's Activated event, hooked up in the constructor, so the
		/// multi-progress bar is activated whenever the application is activated.
		/// </summary>
		private void ActivateProgress(object sender, EventArgs e)
		{
			MultiProgressBar.Activate();
		}

		/// <summary>
		/// Decodes each entry of the stored license lines with Encrypt.Decode and the given key,
		/// then passes the whole decoded list to the geo library in one call. It runs after the
		/// license check passes and before the plugin load.
		/// </summary>
		private void InstallLicense()
		{
			List<string> unEncodedLines = new List<string>();
			foreach (var encodedlicenseString in TerraLensLicense.licenseLines)
			{
				unEncodedLines.Add(Encrypt.Decode(encodedlicenseString, "<license-decode-key>"));
			}
			SolviZa.Utils.setLicenseStrings(unEncodedLines);
		}

		/// <summary>
		/// Passed as the shutdown callback to the main window and the welcome screen. The order
		/// matters: event handler threads and the image info view are stopped first, then the jobs
		/// registered with Terminator (including the progress window's exit), then the library's
		/// own termination, then every open window is closed, and the settings backup is created
		/// last.
		/// </summary>
		public void Terminate()
		{
			if (_isTerminating)
			{
				return;
			}
			_isTerminating = true;

			EventHandlerThread.TerminateAllThreads();
			UiImageInfoViewModel.Terminate(true);

			Terminator.OnTerminate();

			DalveRix.Utils.Termination.Terminate();

			// Closes each window that is still open in the application, including ones that were
			// never shown through this class.
			foreach (Window window in Application.Current.Windows)
			{
				window.Close();
			}

			// The backup is made after every other step, so settings changed while those steps ran
			// are included.
			_storage.CreateBackup(true);
		}
	}
}
