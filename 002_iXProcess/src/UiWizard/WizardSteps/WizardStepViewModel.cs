/*
 * Base for the wizard step view models. It holds each step's title, active flag and status
 * indicator, and turns data events into virtual hooks. The constructor subscribes to the
 * project-loaded event under kIsProjectLoaded. Every incoming event first goes to the protected
 * HandleDataEvent overload; a project-loaded event then calls OnProjectLoaded, which picks
 * OnLoadProject or OnUnloadProject.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using System;
using System.Windows.Threading;

namespace iXProcess.UiWizard.WizardSteps
{
    internal abstract class WizardStepViewModel : PropertyChangedBase, IDataEventHandler
    {
        protected Action<ActionId> _actionDelegate;

        /// <summary>
        /// Members without an explicit number continue the sequence, so kChecksDone is 13,
        /// kExcludeCheckedImages is 14 and kCalculateDuplicates is 15.
        /// </summary>
        protected enum EventId
        {
            kUpdateRequirements = 0,
            kIsProjectLoaded = 1,
            kWorkingSetImagesChanged = 2,
            kWorkingSetChanged = 3,
            kAdjustmentsSaved = 4,
            kOverlapRequirements = 5,
            kOverlapsApproved = 6,
            kOverlapsApprovalInProgress = 7,
            kIsOverlapsLoaded = 8,
            kCalculatePosition = 9,
            kIsJobRunning = 10,
            kIsPathsAnalyzed = 11,
            kIsProjectAnalysed = 12,
            kChecksDone,
            kExcludeCheckedImages,
            kCalculateDuplicates,
        }

        /// <summary>
        /// Bindings see these numeric values through IndicatorColorNo, so Bad reads as -1 and Good
        /// as 1.
        /// </summary>
        protected enum IndicatorColorType
        {
            Bad = -1,
            Neutral = 0,
            Good = 1
        }

        private IndicatorColorType _indicatorColor;
        private bool _showIndicator = true;
        private bool _isActive;
        private string _indicatorToolTip;

        protected ProjectEventGroup _projectEventGroup;
        protected DataEventDispatcher _dataEventDispatcher;

        public WizardStepViewModel(string title, ProjectEventGroup projectEventGroup, Action<ActionId> actionDelegate)
        {
	        Title = title;
	        _actionDelegate = actionDelegate;
	        _projectEventGroup = projectEventGroup;

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
            _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded);
        }

        #region Event Handlers
        protected virtual void OnProjectLoaded()
        {
            if (!_projectEventGroup.IsProjectLoaded.Data)
            {
	            // On unload, the indicator is reset to Neutral before the subclass hook runs.
	            IndicatorColor = IndicatorColorType.Neutral;
                OnUnloadProject();
            }
            else
            {
                OnLoadProject();
            }
        }

        protected virtual void OnLoadProject()
        {
        }

        protected virtual void OnUnloadProject()
        {
        }
        #endregion


        public string Title { get; }

        public int IndicatorColorNo
        {
            get { return (int)_indicatorColor; }
        }

        protected IndicatorColorType IndicatorColor
        {
            get { return _indicatorColor; }
            set
            {
	            // IndicatorColorNo has no setter of its own, so its change is announced here, and
	            // only when the color actually changed.
	            if (Set(ref _indicatorColor, value))
	            {
		            NotifyOfPropertyChange(nameof(IndicatorColorNo));
	            }

            }
        }

        public bool ShowIndicator
        {
            get { return _showIndicator; }
            set
            {
                Set(ref _showIndicator, value);
            }
        }

		public string IndicatorToolTip
        {
            get { return _indicatorToolTip; }
            set
            {
                Set(ref _indicatorToolTip, value);
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
	            // The hook runs only on a real change, so setting the same value twice calls it
	            // once.
	            if (Set(ref _isActive, value))
	            {
		            OnStepActiveChanged(_isActive);
	            }
            }
        }

        protected virtual void OnStepActiveChanged(bool isActive)
        {
        }

        protected virtual void HandleDataEvent(int clientId)
        {
        }
  
        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			// The subclass overload sees every client id first, including kIsProjectLoaded, before
			// the load or unload hooks run.
			HandleDataEvent(clientId);

			switch (clientId)
			{
				case (int)EventId.kIsProjectLoaded:

					OnProjectLoaded();
					break;
			}
		}
    }
}
