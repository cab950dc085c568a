/*
 * Tracks which tab is showing in each of two tab groups and exposes map-related display flags for
 * binding. When a tab is selected, the outgoing tab is told it is hidden and the incoming one that
 * it is shown, and the active group is recorded in TabGroupNo. The private EventId enum lists the
 * event identifiers this view model distinguishes.
 */
using System.Reactive.Subjects;
using System.Windows;
using P1WindowsFoundation.UiCommon;
using iXProcess.EventGroups;

using VelvaTo;
using DalveRix.DataEvents;
using Caliburn.Micro;
using Window = System.Windows.Window;

using iXProcess.UiImageInspector;



using iXProcess.UiProject;







using Point = System.Windows.Point;
using ObvoNo;
using P1WindowsFoundation.KeyboardManager;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.Json;
using Emgu.CV;
using System.Security.Policy;
using System.Drawing;
using System.Windows.Media.Media3D;
using Emgu.CV.Structure;


namespace iXProcess.UiMainWindow
{
    internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
    {
        #region Handle tree/element selections in all TabItems of left and right TabControl

        public bool ShowMarkedForExportOnMap
        {
            get
            {
                // Computed from the project event group on every read, with no backing field.
                // Nothing here raises a change notification for it, so bindings refresh only when
                // it is notified elsewhere.
                return _projectEventGroup.ShowImagesOnMap.Data == ShowImageOnMap.ShowImagesMarkedForExport; 
            }
        }

        public TabItem SelectedCommonTab
        {
            get { return _selectedCommonTab; }
            set { Set(ref _selectedCommonTab, value); }
        }

        private void SetSelectedTab(TabItem tabItem)
        {
            // The outgoing tab's OnInvisible runs before the new tab is assigned and its OnVisible
            // runs. The null-conditional calls cover the case where the group has no selected tab
            // yet. A group number matching neither case leaves both selections untouched but still
            // updates TabGroupNo.
            switch (tabItem.TabGroupNo)
            {
                case TabGroup.CommonTabNo:
                    {
                        SelectedCommonTab?.OnInvisible();
                        SelectedCommonTab = tabItem;
                        SelectedCommonTab?.OnVisible();
                    }
                    break;

                case TabGroup.WorkflowTabNo:
                    {
                        SelectedWorkflowTab?.OnInvisible();
                        SelectedWorkflowTab = tabItem;
                        SelectedWorkflowTab?.OnVisible();
                    }
                    break;
            }
            TabGroupNo = tabItem.TabGroupNo;

        }

        /// <summary>
        /// Plain auto-property, so changing it raises no property-change notification.
        /// </summary>
        public bool AdjustmentsSelected { get; set; }

        public TabItem? SelectedWorkflowTab
        {
            get { return _selectedWorkflowTab; }
            set { Set(ref _selectedWorkflowTab, value); }
        }

        #endregion

        public bool ShowMap
        {
            get { return _showMap;  }
   
            // Assigns and notifies without comparing values, so setting the same value still
            // raises ShowMap's change notification.
            set
            { 
                _showMap = value; 
                NotifyOfPropertyChange(() => ShowMap);
            }
        }


        public UiProject.EditMapsWindowViewModel EditMapsWindow { get; private set; }


        /// <summary>
        /// Members take values from 0 upward in declaration order, so inserting or reordering one
        /// shifts the value of every later member.
        /// </summary>
        private enum EventId
        {
            kIsProjectLoadedEvent,
            kCameraSelectorEvent,
            kProjectStatusUpdateEvent,
            kIsImagesLoadedOnMapEvent,
            kImageInFocusEvent,
            kShowImagesOnMapEvent,
            kHiglightedPointsChanged,
            kImagesChanged,
            kShowLineInfoInTreeViewEvent,
            kShowNotesInfoInTreeViewEvent,
            kShowTagInfoInTreeViewEvent,
            kShowMoreCameraInfoInTreeViewEvent,
            kShowMarkedBadInTreeViewEvent,
            kShowTreeViewLegendEvent,
            kShowGuideEvent,
            kWorkflowStepEvent,
            kUsePhysicalCameraOrientationEvent,
            kMapSplitEvent,
            kWorkflowSplitEvent,
            kImageTreeSplitEvent,
            kPathAnalysisInProgressEvent,
            kToggleThumbnails,
            kIsProjectAnalysed,
            kDuplicatesAnalyzedEvent,
            kEnableShowFocusedImageFrame,
            kFootPrintsUpdatedEvent,
        }
    }
}
