/*
 * Base class for summary export creators. Subclasses implement GenerateSummary and use the
 * protected helpers to report progress text, the maximum step count and completion through the
 * three events. The helpers use null-conditional invocation, so raising an event with no
 * subscribers does nothing. The project manager and event group given to the constructor are kept
 * for subclasses to use.
 */
using System;
using System.Threading;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiInfo.UiWorkflow;
using iXProcess.Utils;

namespace iXProcess.SummaryExport;

internal abstract class BaseSummaryCreator
{
    
        protected ProjectManager _projectManager;
        protected ProjectEventGroup _projectEventGroup;
        public abstract void GenerateSummary(IReportDataHolder data, CancellationToken token, bool useFullSet);
        
        public BaseSummaryCreator(ProjectManager projectManager, ProjectEventGroup projectEventGroup)
        {
           

            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
        }
        
        /// <summary>
        /// Only this class and its subclasses can set this value.
        /// </summary>
        public int ProgressSteps { get; protected set; }
       
        protected void RaiseProgressUpdateEvent(string text)
        {
            ProgressUpdate?.Invoke(text);
        }
        protected void UpdateMaxStep(int steps)
        {
            ProgressMax?.Invoke(steps);
        }
        protected void RaiseFinishedEvent()
        {
            FinishedCreation?.Invoke();
        }

        public event Action<string> ProgressUpdate;
        public event Action<int> ProgressMax;
        public event Action FinishedCreation;
}
