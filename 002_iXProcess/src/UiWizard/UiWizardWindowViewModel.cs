/*
 * Runs the workflow wizard window: it creates one view model per workflow step, keeps one of them
 * as ActiveStep, and shows a guide text for the current step. Selection flows both ways.
 * OnSelectStep writes the project's shared WorkflowStep, and WorkflowStep events routed through
 * the DataEventDispatcher call OnSelectStep back with the matching step. Project-loaded,
 * guide-visibility and images-loaded events only raise change notifications for properties
 * computed from the event groups' data. The guide dictionary must be filled before any step is
 * selected, because selecting a step while a project is loaded looks that step up in it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Threading;


using Caliburn.Micro;

using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiWizard.WizardSteps;


using DalveRix.DataEvents;
using DalveRix.Logging;
using DalveRix.Utils;


using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;

using Forms = System.Windows.Forms;

namespace iXProcess.UiWizard
{
    internal class UiWizardWindowViewModel : UiWindow,
        IDataEventHandler
    {
        public UiWizardWindowViewModel(
            IPreviewKeyboardHandler keyboardHandler,
            ProjectManager projectManager,
            ProjectEventGroup projectEventGroup,
            OverlapEventGroup overlapEventGroup,
            PositionEventGroup positionEventGroup,
            UiConfigurationEventGroup uiConfigurationEventGroup,
            CheckImagesEventGroup checkImagesEventGroup,
            ImageAdjustmentsListEventGroup imageAdjustmentsListEventGroup,
            ProcessJobManagerEventGroup processJobManagerEventGroup,
            ColorBalancingEventGroup colorBalancingEventGroup,
            bool licenseToProcess,
            Action<ActionId> actionDelegate
            ) : base("Wizard", "Wizard", keyboardHandler)
        {
            _projectEventGroup = projectEventGroup;
            _actionDelegate = actionDelegate;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            // The dispatcher is bound to the WPF Dispatcher of the thread running this
            // constructor, at Normal priority. It must exist before the Subscribe calls below,
            // which take it.
            _dispatcher = new DataEventDispatcher(this,
                System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // Each subscription's client id is its EventId cast to int, which HandleDataEvent
            // casts back to choose a branch.
            _projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kEventProjectLoadedEvent);
            _projectEventGroup.WorkflowStep.Subscribe(_dispatcher, (int)EventId.kEventWorkflowStep);
            _projectEventGroup.IsImagesLoadedOnMap.Subscribe(_dispatcher, (int)EventId.kIsImagesLoaded);
            _uiConfigurationEventGroup.ShowGuideEvent.Subscribe(_dispatcher, (int)EventId.kShowGuideEvent);

            // Runs before the OnSelectStep call at the end of the constructor, because selecting a
            // step while a project is loaded indexes _workflowGuide.
            InitWorkflowGuides();

            WizardStepRequirement = new WizardStepRequirementViewModel(
                projectManager, projectEventGroup, uiConfigurationEventGroup, actionDelegate);
            WizardStepEliminatingImages =
                new WizardStepEliminateImagesViewModel(actionDelegate, projectManager, projectEventGroup);

            WizardStepDuplicates =
                new WizardStepDuplicatesViewModel(actionDelegate, projectManager, projectEventGroup);

            WizardStepOverlaps = new WizardStepOverlapsViewModel
                (projectManager, projectEventGroup, overlapEventGroup, actionDelegate, Window);
            WizardStepPosition = new WizardStepPositionViewModel
                (actionDelegate, projectManager, projectEventGroup, positionEventGroup, Window);

            WizardStepExport = new WizardStepExportViewModel(projectManager, projectEventGroup, actionDelegate);

            WizardStepCheckImages = new WizardStepCheckImagesViewModel(
                projectEventGroup, projectManager, checkImagesEventGroup, actionDelegate);

            WizardStepColorBalancing = new WizardStepColorBalancingViewModel(
                projectManager, projectEventGroup, colorBalancingEventGroup, actionDelegate);


            // Without a processing licence the Adjustments and Processing steps stay null.
            // Selecting either of them then sets ActiveStep to null, which OnSelectStep tolerates.
            if (licenseToProcess)
            {
                WizardStepAdjustments = new WizardStepAdjustmentsViewModel(
                    projectEventGroup, projectManager, imageAdjustmentsListEventGroup, actionDelegate);
                WizardStepProcessing = new WizardStepProcessingViewModel(
                    projectEventGroup, projectManager, processJobManagerEventGroup, actionDelegate);
            }

            // Starts on the requirements step, which also writes ProjectRequirements into the
            // shared WorkflowStep.
            OnSelectStep((int)WizardStep.ProjectRequirements);
            EnableAdjustments = licenseToProcess;
        }

        /// <summary>
        /// Called through the dispatcher for every subscribed event; clientId is the EventId given
        /// at subscription.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kEventProjectLoadedEvent:
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        OnProjectLoaded();
                    }
                    else
                    {
                        OnProjectUnloaded();
                    }
                    // These three properties are computed from IsProjectLoaded.Data and have no
                    // setters, so the change must be announced here for bindings to re-read them.
                    NotifyOfPropertyChange(nameof(IsProjectLoaded));
                    NotifyOfPropertyChange(nameof(ShowContent));
                    NotifyOfPropertyChange(nameof(ShowNoContent));
                    break;

                case EventId.kEventWorkflowStep:
                    // Maps the shared WorkflowStepType onto the local WizardStep number case by
                    // case, so a step chosen elsewhere becomes the active panel here.
                    switch (_projectEventGroup.WorkflowStep.Data)
                    {
                        // CheckingExposure has a guide text but no wizard step view model, so this
                        // event leaves the active step as it is.
                        case WorkflowStepType.CheckingExposure:
                            break;

                        case WorkflowStepType.ProjectRequirements:
                            OnSelectStep((int)WizardStep.ProjectRequirements);
                            break;

                        case WorkflowStepType.EliminatingOutsideROI:
                            OnSelectStep((int)WizardStep.EliminatingOutsideROI);
                            break;

                        case WorkflowStepType.EliminatingDuplicates:
                            OnSelectStep((int)WizardStep.EliminatingDuplicates);
                            break;

                        case WorkflowStepType.CheckingOverlap:
                            OnSelectStep((int)WizardStep.CheckingOverlap);
                            break;

                        case WorkflowStepType.CheckingRollPitch:
                            OnSelectStep((int)WizardStep.CheckingRollPitch);
                            break;

                        case WorkflowStepType.CheckingImages:
                            OnSelectStep((int)WizardStep.CheckingImages);
                            break;

                        case WorkflowStepType.ColorBalancing:
                            OnSelectStep((int)WizardStep.ColorBalancing);
                            break;

                        case WorkflowStepType.Adjustments:
                            OnSelectStep((int)WizardStep.Adjustments);
                            break;

                        case WorkflowStepType.ProcessImages:
                            OnSelectStep((int)WizardStep.ProcessImages);
                            break;
                        case WorkflowStepType.ReportAndExport:
                            OnSelectStep((int)WizardStep.ReportAndExport);
                            break;
                    }
                    break;

                case EventId.kShowGuideEvent:
                    NotifyOfPropertyChange(nameof(ShowGuide));
                    break;

                case EventId.kIsImagesLoaded:
                    NotifyOfPropertyChange(nameof(IsWorkflowNavigationEnabled));
                    break;

            }
        }

        /// <summary>
        /// Throws if the current WorkflowStep has no guide text.
        /// </summary>
        private void OnProjectLoaded()
        {
            // Uses whatever step the shared WorkflowStep holds when the project loads, not
            // ActiveStep.
            WorkflowInfo = _workflowGuide[_projectEventGroup.WorkflowStep.Data];
        }

        private void OnProjectUnloaded()
        {
            // With no project loaded, the generic open-or-create instructions replace any step
            // guide.
            WorkflowInfo = _defaultGuide;
        }

        private void InitWorkflowGuides()
        {
            // Builds the multi-line default guide shown while no project is loaded; AppendLine
            // ends each line with the environment newline.
            var sb = new StringBuilder();
            sb.AppendLine("Open a project or create a new project");
            sb.AppendLine("To create a new project you need to select:");
            sb.AppendLine("1. The folder containing the flight plan");
            sb.AppendLine("2. Select the missions (actual flights)");
            sb.AppendLine("3. The folder to search for image files (optional)");

            _defaultGuide = sb.ToString();

            WorkflowInfo = _defaultGuide;

            // Dictionary.Add throws on a repeated key, so this method may run only once per
            // instance. The keys cover every WorkflowStepType that OnSelectStep selects, plus
            // CheckingExposure.
            _workflowGuide.Add(WorkflowStepType.ProjectRequirements, "Set the limits and requirements for your project. Only checked requirements will be used in later workflow steps");
            _workflowGuide.Add(WorkflowStepType.EliminatingOutsideROI, "Select images to work with, e.g. eliminate images outside area of interest (AOI). More images can be eliminated by user. Go to Refly for more information about images");
            _workflowGuide.Add(WorkflowStepType.EliminatingDuplicates, "Eliminate duplicates, so there is only one image in every location. Choose which of the duplicates should be used (included/excluded). Only one can be included.");
            _workflowGuide.Add(WorkflowStepType.CheckingOverlap, "Checking for overlap and sidelap.\r\n- Use the different filters and the camera selector in order to iterate over the list of missing or below tolerance overlaps.\r\n- Make sure to approve the overlaps that you find fit.\r\n- Check the overlaps coverage to make sure that the mission is fulfilled.");
            _workflowGuide.Add(WorkflowStepType.CheckingExposure, "Check the exposure of the images.");
            _workflowGuide.Add(WorkflowStepType.CheckingRollPitch, "Check for unusual roll, pitch and yaw. Deviations can be manually approved.");
            _workflowGuide.Add(WorkflowStepType.ReportAndExport, "Generate PDF report with the project summary.");
            _workflowGuide.Add(WorkflowStepType.CheckingImages, "Run checks to find problems with image files.");
            _workflowGuide.Add(WorkflowStepType.ColorBalancing, "Apply global color balancing on selected images");
            _workflowGuide.Add(WorkflowStepType.Adjustments, "Apply image adjustments to all images that need it.");
            _workflowGuide.Add(WorkflowStepType.ProcessImages, "Process images (IIQ to RGB)");

        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar is built only once the view exists. Its close action starts
            // TryCloseAsync without awaiting it, and the minimise button is hidden.
            TitleBar = new TitleBarViewModel(this, () => { TryCloseAsync(); }, false)
            {
                MinimizeButtonVisibility = Visibility.Collapsed
            };

            // TitleBar's setter raises no notification, and the images-loaded event may have fired
            // before the view was bound, so both properties are announced here.
            NotifyOfPropertyChange(nameof(TitleBar));
            NotifyOfPropertyChange(nameof(IsWorkflowNavigationEnabled));

            base.OnViewLoaded(view);

            // Raised after the base handling, so listeners run once the view is loaded.
            ViewAvailable?.Invoke();
        }

        /// <summary>
        /// Accepts a WizardStep value as an int. An unknown number only logs a warning and leaves
        /// ActiveStep and the shared step unchanged.
        /// </summary>
        public void OnSelectStep(int stepNo)
        {
            void UpdateWorkflowStepAndGuide(WorkflowStepType step)
            {
                // Writing the shared step lets other listeners of WorkflowStep follow the wizard.
                // The guide switches only when a project is loaded; otherwise the default guide
                // stays.
                _projectEventGroup.WorkflowStep.Data = step;
                if (_projectEventGroup.IsProjectLoaded.Data)
                {
                    WorkflowInfo = _workflowGuide[step];
                }
            }
            // Kept to tell whether the selection really changed, so that IsActive is toggled only
            // on a change.
            var oldStep = ActiveStep;
            switch (stepNo)
            {
                case (int)WizardStep.ProjectRequirements:
                    ActiveStep = WizardStepRequirement;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.ProjectRequirements);
                    break;

                case (int)WizardStep.EliminatingOutsideROI:
                    ActiveStep = WizardStepEliminatingImages;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.EliminatingOutsideROI);
                    break;

                case (int)WizardStep.EliminatingDuplicates:
                    ActiveStep = WizardStepDuplicates;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.EliminatingDuplicates);
                    break;

                case (int)WizardStep.CheckingOverlap:
                    ActiveStep = WizardStepOverlaps;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.CheckingOverlap);
                    break;

                case (int)WizardStep.CheckingRollPitch:
                    ActiveStep = WizardStepPosition;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.CheckingRollPitch);
                    break;

                case (int)WizardStep.ReportAndExport:
                    ActiveStep = WizardStepExport;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.ReportAndExport);
                    break;

                case (int)WizardStep.CheckingImages:
                    ActiveStep = WizardStepCheckImages;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.CheckingImages);
                    break;

                case (int)WizardStep.Adjustments:
                    ActiveStep = WizardStepAdjustments;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.Adjustments);
                    break;

                case (int)WizardStep.ProcessImages:
                    ActiveStep = WizardStepProcessing;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.ProcessImages);
                    break;
                case (int)WizardStep.ColorBalancing:
                    ActiveStep = WizardStepColorBalancing;
                    UpdateWorkflowStepAndGuide(WorkflowStepType.ColorBalancing);
                    break;

                default:
                    Logger.LogWarning("Unsupported wizard step");
                    break;
            }

            // Reselecting the current step, for example through a WorkflowStep event that echoes
            // this selection, skips the IsActive toggling. On the first call from the constructor,
            // oldStep is null.
            if (ActiveStep != oldStep)
            {
                if (oldStep != null)
                {
                    oldStep.IsActive = false;
                }

                // ActiveStep is null here when an Adjustments or Processing step is chosen without
                // a licence.
                if (ActiveStep != null)
                {
                    ActiveStep.IsActive = true;
                }
            }
        }

        #region properties

        public TitleBarViewModel TitleBar { get; private set; }

        public string EliminateImagesInfo { get; private set; }

        public bool IsProjectLoaded
        {
            get { return _projectEventGroup.IsProjectLoaded.Data; }
        }

        public bool ShowGuide
        {
            // True only when the guide is enabled in the UI configuration and the step panel is
            // shown. Changes are announced by ShowActiveStep's setter and by the ShowGuide event.
            get { return (_uiConfigurationEventGroup.ShowGuideEvent.Data && ShowActiveStep); }
        }

        public bool IsWorkflowNavigationEnabled
        {
            // Navigation follows the images-loaded-on-map flag, and the kIsImagesLoaded event
            // announces its changes.
            get { return _projectEventGroup.IsImagesLoadedOnMap.Data; }
        }

        public WizardStepRequirementViewModel WizardStepRequirement { get; }

        public WizardStepEliminateImagesViewModel WizardStepEliminatingImages { get; }

        public WizardStepDuplicatesViewModel WizardStepDuplicates { get; }

        public WizardStepOverlapsViewModel WizardStepOverlaps { get; }

        public WizardStepPositionViewModel WizardStepPosition { get; }

        public WizardStepExportViewModel WizardStepExport { get; }

        public WizardStepCheckImagesViewModel WizardStepCheckImages { get; }

        public WizardStepAdjustmentsViewModel WizardStepAdjustments { get; }

        public WizardStepProcessingViewModel WizardStepProcessing { get; }

        public WizardStepColorBalancingViewModel WizardStepColorBalancing { get; }

        public WizardStepViewModel ActiveStep
        {
            get { return _activeStep; }
            // Caliburn's Set raises PropertyChanged only when the reference actually changes.
            private set { Set(ref _activeStep, value); }
        }

        public string WorkflowInfo
        {
            get { return _workflowInfo; }
            set { Set(ref _workflowInfo, value); }
        }

        /// <summary>
        /// Resizes the window to its MaxHeight when expanded and to its MinHeight when collapsed.
        /// Before a view is attached, only the flag changes.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                Set(ref _isExpanded, value);

                var v = GetView() as UiWizardWindowView;

                if (v != null)
                {
                    if (_isExpanded)
                    {
                        v.Height = v.MaxHeight;
                    }
                    else
                    {
                        v.Height = v.MinHeight;
                    }
                }
            }
        }

        public bool ShowContent
        {
            // ShowContent and ShowNoContent are mutually exclusive and both false while the panel
            // is hidden. For example, a shown panel with no project loaded gives ShowNoContent
            // true.
            get => ShowActiveStep && IsProjectLoaded;
        }

        public bool ShowNoContent
        {
            get => ShowActiveStep && !IsProjectLoaded;
        }

        public bool ShowActiveStep
        {
            get { return _showActive; }
            // Notifies every property computed from ShowActiveStep each time it is set, even when
            // set to the same value.
            set
            {
                _showActive = value;
                NotifyOfPropertyChange(() => ShowNoContent);
                NotifyOfPropertyChange(() => ShowContent);
                NotifyOfPropertyChange(() => ShowGuide);
                NotifyOfPropertyChange(() => ShowActiveStep);
                NotifyOfPropertyChange(() => ActiveHeight);
            }
        }

        /// <summary>
        /// ShowContent or ShowNoContent is true exactly when ShowActiveStep is. So this returns the
        /// stored height (250 by default) for a shown panel and 0 for a hidden one. The setter
        /// raises no notification; only ShowActiveStep's setter announces this property.
        /// </summary>
        public double ActiveHeight
        {
            get => (ShowContent || ShowNoContent) ? _activeHeight : 0;
            set => _activeHeight = value;
        }

        /// <summary>
        /// Set once from licenseToProcess, matching whether the Adjustments and Processing steps
        /// were created.
        /// </summary>
        public bool EnableAdjustments { get; }

        #endregion

        /// <summary>
        /// These values double as dispatcher client ids, so each must stay distinct.
        /// </summary>
        private enum EventId
        {
            kEventProjectLoadedEvent,
            kEventWorkflowStep,
            kShowGuideEvent,
            kIsImagesLoaded,
        }

        /// <summary>
        /// Raised from OnViewLoaded once the window's view is loaded.
        /// </summary>
        public event Action ViewAvailable;

        private ProjectEventGroup _projectEventGroup;
        private DataEventDispatcher _dispatcher;
        private Action<ActionId> _actionDelegate;
        private UiConfigurationEventGroup _uiConfigurationEventGroup;
        private WizardStepViewModel _activeStep;
        /// <summary>
        /// This is the initial value only; the window height is not adjusted until IsExpanded is
        /// set.
        /// </summary>
        private bool _isExpanded = true;
        /// <summary>
        /// Guide text per workflow step, filled once by InitWorkflowGuides.
        /// </summary>
        private Dictionary<WorkflowStepType, string> _workflowGuide = new Dictionary<WorkflowStepType, string>();
        private string _workflowInfo = "";
        private string _defaultGuide = "";
        private bool _showActive = true;
        /// <summary>
        /// Height that ActiveHeight returns while the step panel is shown.
        /// </summary>
        private double _activeHeight = 250;
    }
}
