/*
 * Offers the actions for a drawn polygon. Each public On handler closes the window and reports the
 * chosen action as a Result through the Closed event. WorkflowStep decides which actions are
 * enabled: IsRoiEnabled is true only in the step that removes everything outside the ROI, and
 * IsColorBalanceEnabled only in the color-balancing step. Tags is a settable collection with no
 * logic here.
 */
using System;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.KeyboardManager;
using iXProcess.EventGroups;
using System.Collections.ObjectModel;

namespace iXProcess.UiMap.Dialogs
{
    internal class PolygonToolViewModel : UiWindow
    {
        private WorkflowStepType _workflowStep;

        /// <summary>
        /// OnCancelTool reports Cancel; each other value comes from exactly one apply handler.
        /// </summary>
        public enum Result
        {
            Cancel, NewRoi, Highlight, Comment, AddTags, ExcludeColorBalancing
        }

        public event Action<Result> Closed;
        
        public PolygonToolViewModel(IPreviewKeyboardHandler keyboardHandler)
            : base("Polygon Tool", "Polygon Tool", keyboardHandler)
        {

        }

        public void OnCancelTool()
        {
            this.OnClosing(Result.Cancel);
        }

        public void OnExcludeOutside()
        {
            this.OnClosing(Result.NewRoi);
        }

        public void OnApplyForHighlightTool()
        {
            this.OnClosing(Result.Highlight);
        }

        public void OnApplyForCommentTool()
        {
            this.OnClosing(Result.Comment);
        }

        public void OnApplyTagsToAllCameras()
        {
            this.OnClosing(Result.AddTags);
        }

        public void OnApplyForColorBalancing()
        {
            this.OnClosing(Result.ExcludeColorBalancing);
        }

        /// <summary>
        /// The close is started but not awaited, so Closed subscribers may run before the window
        /// has finished closing.
        /// </summary>
        private void OnClosing(Result result)
        {
            this.TryCloseAsync();
            Closed?.Invoke(result);
        }

        /// <summary>
        /// The setter raises change notices for the two derived flags, not for WorkflowStep itself,
        /// and does so even when the value has not changed.
        /// </summary>
        public WorkflowStepType WorkflowStep 
        { 
            get 
            { 
                return _workflowStep; 
            }
            set 
            { 
                _workflowStep = value;
                this.NotifyOfPropertyChange(() => IsRoiEnabled);
                this.NotifyOfPropertyChange(() => IsColorBalanceEnabled);
            } 
        }

        public ObservableCollection<TagItem> Tags { get; set; }

        public bool IsRoiEnabled
        {
            get {
                if (WorkflowStep == WorkflowStepType.EliminatingOutsideROI)
                    return true;
                else
                    return false;
            }
        }

        public bool IsColorBalanceEnabled
        {
            get
            {
                if (WorkflowStep == WorkflowStepType.ColorBalancing)
                    return true;
                else
                    return false;
            }
        }
    }
}
