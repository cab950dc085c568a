/*
 * Runs the preview-based color balancing workflow. It keeps the set of images chosen for analysis,
 * finds the topologies among them, runs one balancing sequence per topology, and queues single
 * analysis or correction jobs on one shared ColorBalanceJobManager. A full run goes
 * OnStartSequence, then a find-topologies sequence, then StartTopologySequence for index 0, and
 * each sequence's done handler starts the next index; PasPana projects take a parallel set of
 * methods. The topology, preview, connection and overlap lists from the last search are shared
 * state that the later jobs, inspector windows and proofread chain read, so those need a finished
 * search first. Most settings properties read and write values held in the
 * ColorBalancingEventGroup, and computed flags are announced by hand through UpdateProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

using Caliburn.Micro;

using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.MapManagement.Overlaps;
using iXProcess.UiInfo.UiGlobalColorBalancing.AreaHistogramWindow;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PasPana;
using iXProcess.Utils;

using VelvaTo.CameraSystem;

using DalveRix.DataEvents;
using DalveRix.Logging;

using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;

using iXProcess.UiCommon;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
   /// <summary>
   /// Serves as a Caliburn PropertyChangedBase view model for the bound UI and as the data event
   /// handler for the project-loaded flag; results come back through the OnCompletion and DoneEvent
   /// callbacks wired in its methods.
   /// </summary>
   internal class PreviewAnalysisManager : PropertyChangedBase, IDataEventHandler
   {
      /// <summary>
      /// Display names for the overlap algorithm choice; the selected position is stored as
      /// OverlapAlgorithmIndex and handed to OverlapJob as Algorithm.
      /// </summary>
      public List<string> OverlapAlgorithmList { get; set; } = new List<string>() { "Default", "Overlap", "Sidelap", "LP Sidelap" };
      /// <summary>
      /// Display labels parallel to PreviewScaleIndex, whose positions 0 to 3 map to the stored
      /// PreviewScaleEvent values 1, 2, 4 and 8.
      /// </summary>
      public List<string> PreviewScaleList { get; set; } = new List<string>() { "1", "1/4", "1/16", "1/32" };
      /// <summary>
      /// Holds 0..n-1 for the n topologies of the last search and is rebuilt by SetTopologyList; it
      /// is the choice list behind TopologyListIndex, which clamps against its count.
      /// </summary>
      public List<int> TopologyList { get; private set; } = new List<int>();

      /// <summary>
      /// Gives access to the working set, the active camera system, the PasPana flag and preview
      /// invalidation.
      /// </summary>
      readonly private ProjectManager _projectManager;

      readonly private ProjectEventGroup _projectEventGroup;
      readonly private OverlapEventGroup _overlapEventGroup;
      readonly private ColorBalancingEventGroup _colorBalancingEventGroup;

      /// <summary>
      /// Images chosen for analysis, keyed by ImageData.UniqueID, so an image can be in the set
      /// only once; the dictionary object itself is handed to the sequences and jobs created here.
      /// </summary>
      private Dictionary<string, ImageData> _imagesToAnalyzeDictionary = new Dictionary<string, ImageData>();

      /// <summary>
      /// While false, add, remove and clear requests are refused with a popup; only the
      /// IsImageSetEditEnabled setter changes it.
      /// </summary>
      private bool _isImageSetEditEnabled = true;
      /// <summary>
      /// Status text rewritten after each add, remove, clear or show, for example "Add 3/5 - 1
      /// failed".
      /// </summary>
      private string _imageForAnalysisInfo = "";

      readonly private ImageSelection _imageSelection;

      /// <summary>
      /// Backing field of TopologyListIndex, the position in _topologyList that GetCurrentTopology
      /// returns for the single-step jobs and inspector views.
      /// </summary>
      private int _topologyListIndex;
      /// <summary>
      /// Result of the last topology search: one dictionary per topology mapping an image key to
      /// its node; GetCurrentTopologyImagesAndPreviews uses the same keys to index _previewList.
      /// </summary>
      private List<Dictionary<string, IImageNode>> _topologyList;
      /// <summary>
      /// Previews from the last topology search, keyed like the topology nodes;
      /// GetProofReadPreviewJob and GetAnalyzeResultJob refuse to build a job while it is null or
      /// empty.
      /// </summary>
      private Dictionary<string, Preview> _previewList;
      /// <summary>
      /// Set only by a successful exposure analysis; exposure leveling and the inspector views read
      /// it, and HasExposureValues reports whether it holds entries.
      /// </summary>
      private Dictionary<string, ExposureData> _exposureDataList;
      /// <summary>
      /// Connections between images from the last topology search, passed to balancing sequences,
      /// overlap analysis and sidelap jobs.
      /// </summary>
      private List<Connection> _connectionList;
      /// <summary>
      /// Set only in OnSidelapAnalysisDone; SidelapJob, ResultAnalysisJob and the inspector views
      /// read it, and HasSideLaps reports whether it holds entries.
      /// </summary>
      private List<LineSidelapInfo> _sidelapInfoList;
      private bool _overwriteIIQPreviews;
      private bool _useSunAngleDependentSlope;
      /// <summary>
      /// Passed to each topology search when it is created, so changing it affects only searches
      /// started afterwards.
      /// </summary>
      private bool _automaticallyCreatePreviews = true;
      private readonly IWindowManager _windowManager;

      /// <summary>
      /// This is assigned when a topology search (standalone or at the start of a run) finishes,
      /// and read by the proofread and result analysis jobs.
      /// </summary>
      private Dictionary<string, IOverlapInfo> _overlapInfoList; // { internalImageName, IOverlapInfo }
      /// <summary>
      /// Status text taken from the Info of finished searches and jobs; OnJobDone leaves it
      /// unchanged when a job's Info is empty.
      /// </summary>
      private string _info = "";
      private const string _messageTitle = "Image Analysis";

      /// <summary>
      /// Created at the start of a full run and disposed, then set to null, when the run ends:
      /// after a failed topology search or in the final sequence done handler.
      /// </summary>
      private ScopedActivity _colorBalanceActivity;
      /// <summary>
      /// The most recent search and balancing sequence; the done handlers read their results from
      /// these fields, so a new start replaces what they read.
      /// </summary>
      private FindTopologiesSequence _findTopologiesSequence;
      private TopologySequence _topologySequence;
      /// <summary>
      /// Every balancing sequence of the current normal run, in topology order; used to finish all
      /// progress groups at the end and as topology data for the inspector and proofread windows.
      /// Cleared when the project-loaded flag turns false.
      /// </summary>
      readonly private List<TopologySequence> _topologySequences = new List<TopologySequence>();
      /// <summary>
      /// PasPana counterpart of _topologySequences, filled in topology order and used by the
      /// PasPana done handler and OnShowInspector.
      /// </summary>
      readonly private List<PasPanaTopologySequence> _pasPanaTopologySequences = new List<PasPanaTopologySequence>();
      /// <summary>
      /// Zero-based index of the topology whose sequence is running; it advances after each
      /// successful sequence until it reaches _topologyList.Count.
      /// </summary>
      private int _topologyNoInProgress;
      /// <summary>
      /// Both bias flags are passed to each balancing sequence when it is created; FixOverlapBias
      /// goes to OverlapJob and FixSideLapBias to SidelapJob.
      /// </summary>
      private bool _fixOverlapBias = true;
      private bool _fixSideLapBias = true;
      /// <summary>
      /// Smallest gap NotifyMidToneOptions keeps between the mid-tone lower and upper limits.
      /// </summary>
      private const int MinMidToneSpan = 10;
      private const double DeHazeLimitScale = 100; // slider (0,100) diplay result
      /// <summary>
      /// With a factor of 1 the noise limit properties only round the stored value to a whole
      /// number.
      /// </summary>
      private const double DeHazeNoiseLimitScale = 1; // slider (0,1)

      /// <summary>
      /// Stage of the two-job proofread chain: 0 expects the TopologyJob and 1 the
      /// OverlapAnalysisJob; it returns to 0 when the chain ends or fails.
      /// </summary>
      private int _jobNo;
      /// <summary>
      /// One job queue shared by full runs, proofreading and single jobs; its HasJobsInProgress
      /// flag guards the start methods.
      /// </summary>
      readonly private ColorBalanceJobManager _jobManager;

      private PasPanaFindTopologiesSequence _pasPanaFindTopologiesSequence;
      private PasPanaTopologySequence _pasPanaTopologySequence;

      /// <summary>
      /// Results of the proofread TopologyJob, held in separate fields so the main run's lists stay
      /// unchanged by proofreading.
      /// </summary>
      private List<Dictionary<string, IImageNode>> _proofReadTopologyList;
      private Dictionary<string, Preview> _proofReadPreviewList;
      private List<Connection> _proofReadConnectionList;
      private List<LineSidelapInfo> _proofReadSidelapInfoList;

      /// <summary>
      /// The window view models are built once in the constructor and updated and reopened each
      /// time a window is shown.
      /// </summary>
      private InspectorViewModel _inspectorViewModel;
      private ColorBalancingInspectionWindowViewModel _inspectionViewModel;
      private ColorBalancingInspectionWindowViewModel _proofReadInspectionViewModel;
      private PreviewCompareWindowViewModel _previewCompareViewModel;
      private AreaHistogramWindowViewModel _areaHistogramWindowViewModel;

      readonly DataEventDispatcher _dataEventDispatcher;
      /// <summary>
      /// Client ids for subscriptions made through _dataEventDispatcher; HandleDataEvent receives
      /// them back as clientId.
      /// </summary>
      private enum EventId
      {
         kProjectLoaded
      }

      /// <summary>
      /// Builds the window view models and the job manager once, subscribes to the project-loaded
      /// flag and listens for changes in the number of invalid previews; removeImages is handed to
      /// the job manager only.
      /// </summary>
      public PreviewAnalysisManager( ProjectManager projectManager,
                                     IWindowManager windowManager,
                                     IPreviewKeyboardHandler keyboardHandler,
                                     ProjectEventGroup projectEventGroup,
                                     OverlapEventGroup overlapEventGroup,
                                     ColorBalancingEventGroup colorBalancingEventGroup,
                                     ImageSelection imageSelection,
                                     Action<List<ImageData>> removeImages )
      {
         _projectManager = projectManager;
         _projectEventGroup = projectEventGroup;
         _overlapEventGroup = overlapEventGroup;
         _colorBalancingEventGroup = colorBalancingEventGroup;
         _imageSelection = imageSelection;
         _windowManager = windowManager;

         _areaHistogramWindowViewModel = new AreaHistogramWindowViewModel( keyboardHandler, "Area Histogram", colorBalancingEventGroup );
         _inspectorViewModel = new InspectorViewModel( _windowManager, keyboardHandler, _projectManager, colorBalancingEventGroup, "Preview Analysis", imageSelection );
         _inspectionViewModel = new ColorBalancingInspectionWindowViewModel( keyboardHandler, _projectManager, colorBalancingEventGroup, "Preview Analysis", imageSelection );
         _proofReadInspectionViewModel = new ColorBalancingInspectionWindowViewModel( keyboardHandler, _projectManager, colorBalancingEventGroup, "Proofread", imageSelection );
         _previewCompareViewModel = new PreviewCompareWindowViewModel( keyboardHandler, _projectManager );

         _jobManager = new ColorBalanceJobManager( keyboardHandler, windowManager, imageSelection, removeImages );

         // Dispatcher.CurrentDispatcher is the dispatcher of the thread running this constructor,
         // used with Normal priority for the events it delivers.
         _dataEventDispatcher = new DataEventDispatcher( this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal );
         projectEventGroup.IsProjectLoaded.Subscribe( _dataEventDispatcher, (int)(EventId.kProjectLoaded) );

         _projectManager.OnNoOfInvalidPreviewsChanged += OnNoOfInvalidPreviewsChanged;
      }

      /// <summary>
      /// Only the project-loaded flag is subscribed; when its value is false, both sequence lists
      /// are emptied, so inspector views no longer get sequences from before that change.
      /// </summary>
      public void HandleDataEvent( int clientId, DataEventBase dataEvent )
      {
         if( clientId == (int)EventId.kProjectLoaded && !_projectEventGroup.IsProjectLoaded.Data )
         {
            _pasPanaTopologySequences.Clear();
            _topologySequences.Clear();
         }
      }

      /// <summary>
      /// Raised by ProjectManager; refreshes the computed flags, including ArePreviewsMissing.
      /// </summary>
      private void OnNoOfInvalidPreviewsChanged( int noOfInvalidPreviews )
      {
         UpdateProperties();
      }

      /// <summary>
      /// Entry point of a full run. It is refused while the job manager reports jobs in progress;
      /// otherwise PasPana projects take the PasPana path and all others the normal one.
      /// </summary>
      public void OnStartSequence()
      {
         if( _jobManager.HasJobsInProgress )
         {
            PopupMessage.Show( 15, _messageTitle, "Job already in progress", null, true );
            return;
         }

         if( _projectManager.IsPasPana )
         {
            OnStartPasPanaSequence();
            return;
         }

         OnStartNormalSequence();
      }

      /// <summary>
      /// Starts a PasPana run: it sets the color-balancing-in-progress flag, which makes CanRun
      /// false, opens the activity scope and launches the topology search, whose DoneEvent
      /// continues in OnPasPanaTopologiesFoundInSequence.
      /// </summary>
      public void OnStartPasPanaSequence()
      {
         _projectEventGroup.IsColorBalancingInProgress.Data = true;
         _colorBalanceActivity = new ScopedActivity( "Color Balancing..." );

         // Closes the normal-run sequences still held and empties the PasPana list before this run
         // fills it.
         foreach( TopologySequence topologySequence in _topologySequences )
         {
            topologySequence.Close();
         }
         _pasPanaTopologySequences.Clear();

         // Images, the auto-create flag and the overwrite flag are taken as they stand now.
         _pasPanaFindTopologiesSequence = new PasPanaFindTopologiesSequence( this,
                                                                             _jobManager,
                                                                             _projectManager,
                                                                             _projectEventGroup,
                                                                             _overlapEventGroup,
                                                                             _colorBalancingEventGroup,
                                                                             _imagesToAnalyzeDictionary,
                                                                             _automaticallyCreatePreviews,
                                                                             _overwriteIIQPreviews );
         _pasPanaFindTopologiesSequence.DoneEvent += OnPasPanaTopologiesFoundInSequence;
         _pasPanaFindTopologiesSequence.Start();
      }

      /// <summary>
      /// Starts a normal run in the same way as the PasPana path, with the search's DoneEvent
      /// continuing in OnTopologiesFoundInSequence.
      /// </summary>
      public void OnStartNormalSequence()
      {
         _projectEventGroup.IsColorBalancingInProgress.Data = true;
         _colorBalanceActivity = new ScopedActivity( "Color Balancing..." );

         // Earlier sequences are closed before the list is emptied, so during this run
         // _topologySequences holds only its own sequences.
         foreach( TopologySequence topologySequence in _topologySequences )
         {
            topologySequence.Close();
         }
         _topologySequences.Clear();

         _findTopologiesSequence = new FindTopologiesSequence( this,
                                                               _jobManager,
                                                               _projectManager,
                                                               _projectEventGroup,
                                                               _overlapEventGroup,
                                                               _colorBalancingEventGroup,
                                                               _imagesToAnalyzeDictionary,
                                                               _automaticallyCreatePreviews,
                                                               _overwriteIIQPreviews );
         _findTopologiesSequence.DoneEvent += OnTopologiesFoundInSequence;
         _findTopologiesSequence.Start();
      }

      /// <summary>
      /// Continues a PasPana run after the topology search. On failure the run ends here: the
      /// in-progress flag is cleared and the activity scope disposed. On success the search results
      /// become the shared lists and balancing starts at topology 0. The search's own progress
      /// group is closed in both cases.
      /// </summary>
      private void OnPasPanaTopologiesFoundInSequence( bool result,
                                                       bool isCancelled )
      {
         if( !result )
         {
            _projectEventGroup.IsColorBalancingInProgress.Data = false;
            _colorBalanceActivity?.Dispose();
            _colorBalanceActivity = null;
         }
         else
         {
            // SetTopologyList must run before the first sequence starts, because the sequence
            // start reads _topologyList for the step name and the topology.
            SetTopologyList( _pasPanaFindTopologiesSequence.TopologyList );
            _previewList = _pasPanaFindTopologiesSequence.PreviewList;
            _connectionList = _pasPanaFindTopologiesSequence.ConnectionList;
            _overlapInfoList = _pasPanaFindTopologiesSequence.OverlapInfoList;

            _topologyNoInProgress = 0;
            PasPanaStartTopologySequence( _topologyNoInProgress );
         }

         _pasPanaFindTopologiesSequence.ProgressBarJobGroup.Done( true );
      }

      /// <summary>
      /// Normal-run counterpart of OnPasPanaTopologiesFoundInSequence, with the same failure,
      /// success and progress handling.
      /// </summary>
      private void OnTopologiesFoundInSequence( bool result,
                                                bool isCancelled )
      {
         if( !result )
         {
            _projectEventGroup.IsColorBalancingInProgress.Data = false;
            _colorBalanceActivity?.Dispose();
            _colorBalanceActivity = null;
         }
         else
         {
            SetTopologyList( _findTopologiesSequence.TopologyList );
            _previewList = _findTopologiesSequence.PreviewList;
            _connectionList = _findTopologiesSequence.ConnectionList;
            _overlapInfoList = _findTopologiesSequence.OverlapInfoList;

            _topologyNoInProgress = 0;
            StartTopologySequence( _topologyNoInProgress );
         }

         _findTopologiesSequence.ProgressBarJobGroup.Done( true );
      }

      /// <summary>
      /// Builds and starts the PasPana balancing sequence for topology number no. The step name
      /// counts from one: no 1 with 3 topologies gives "Balance 2 of 3", while a single topology
      /// gets "Color Balancing". Option values such as SavePreviews and the bias flags are taken as
      /// they stand when the sequence is created.
      /// </summary>
      private void PasPanaStartTopologySequence( int no )
      {
         string stepName = $"Balance {no + 1} of {_topologyList.Count}";

         if( _topologyList.Count == 1 )
         {
            stepName = "Color Balancing";
         }

         _pasPanaTopologySequence = new PasPanaTopologySequence( this, _jobManager, _projectManager, _projectEventGroup, _overlapEventGroup,
                                                                 _colorBalancingEventGroup, stepName, _imagesToAnalyzeDictionary, _topologyList[ no ],
                                                                 _previewList, _connectionList, SavePreviews, UseMidToneLuminosity, _fixOverlapBias,
                                                                 _fixSideLapBias );

         // The sequence is listed before its done handler can run, because that handler finishes
         // the progress group of every listed sequence.
         _pasPanaTopologySequences.Add( _pasPanaTopologySequence );
         _pasPanaTopologySequence.DoneEvent += OnPasPanaTopologySequenceDone;
         _pasPanaTopologySequence.Start();
      }

      /// <summary>
      /// Normal-run counterpart of PasPanaStartTopologySequence, with the same step naming and
      /// option handling.
      /// </summary>
      private void StartTopologySequence( int no )
      {
         string stepName = $"Balance {no + 1} of {_topologyList.Count}";

         if( _topologyList.Count == 1 )
         {
            stepName = "Color Balancing";
         }

         _topologySequence = new TopologySequence( this, _jobManager, _projectManager, _projectEventGroup, _overlapEventGroup,
                                                   _colorBalancingEventGroup, stepName, _imagesToAnalyzeDictionary, _topologyList[ no ],
                                                   _previewList, _connectionList, SavePreviews, UseMidToneLuminosity, _fixOverlapBias,
                                                   _fixSideLapBias );

         _topologySequences.Add( _topologySequence );
         _topologySequence.DoneEvent += OnTopologySequenceDone;
         _topologySequence.Start();
      }

      /// <summary>
      /// Advances a PasPana run. After a success with topologies left, the next sequence starts and
      /// the method returns early. After the last success, a failure or a cancellation it falls
      /// through: every listed progress group is finished with isCancelled, the in-progress flag is
      /// cleared and the activity scope disposed. Example with 2 topologies: the first success
      /// moves to index 1 and starts it; the second moves to 2, which equals Count, so the run
      /// ends.
      /// </summary>
      private void OnPasPanaTopologySequenceDone( bool result, bool isCancelled )
      {
         if( result )
         {
            _topologyNoInProgress++;

            // A null list also ends the run instead of starting another sequence.
            if( (_topologyList == null) || (_topologyNoInProgress >= _topologyList.Count) )
            {
               _projectEventGroup.IsColorBalancingInProgress.Data = false;
            }
            else
            {
               // PasPanaStartTopologySequence overwrites _pasPanaTopologySequence, so the previous sequence is
               // captured first. That lets its progress group be closed after the next one has
               // started.
               PasPanaTopologySequence topologySequence = _pasPanaTopologySequence;
               PasPanaStartTopologySequence( _topologyNoInProgress );
               topologySequence?.ProgressBarJobGroup?.Done( true );
               return;
            }
         }
         else if( !isCancelled )
         {
            // Only failures that were not cancellations get a popup; both cases still reach the
            // cleanup below.
            PopupMessage.Show( 15, _messageTitle, "Color balancing failed", null, true );
         }

         // finish the progress of all topology jobs
         foreach( PasPanaTopologySequence topologySequence in _pasPanaTopologySequences )
         {
            Logger.LogDebug( $"---> PreviewAnalysis: calling Done() on topologySequence.ProgressBarJobGroup" );
            topologySequence.ProgressBarJobGroup.Done( isCancelled );
         }

         Logger.LogDebug( $"ToDo Clip for all topologies" );
         // Cleared here as well as in the success branch, so failed and cancelled runs also
         // release the in-progress flag.
         _projectEventGroup.IsColorBalancingInProgress.Data = false;
         _colorBalanceActivity?.Dispose();
         _colorBalanceActivity = null;
      }

      /// <summary>
      /// Same flow as OnPasPanaTopologySequenceDone, applied to the normal run's sequences and
      /// list.
      /// </summary>
      private void OnTopologySequenceDone( bool result,
                                           bool isCancelled )
      {
         if( result )
         {
            _topologyNoInProgress++;

            if( (_topologyList == null) || (_topologyNoInProgress >= _topologyList.Count) )
            {
               _projectEventGroup.IsColorBalancingInProgress.Data = false;
            }
            else
            {
               // Same hand-over as in the PasPana handler: the finished sequence is held in a
               // local so its progress group can be closed after the next sequence replaces the
               // field.
               TopologySequence topologySequence = _topologySequence;
               StartTopologySequence( _topologyNoInProgress );
               topologySequence?.ProgressBarJobGroup?.Done( true );
               return;
            }
         }
         else if( !isCancelled )
         {
            PopupMessage.Show( 15, _messageTitle, "Color balancing failed", null, true );
         }

         // finish the progress of all topology jobs
         foreach( TopologySequence topologySequence in _topologySequences )
         {
            topologySequence.ProgressBarJobGroup.Done( isCancelled );
         }

         Logger.LogDebug( $"ToDo Clip for all topologies" );
         _projectEventGroup.IsColorBalancingInProgress.Data = false;
         _colorBalanceActivity?.Dispose();
         _colorBalanceActivity = null;
      }

      /// <summary>
      /// Starts a two-job proofread chain on the proofread preview set: a TopologyJob, then
      /// OverlapAnalysisJob on the first resulting topology, both reporting to
      /// OnAnalyzeProofReadJobDone. It is refused while jobs are in progress, with no analysis
      /// images, or before a topology search has produced topologies.
      /// </summary>
      public void OnStartProofReadAnalysis( ColorBalanceJobManager jobManager )
      {
         if( _jobManager.HasJobsInProgress )
         {
            PopupMessage.Show( 15, _messageTitle, "Job already in progress", null, true );
            return;
         }

         if( _imagesToAnalyzeDictionary.Count == 0 )
         {
            PopupMessage.Show( 15, _messageTitle, "No images to proofread", null, true );
            return;
         }

         // _topologyList is only assigned once a topology search has finished.
         if( (_topologyList == null) || (_topologyList.Count == 0) )
         {
            PopupMessage.Show( 15, _messageTitle, "No images to analyze", null, true );
            return;
         }

         // Preview options come from the current event group values: mid-tone use and limits, with
         // PreviewScaleEvent passed as ReduceSize.
         Preview.Options options = new Preview.Options()
         {
            UseMidToneLuminosity = _colorBalancingEventGroup.EnableMidTonesDataEvent.Data,
            MidToneLowerLimit = _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data,
            MidToneUpperLimit = _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data,
            ReduceSize = _colorBalancingEventGroup.PreviewScaleEvent.Data
         };

         // The job reads _overlapInfoList from the last topology search.
         TopologyJob topologyJob = new TopologyJob( _projectManager, _imagesToAnalyzeDictionary.Values.ToList(), _overlapInfoList, _projectManager.ProofReadPreviewSetId, options, false )
         {
            OnCompletion = OnAnalyzeProofReadJobDone
         };

         // The stage is reset before queueing, so the completion handler treats the first callback
         // as the TopologyJob.
         _jobNo = 0;
         _jobManager.AddJob( topologyJob );
      }

      /// <summary>
      /// Handles both proofread stages by switching on _jobNo. Stage 0 stores the proofread
      /// topology, preview and connection lists, moves to stage 1 and queues OverlapAnalysisJob.
      /// Stage 1 stores the sidelap info, resets the stage and opens the proofread inspection
      /// window. A failure, or a job of the wrong type for the stage, falls through and resets
      /// _jobNo to 0 with no popup.
      /// </summary>
      private void OnAnalyzeProofReadJobDone( IColorBalanceJob job, bool success )
      {
         switch( _jobNo )
         {
            case 0:
               if( job is TopologyJob jobForProcessing )
               {
                  if( success )
                  {
                     _proofReadTopologyList = jobForProcessing.TopologyList;
                     _proofReadPreviewList = jobForProcessing.PreviewList;
                     _proofReadConnectionList = jobForProcessing.ConnectionList;

                     _jobNo++;
                     // Only topology 0 of the proofread result is analyzed; the mid-tone flag is
                     // read at queue time.
                     OverlapAnalysisJob overlapAnalysisJob = new OverlapAnalysisJob( _projectManager.IsPasPana, _imagesToAnalyzeDictionary, _proofReadTopologyList[ 0 ],
                                                                                     _proofReadConnectionList, _proofReadPreviewList )
                     { OnCompletion = OnAnalyzeProofReadJobDone, UseMidTones = UseMidToneLuminosity };
                     _jobManager.AddJob( overlapAnalysisJob );
                     return;
                  }
               }

               break;

            case 1:
               if( job is OverlapAnalysisJob job2 )
               {
                  if( success )
                  {
                     _proofReadSidelapInfoList = job2.SidelapInfoList;
                     _jobNo = 0;

                     // The window gets the normal run's sequences for topology, connections,
                     // exposure, images and sidelaps, each paired with the proofread previews;
                     // with no normal sequences it gets an empty list.
                     List<ITopologyInfo> topologyInfos = new List<ITopologyInfo>();
                     foreach( TopologySequence topologySequence in _topologySequences )
                     {
                        TopologyInfo topologyInfo = new TopologyInfo();
                        topologyInfo.Topology = topologySequence.Topology;
                        topologyInfo.ConnectionList = topologySequence.ConnectionList;
                        topologyInfo.ExposureDataList = topologySequence.ExposureDataList;
                        topologyInfo.ImageList = topologySequence.ImageList;
                        topologyInfo.SidelapInfoList = topologySequence.SidelapInfoList;
                        topologyInfo.PreviewList = _proofReadPreviewList;
                        topologyInfos.Add( topologyInfo );
                     }
                     _proofReadInspectionViewModel.Update( topologyInfos );
                     WindowManagement.OpenWindowWithModel( _proofReadInspectionViewModel, _windowManager );
                     return;
                  }
               }

               break;
         }

         _jobNo = 0;
      }

      /// <summary>
      /// Highlights the analysis images in the shared ImageSelection and shows their count, for
      /// example "Show 12".
      /// </summary>
      public void OnShowImagesForAnalysis()
      {
         _imageSelection.SelectImages( _imagesToAnalyzeDictionary.Keys.ToList() );
         ImageForAnalysisInfo = $"Show {GetNoOfImagesToBeAnalyzed()}";
      }

      /// <summary>
      /// Adds every working-set image whose camera configuration has the default CameraColor and
      /// the Center position, then goes through OnAddImagesForAnalysis, which applies its own
      /// per-project checks to them. Returns null while the set is locked.
      /// </summary>
      public List<ImageData> OnAddAllImagesForAnalysis()
      {
         if( !_isImageSetEditEnabled )
         {
            PopupMessage.Show( 15, _messageTitle, "Cannot change image set while analyzing", null, true );
            return null;
         }

         List<ImageData> images = _projectManager.WorkingSet.Images.Values.Where( i => (i.Configuration.ColorType == default( CameraColor )) &&
                                                                                       (i.Configuration.Position == CameraPosition.Center) ).ToList();

         return OnAddImagesForAnalysis( images );
      }

      /// <summary>
      /// Adds images to the analysis set and returns a new list of all images now in it, or null
      /// while the set is locked. With images null, the images highlighted in ImageSelection are
      /// used. PasPana projects accept only images whose color type matches CurrentCameraColor;
      /// other projects accept only Center images of one camera configuration. Images already in
      /// the set count as neither added nor failed.
      /// </summary>
      public List<ImageData> OnAddImagesForAnalysis( List<ImageData> images = null )
      {
         if( !_isImageSetEditEnabled )
         {
            PopupMessage.Show( 15, _messageTitle, "Cannot change image set while analyzing", null, true );
            return null;
         }

         List<ImageData> imageList = new List<ImageData>();

         if( images == null )
         {
            imageList = _imageSelection.GetHighlightedImages();
         }
         else
         {
            imageList = images;
         }

         int noImagesAdded = 0;
         int noImagesFailed = 0;

         if( _projectManager.IsPasPana )
         {
            CameraColor cameraColor = CurrentCameraColor;

            foreach( ImageData image in imageList )
            {
               if( image.Configuration.ColorType != CurrentCameraColor )
               {
                  noImagesFailed++;
               }
               else
               {
                  // TryAdd returns false for a UniqueID already held, leaving the first entry in
                  // place.
                  if( _imagesToAnalyzeDictionary.TryAdd( image.UniqueID, image ) )
                  {
                     noImagesAdded++;
                  }
               }
            }
         }
         else
         {
            // The accepted configuration id comes from the first incoming image, but an image
            // already in the set takes precedence. Example: the set holds id 3 and images with ids
            // 3, 3 and 5 arrive; the two with id 3 are added if new and Center, the one with id 5
            // fails.
            int currentCameraId = -1;

            if( imageList.Count > 0 )
            {
               currentCameraId = imageList[ 0 ].Configuration.Id;
            }

            if( _imagesToAnalyzeDictionary.Count > 0 )
            {
               currentCameraId = _imagesToAnalyzeDictionary.First().Value.Configuration.Id;
            }

            // With an empty imageList the loop does nothing and the text reads "Add 0/0".
            foreach( ImageData image in imageList )
            {
               if( currentCameraId != image.Configuration.Id )
               {
                  noImagesFailed++;
               }
               else if( image.Configuration.Position != CameraPosition.Center )
               {
                  noImagesFailed++;
               }
               else
               {
                  if( _imagesToAnalyzeDictionary.TryAdd( image.UniqueID, image ) )
                  {
                     noImagesAdded++;
                  }
               }
            }
         }

         // Example: 5 images with 1 rejected and 1 already held give "Add 3/5 - 1 failed" and a
         // popup.
         if( noImagesFailed > 0 )
         {
            ImageForAnalysisInfo = $"Add {noImagesAdded}/{imageList.Count} - {noImagesFailed} failed";
            PopupMessage.Show( 15, _messageTitle, "Images must be nadir and have same position", null, true );
         }
         else
         {
            ImageForAnalysisInfo = $"Add {noImagesAdded}/{imageList.Count}";
         }

         UpdateProperties();

         // A new list is returned, so later changes to the set do not show up in the caller's
         // copy.
         List<ImageData> imageDataList = new List<ImageData>();
         imageDataList.AddRange(_imagesToAnalyzeDictionary.Values);
         return imageDataList;
      }

      /// <summary>
      /// Removes the given images by UniqueID and returns a new list of what remains, or null while
      /// the set is locked. Images not in the set are skipped, and the text reports removed over
      /// requested, for example "Removed 2/4".
      /// </summary>
      public List<ImageData> OnRemoveImagesForAnalysis( List<ImageData> imageList )
      {
         if( !_isImageSetEditEnabled )
         {
            PopupMessage.Show( 15, _messageTitle, "Cannot change image set while analyzing", null, true );
            return null;
         }

         int noImagesRemoved = 0;

         foreach( ImageData image in imageList )
         {
            if( _imagesToAnalyzeDictionary.ContainsKey( image.UniqueID ) )
            {
               _imagesToAnalyzeDictionary.Remove( image.UniqueID );
               noImagesRemoved++;
            }
         }

         ImageForAnalysisInfo = $"Removed {noImagesRemoved}/{imageList.Count}";

         UpdateProperties();

         List<ImageData> imageDataList = new List<ImageData>();
         imageDataList.AddRange( _imagesToAnalyzeDictionary.Values );
         return imageDataList;
      }

      /// <summary>
      /// Empties the analysis set unless it is locked; topology and preview lists from an earlier
      /// search are kept.
      /// </summary>
      public void OnClearImagesForAnalysis()
      {
         if( !_isImageSetEditEnabled )
         {
            PopupMessage.Show( 15, _messageTitle, "Cannot change image set while analyzing", null, true );
            return;
         }

         _imagesToAnalyzeDictionary.Clear();
         ImageForAnalysisInfo = "Clear";

         UpdateProperties();
      }

      /// <summary>
      /// Same as OnStartSequence, including its in-progress guard.
      /// </summary>
      public void OnRunAllJobs()
      {
         OnStartSequence();
      }

      private int GetNoOfImagesToBeAnalyzed()
      {
         return _imagesToAnalyzeDictionary.Count;
      }

      /// <summary>
      /// Stores the search result, rebuilds TopologyList as 0..n-1 and resets the selection to the
      /// first topology. TopologyList is rebuilt before the index is set, so any clamping uses the
      /// new count. Notices are raised by hand because TopologyList is a plain List whose contents
      /// change without notification.
      /// </summary>
      private void SetTopologyList( List<Dictionary<string, IImageNode>> topologyList )
      {
         _topologyList = topologyList;

         TopologyList.Clear();

         for( int i = 0; i < _topologyList.Count; i++ )
         {
            TopologyList.Add( i );
         }

         TopologyListIndex = 0;

         NotifyOfPropertyChange( nameof( TopologyList ) );
         NotifyOfPropertyChange( nameof( TopologyListIndex ) );
         NotifyOfPropertyChange( nameof( HasTopologies ) );
      }

      /// <summary>
      /// Gives the topology at TopologyListIndex, or returns false with null when no search has
      /// produced topologies.
      /// </summary>
      private bool GetCurrentTopology( out Dictionary<string, IImageNode> topology )
      {
         if( (_topologyList != null) && (_topologyList.Count > 0) )
         {
            topology = _topologyList[ TopologyListIndex ];
            return true;
         }

         topology = null;
         return false;
      }

      /// <summary>
      /// Collects the images and previews a job works on. With F5 or F6 held at call time it
      /// returns the whole preview list and all analysis images; otherwise it returns only the
      /// current topology's entries, looked up by node key in _previewList, where a missing key
      /// throws KeyNotFoundException. Returns true when at least one image was collected.
      /// </summary>
      private bool GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList,
                                                        out Dictionary<string, Preview> previewList,
                                                        bool selectAll = false )
      {
         imageList = new List<ImageData>();
         previewList = new Dictionary<string, Preview>();

         if( Keyboard.IsKeyDown( Key.F5 ) || Keyboard.IsKeyDown( Key.F6 ) )
         {
            // select for ALL topologies:
            previewList = _previewList;
            imageList = _imagesToAnalyzeDictionary.Values.ToList();
         }
         else
         {
            // only for current topology
            if( GetCurrentTopology( out Dictionary<string, IImageNode> currentTopology ) &&
                (_previewList != null) && (_previewList.Count > 0) )
            {
               foreach( KeyValuePair<string, IImageNode> keyValuePair in currentTopology )
               {
                  previewList.Add( keyValuePair.Key, _previewList[ keyValuePair.Key ] );
                  imageList.Add( keyValuePair.Value.ImageData );
               }
            }
         }

         return imageList.Count > 0;
      }

      /// <summary>
      /// Opens the area histogram for the previews GetCurrentTopologyImagesAndPreviews returns: all
      /// of them when F5 or F6 is held, otherwise the current topology's; with none it shows a
      /// popup.
      /// </summary>
      public void OnShowAreaHistogram()
      {
         GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList, selectAll:true );

         if( previewList.Count > 0 )
         {
            _areaHistogramWindowViewModel.Setup( previewList );
            WindowManagement.OpenWindowWithModel( _areaHistogramWindowViewModel, _windowManager );
            return;
         }

         PopupMessage.Show( 15, "Color Balancing", "No images selected for Color Balancing", null, true );
      }

      /// <summary>
      /// Opens the inspector with topology data taken in this order: the PasPana sequences of the
      /// last run, otherwise the normal sequences, otherwise one entry built from the current
      /// topology and the shared lists. With no analysis images it opens the window without
      /// updating it. Any exception, such as from a missing topology list, is logged and reported
      /// with a popup.
      /// </summary>
      public void OnShowInspector()
      {
         try
         {
            List<ITopologyInfo> topoliguInfoList = new List<ITopologyInfo>();

            if( HasImagesForAnalysis == false )
            {
               TopologyInfo topoliguInfo = new TopologyInfo()
               {
                  ExposureDataList = _exposureDataList,
                  ImageList = _imagesToAnalyzeDictionary.Values.ToList(),
                  ConnectionList = _connectionList,
                  PreviewList = null,
                  SidelapInfoList = _sidelapInfoList,
                  Topology = _topologyList[ TopologyListIndex ]
               };

               topoliguInfoList.Add( topoliguInfo );

               WindowManagement.OpenWindowWithModel( _inspectorViewModel, _windowManager );
               return;
            }

            // Sequences implement ITopologyInfo and are passed as they are.
            if( _pasPanaTopologySequences.Count > 0 )
            {
               foreach( PasPanaTopologySequence topologySequence in _pasPanaTopologySequences )
               {
                  topoliguInfoList.Add( topologySequence );
               }
            }
            else if( _topologySequences.Count > 0 )
            {
               foreach( TopologySequence topologySequence in _topologySequences )
               {
                  topoliguInfoList.Add( topologySequence );
               }
            }
            else
            {
               // Without any run, the entry combines the current topology with its previews; a
               // null _topologyList throws here and ends in the catch.
               GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList, selectAll:true );

               TopologyInfo topoliguInfo = new TopologyInfo()
               {
                  ExposureDataList = _exposureDataList,
                  ImageList = imageList,
                  ConnectionList = _connectionList,
                  PreviewList = previewList,
                  SidelapInfoList = _sidelapInfoList,
                  Topology = _topologyList[ TopologyListIndex ]
               };

               topoliguInfoList.Add( topoliguInfo );
            }

            _inspectorViewModel.Update( topoliguInfoList );
            WindowManagement.OpenWindowWithModel( _inspectorViewModel, _windowManager );
         }
         catch( Exception e )
         {
            Logger.LogWarning( $"ShowInspector: Exception: {e.Message}" );
            PopupMessage.Show( 15, "Color Balancing", "Unable to open Inspector", null, true );
         }
      }

      /// <summary>
      /// Opens an inspection window, only after a search has produced topologies. With F5 or F6
      /// held it opens the proofread window built from the normal sequences and the proofread
      /// previews; otherwise the analysis window gets the normal sequences, or, with none, one
      /// entry for the current topology.
      /// </summary>
      public void OnShowInspectorWindow()
      {
         if( (_topologyList != null) && (_topologyList.Count > 0) )
         {
            if( Keyboard.IsKeyDown( Key.F5 ) || Keyboard.IsKeyDown( Key.F6 ) )
            {
               List<ITopologyInfo> topologyInfos = new List<ITopologyInfo>();
               foreach( TopologySequence topologySequence in _topologySequences )
               {
                  TopologyInfo topologyInfo = new TopologyInfo();
                  topologyInfo.Topology = topologySequence.Topology;
                  topologyInfo.ConnectionList = topologySequence.ConnectionList;
                  topologyInfo.ExposureDataList = topologySequence.ExposureDataList;
                  topologyInfo.ImageList = topologySequence.ImageList;
                  topologyInfo.SidelapInfoList = topologySequence.SidelapInfoList;
                  topologyInfo.PreviewList = _proofReadPreviewList;
                  topologyInfos.Add( topologyInfo );
               }
               _proofReadInspectionViewModel.Update( topologyInfos );
               WindowManagement.OpenWindowWithModel( _proofReadInspectionViewModel, _windowManager );
            }
            else
            {
               List<ITopologyInfo> topologyInfos = new List<ITopologyInfo>();
               if( _topologySequences.Count == 0 )
               {
                  GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList, selectAll:false );
                  TopologyInfo topologyInfo = new TopologyInfo()
                  {
                     ExposureDataList = _exposureDataList,
                     ImageList = imageList,
                     ConnectionList = _connectionList,
                     PreviewList = previewList,
                     SidelapInfoList = _sidelapInfoList,
                     Topology = _topologyList[ TopologyListIndex ]
                  };
                  topologyInfos.Add( topologyInfo );
               }
               else
               {
                  foreach( TopologySequence topologySequence in _topologySequences )
                  {
                     topologyInfos.Add( topologySequence );
                  }
               }
               _inspectionViewModel.Update( topologyInfos );
               WindowManagement.OpenWindowWithModel( _inspectionViewModel, _windowManager );
            }
         }
      }

      /// <summary>
      /// Opens the preview compare window for all analysis images, or shows a popup when the set is
      /// empty.
      /// </summary>
      public void OnShowCompareWindow()
      {
         if( (_imagesToAnalyzeDictionary == null) || (_imagesToAnalyzeDictionary.Count == 0) )
         {
            PopupMessage.Show( 15, _messageTitle, "No images selected", null, true );
            return;
         }

         _previewCompareViewModel.Update( _imagesToAnalyzeDictionary );
         WindowManagement.OpenWindowWithModel( _previewCompareViewModel, _windowManager );
      }

      /// <summary>
      /// Invalidates previews through ProjectManager and logs the invalidated count before and
      /// after the call, for example "Invalidate Previews 0-&gt;12".
      /// </summary>
      public void OnInvalidatePreviews()
      {
         int noOfImages = _projectManager.GetNoOfInvalidatedPreviews();
         _projectManager.InvalidatePreviews();
         Logger.LogDebug( $"Invalidate Previews {noOfImages}->{_projectManager.GetNoOfInvalidatedPreviews()}" );
      }

      /// <summary>
      /// Queues preview generation for all analysis images in its own progress group;
      /// OverwriteIIQPreviews is read at queue time.
      /// </summary>
      public void OnGeneratePreviews()
      {
         if( _imagesToAnalyzeDictionary.Count == 0 )
         {
            PopupMessage.Show( 15, _messageTitle, "No images to make previews for", null, true );
            return;
         }

         GeneratePreviewJob job = new GeneratePreviewJob( _projectManager, null, _imagesToAnalyzeDictionary, _overwriteIIQPreviews )
         {
            OnCompletion = OnJobDone
         };
         // The group is assigned to the job before queueing, so OnJobDone can close it through
         // job.JobGroup.
         job.JobGroup = _jobManager.AddJobGroup( "Creating New Previews", true );

         _jobManager.AddJob( job, job.JobGroup );
      }

      /// <summary>
      /// Runs only the topology search: it neither sets the color-balancing-in-progress flag nor
      /// starts balancing. Emptying the normal sequence list means OnShowInspector and
      /// OnShowInspectorWindow build their entry from the current topology until the next run,
      /// unless OnShowInspector still holds PasPana sequences.
      /// </summary>
      public void OnTopologyAnalysis()
      {
         if( _jobManager.HasJobsInProgress )
         {
            PopupMessage.Show( 15, _messageTitle, "Job already in progress", null, true );
            return;
         }

         _topologySequences.Clear();

         _findTopologiesSequence = new FindTopologiesSequence( this, _jobManager, _projectManager, _projectEventGroup, _overlapEventGroup,
                                                               _colorBalancingEventGroup, _imagesToAnalyzeDictionary, _automaticallyCreatePreviews,
                                                               _overwriteIIQPreviews );
         _findTopologiesSequence.DoneEvent += OnTopologyAnalysisDone;
         _findTopologiesSequence.Start();
      }

      /// <summary>
      /// On success the search results replace the shared lists and the search's Info is shown; the
      /// progress group is closed either way.
      /// </summary>
      private void OnTopologyAnalysisDone( bool result, bool isCancelled )
      {
         if( result )
         {
            SetTopologyList( _findTopologiesSequence.TopologyList );
            _previewList = _findTopologiesSequence.PreviewList;
            _connectionList = _findTopologiesSequence.ConnectionList;
            _overlapInfoList = _findTopologiesSequence.OverlapInfoList;

            Info = _findTopologiesSequence.Info;
         }
         
         _findTopologiesSequence.ProgressBarJobGroup.Done( true );
      }

      /// <summary>
      /// Queues exposure value analysis for the current topology, or for all analysis images when
      /// F5 or F6 is held; its options are built from the event group at this time.
      /// </summary>
      public void OnExposureAnalysis()
      {
         bool useSelection = Keyboard.IsKeyDown( Key.F5 ) || Keyboard.IsKeyDown( Key.F6 );

         if( GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList, useSelection ) )
         {
            ExposureValueAnalysisJob.Options options = new ExposureValueAnalysisJob.Options( _colorBalancingEventGroup );

            ExposureValueAnalysisJob job = new ExposureValueAnalysisJob( imageList, previewList, options )
            {
               OnCompletion = OnExposureAnalysisDone
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No Previews to analyze\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Stores the exposure data for leveling and the inspector, then refreshes HasExposureValues.
      /// Callbacks for other job types are ignored, and a failure shows a popup naming the job.
      /// </summary>
      private void OnExposureAnalysisDone( IColorBalanceJob job, bool success )
      {
         if( job is not ExposureValueAnalysisJob exposureAnalysisJob )
         {
            return;
         }

         if( success )
         {
            _exposureDataList = exposureAnalysisJob.ExposureDatalist;

            NotifyOfPropertyChange( nameof( HasExposureValues ) );

            Info = exposureAnalysisJob.Info;
            job.JobGroup.Done( true );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, job.Name + " done with failure", null, true );
         }

         UpdateProperties();
      }

      /// <summary>
      /// Queues exposure parameter leveling with the last exposure analysis result and SaveImage
      /// set; it needs a selected topology and at least one collected image.
      /// </summary>
      public void OnExposureParameterLeveling()
      {
         bool useSelection = Keyboard.IsKeyDown( Key.F5 ) || Keyboard.IsKeyDown( Key.F6 );

         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList, useSelection ) )
         {
            ExposureParameterLevelingJob job = new ExposureParameterLevelingJob( _projectManager, imageList, previewList, _exposureDataList )
            {
               OnCompletion = OnJobDone,
               SaveImage = true
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images with analyzed exposure parameters\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Queues overlap analysis of the current topology with the connections from the search; the
      /// mid-tone flag is read at queue time.
      /// </summary>
      public void OnOverlapAnalysis()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            OverlapAnalysisJob job = new OverlapAnalysisJob( _projectManager.IsPasPana, _imagesToAnalyzeDictionary, topology, _connectionList, previewList )
            {
               OnCompletion = OnJobDone,
               UseMidTones = UseMidToneLuminosity
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Queues overlap correction for the current topology with the overlap bias flag, the
      /// mid-tone flag and the algorithm chosen from OverlapAlgorithmList.
      /// </summary>
      public void OnOverlap()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            OverlapJob job = new OverlapJob( _projectManager, topology, previewList, _imagesToAnalyzeDictionary )
            {
               OnCompletion = OnJobDone,
               FixBias = FixOverlapBias,
               UseMidTones = UseMidToneLuminosity,
               Algorithm = OverlapAlgorithmIndex
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Passes the full _previewList rather than the current topology's subset, while still
      /// requiring that subset to be non-empty.
      /// </summary>
      public void OnOverlapAI()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            OverlapAiJob job = new OverlapAiJob( _projectManager, topology, _previewList, _imagesToAnalyzeDictionary )
            {
               OnCompletion = OnJobDone
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Queues the sun angle job for the current topology with the sun-angle-dependent slope
      /// setting.
      /// </summary>
      public void OnSunAngleAnalysis()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            SunAngleJob job = new SunAngleJob( _projectManager, topology, previewList, _imagesToAnalyzeDictionary )
            {
               OnCompletion = OnJobDone,
               UseSunAngleDependentSlope = UseSunAngleDependentSlope
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// This runs overlap analysis restricted to sidelaps. Its completion handler only acts on
      /// OverlapAnalysisJob instances, the job queued here.
      /// </summary>
      public void OnSidelapAnalysis()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            OverlapAnalysisJob job = new OverlapAnalysisJob( _projectManager.IsPasPana, _imagesToAnalyzeDictionary, topology, _connectionList, previewList )
            {
               AnalyzeOverlaps = false,
               AnalyzeSidelaps = true,
               OnCompletion = OnSidelapAnalysisDone
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Keeps the sidelap info for SidelapJob, result analysis and the inspector views, then
      /// refreshes HasSideLaps through UpdateProperties. A failure shows a popup naming the job.
      /// </summary>
      private void OnSidelapAnalysisDone( IColorBalanceJob job, bool success )
      {
         if( job is not OverlapAnalysisJob sidelapAnalysisJob )
         {
            return;
         }

         if( success )
         {
            Info = sidelapAnalysisJob.Info;
            _sidelapInfoList = sidelapAnalysisJob.SidelapInfoList;

            UpdateProperties();

            job.JobGroup.Done( true );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, job.Name + " done with failure", null, true );
         }
      }

      /// <summary>
      /// Queues sidelap correction using the connections from the search and the sidelap info from
      /// the last sidelap analysis, with SaveImage and FixSideLapBias set.
      /// </summary>
      public void OnSidelap()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            SidelapJob job = new SidelapJob( _projectManager, topology, previewList, _connectionList, _sidelapInfoList, _imagesToAnalyzeDictionary )
            {
               OnCompletion = OnJobDone,
               SaveImage = true,
               FixBias = FixSideLapBias
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Queues clipping with options and clip prevention amount read from the event group at queue
      /// time.
      /// </summary>
      public void OnClipping()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            ClippingJob.Options options = new ClippingJob.Options( _colorBalancingEventGroup );

            ClippingJob job = new ClippingJob( _projectManager, previewList, _imagesToAnalyzeDictionary, options )
            {
               OnCompletion = OnJobDone,
               ClipPreventionAmount = _colorBalancingEventGroup.ClipPreventionAmountDataEvent.Data
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Queues saving the current topology's previews; the clipped-pixel highlight flag is read at
      /// queue time.
      /// </summary>
      public void OnSavePreviews()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            SavePreviewJob job = new SavePreviewJob( _projectManager, previewList, _imagesToAnalyzeDictionary )
            {
               OnCompletion = OnJobDone,
               HiLightClippedPixels = _colorBalancingEventGroup.HiLightClippedPixelsDataEvent.Data
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Queues dehaze with options built from the event group; completion goes to OnDeHazeDone,
      /// which shows the job's Info.
      /// </summary>
      public void OnDeHaze()
      {
         if( GetCurrentTopology( out Dictionary<string, IImageNode> topology ) &&
             GetCurrentTopologyImagesAndPreviews( out List<ImageData> imageList, out Dictionary<string, Preview> previewList ) )
         {
            DeHazeJob.Options options = new DeHazeJob.Options( _colorBalancingEventGroup );

            DeHazeJob job = new DeHazeJob( _projectManager, previewList, _imagesToAnalyzeDictionary, options )

            {
               OnCompletion = OnDeHazeDone,
               SaveImage = true
            };

            _jobManager.AddJob( job );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, "No images available\nHave you selected a topology?", null, true );
         }
      }

      /// <summary>
      /// Shows the dehaze job's Info and closes its group on success; callbacks for other job types
      /// are ignored.
      /// </summary>
      private void OnDeHazeDone( IColorBalanceJob job, bool success )
      {
         if( job is not DeHazeJob deHazeJob )
         {
            return;
         }

         if( success )
         {
            Info = deHazeJob.Info;
            job.JobGroup.Done( true );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, job.Name + " done with failure", null, true );
         }
      }

      #region UiPreviewJobManager

      /// <summary>
      /// Builds, without queueing it, a job that generates proofread previews from the balanced
      /// previews with overwrite enabled; returns null with a popup when there are no analysis
      /// images or no previews.
      /// </summary>
      public IColorBalanceJob GetProofReadPreviewJob()
      {
         if( _imagesToAnalyzeDictionary.Count == 0 )
         {
            PopupMessage.Show( 15, _messageTitle, "No images to proof read", null, true );
            return null;
         }

         if( (_previewList == null) || (_previewList.Count == 0) )
         {
            PopupMessage.Show( 15, _messageTitle, "No color balanced images", null, true );
            return null;
         }

         return new GenerateProofReadPreviewsJob( _projectManager, _previewList, _imagesToAnalyzeDictionary, overwrite:true )
         {
            OnCompletion = OnGenerateProofReadPreviewJobDone
         };
      }

      /// <summary>
      /// Builds, without queueing it, a result analysis job for topology 0 only, using the last
      /// sidelap and overlap info; returns null with a popup when no topology or preview exists.
      /// </summary>
      public IColorBalanceJob GetAnalyzeResultJob(bool savePreview = true)
      {
         if( (_topologyList == null) || (_topologyList.Count == 0) )
         {
            PopupMessage.Show( 15, _messageTitle, "No images to analyze", null, true );
            return null;
         }

         if( (_previewList == null) || (_previewList.Count == 0) )
         {
            PopupMessage.Show( 15, _messageTitle, "No previews to analyze", null, true );
            return null;
         }

         return new ResultAnalysisJob( _projectManager, _imagesToAnalyzeDictionary, _topologyList[ 0 ], _previewList, _sidelapInfoList, _overlapInfoList )
         {
            OnCompletion = OnJobDone
         };
      }
      #endregion

      /// <summary>
      /// Shared completion for most single jobs. On success it shows the job's Info when non-empty
      /// and closes the job's group; a failure shows a popup unless cancellation was requested. The
      /// computed flags are refreshed in every case.
      /// </summary>
      private void OnJobDone( IColorBalanceJob job, bool success )
      {
         if( success )
         {
            if( !String.IsNullOrEmpty( job.Info ) )
            {
               Info = job.Info;
            }

            job.JobGroup.Done( true );
         }
         else if( !job.CancellationToken.IsCancellationRequested )
         {
            PopupMessage.Show( 15, _messageTitle, job.Name + " done with failure", null, true );
         }

         UpdateProperties();
      }

      /// <summary>
      /// Completions that are not GenerateProofReadPreviewsJob instances are ignored.
      /// </summary>
      private void OnGenerateProofReadPreviewJobDone( IColorBalanceJob job, bool success )
      {
         // Other job types return before any popup is shown.
         if( job is not GenerateProofReadPreviewsJob )
         {
            return;
         }

         if( success )
         {
            PopupMessage.Show( 15, _messageTitle, job.Name + " done", null, true );
         }
         else
         {
            PopupMessage.Show( 15, _messageTitle, job.Name + " failed", null, true );
         }
      }

      /// <summary>
      /// Raises change notices for the flags derived from the image set, topology and sidelap lists
      /// and in-progress flags; call it after changing any of these.
      /// </summary>
      private void UpdateProperties()
      {
         NotifyOfPropertyChange( nameof( HasImagesForAnalysis ) );
         NotifyOfPropertyChange( nameof( IsImageSetEditEnabled ) );
         NotifyOfPropertyChange( nameof( HasTopologies ) );
         NotifyOfPropertyChange( nameof( HasSideLaps ) );
         NotifyOfPropertyChange( nameof( CanRun ) );
         NotifyOfPropertyChange( nameof( ArePreviewsMissing ) );
      }

      #region NotifyOptions
      /// <summary>
      /// Tells bound views to re-read every dehaze property; the values live in the event group, so
      /// this class raises no other notice when they change there.
      /// </summary>
      public void NotifyDeHazeOptions()
      {
         NotifyOfPropertyChange( nameof( UseDeHaze ) );
         NotifyOfPropertyChange( nameof( DeHazeRedAmount ) );
         NotifyOfPropertyChange( nameof( DeHazeGreenAmount ) );
         NotifyOfPropertyChange( nameof( DeHazeBlueAmount ) );
         NotifyOfPropertyChange( nameof( DeHazeLowBalance ) );
         NotifyOfPropertyChange( nameof( DeHazeHighBalance ) );
         NotifyOfPropertyChange( nameof( DeHazeLimitLow ) );
         NotifyOfPropertyChange( nameof( DeHazeLimitHigh ) );
         NotifyOfPropertyChange( nameof( DeHazeNoiseLimitLow ) );
         NotifyOfPropertyChange( nameof( DeHazeNoiseLimitHigh ) );
         NotifyOfPropertyChange( nameof( DeHazeBackOff ) );
      }

      /// <summary>
      /// Announces the mid-tone flag and keeps the limits at least MinMidToneSpan apart. Example:
      /// lower 50 and upper 55 gives 50 &gt;= 45, so upper becomes 60; the second check then finds
      /// 50 &gt;= 50 and sets lower to 60 - 10, which keeps it at 50.
      /// </summary>
      public void NotifyMidToneOptions()
      {
         NotifyOfPropertyChange( nameof( UseMidToneLuminosity ) );

         if( _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data >= _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data - MinMidToneSpan )
         {
            _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data = _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data + MinMidToneSpan;
         }

         // This step moves the lower limit only when the upper limit does not end up at least
         // MinMidToneSpan above it after the first step.
         if( _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data >= _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data - MinMidToneSpan )
         {
            _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data = _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data - MinMidToneSpan;
         }
      }
      #endregion NotifyOptions

      #region Properties
      public string Info
      {
         get => _info;
         set => Set( ref _info, value );
      }

      /// <summary>
      /// The setter also rewrites the status text, for example "Images: 7 Locked" when set to false
      /// with 7 images.
      /// </summary>
      public bool IsImageSetEditEnabled
      {
         get => _isImageSetEditEnabled;
         set
         {
            Set( ref _isImageSetEditEnabled, value );
            string isLockedText = _isImageSetEditEnabled ? "" : " Locked";
            ImageForAnalysisInfo = $"Images: {GetNoOfImagesToBeAnalyzed()}{isLockedText}";
         }
      }

      /// <summary>
      /// Configuration id of the first image in the set, or -1 when the set is empty.
      /// </summary>
      public int CurrentCameraConfigurationId
      {
         get
         {
            int idConfigId = -1;

            if( _imagesToAnalyzeDictionary.Count > 0 )
            {
               idConfigId = _imagesToAnalyzeDictionary.First().Value.Configuration.Id;
            }

            return idConfigId;
         }
      }

      /// <summary>
      /// Color type of the camera whose Id equals the SelectedCamera value in the project events;
      /// with no match it logs a warning and returns the default CameraColor.
      /// </summary>
      public CameraColor CurrentCameraColor
      {
         get
         {
            int cameraOrientation = _projectEventGroup.SelectedCamera.Data;
            CameraConfiguration cconfig = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault( cam => (cam.Id == cameraOrientation) );
            if( cconfig != null )
            {
               return cconfig.ColorType;
            }

            Logger.LogWarning( "No active camera configuration!" );
            return default( CameraColor );
         }
      }

      public string ImageForAnalysisInfo
      {
         get => _imageForAnalysisInfo;
         set => Set( ref _imageForAnalysisInfo, value );
      }

      public bool HasImagesForAnalysis
      {
         get => GetNoOfImagesToBeAnalyzed() > 0;
      }

      /// <summary>
      /// True only when paths are analyzed, no path analysis or color balancing is in progress, and
      /// at least one analysis image is held.
      /// </summary>
      public bool CanRun
      {
         get => _projectEventGroup.IsPathsAnalyzed.Data && !_projectEventGroup.IsPathsAnalysisInProgress.Data &&
                !_projectEventGroup.IsColorBalancingInProgress.Data && HasImagesForAnalysis;
      }

      /// <summary>
      /// True when any analysis image has its InvalidatePreview flag set.
      /// </summary>
      public bool ArePreviewsMissing
      {
         get => HasImagesForAnalysis && _imagesToAnalyzeDictionary.Values.Count( i => i.InvalidatePreview ) > 0;
      }

      public bool HasTopologies
      {
         get => _topologyList != null && _topologyList.Count > 0;
      }

      public bool HasExposureValues
      {
         get => _exposureDataList != null && _exposureDataList.Count > 0;
      }

      public bool HasSideLaps
      {
         get => _sidelapInfoList != null && _sidelapInfoList.Count > 0;
      }

      /// <summary>
      /// Passed to topology searches and preview generation when they are created.
      /// </summary>
      public bool OverwriteIIQPreviews
      {
         get => _overwriteIIQPreviews;
         set => Set( ref _overwriteIIQPreviews, value );
      }

      public bool UseSunAngleDependentSlope
      {
         get => _useSunAngleDependentSlope;
         set => Set( ref _useSunAngleDependentSlope, value );
      }

      /// <summary>
      /// This and the following flags are stored straight in the event group, and this class raises
      /// no change notice for them.
      /// </summary>
      public bool UseAi
      {
         get => _colorBalancingEventGroup.EnableAiDataEvent.Data;
         set => _colorBalancingEventGroup.EnableAiDataEvent.Data = value;
      }

      public bool UseDeHaze
      {
         get => _colorBalancingEventGroup.EnableDeHazeDataEvent.Data;
         set => _colorBalancingEventGroup.EnableDeHazeDataEvent.Data = value;
      }

      public bool UseSunAngle
      {
         get => _colorBalancingEventGroup.EnableSunAngleDataEvent.Data;
         set => _colorBalancingEventGroup.EnableSunAngleDataEvent.Data = value;
      }

      public bool UseMidToneLuminosity
      {
         get => _colorBalancingEventGroup.EnableMidTonesDataEvent.Data;
         set => _colorBalancingEventGroup.EnableMidTonesDataEvent.Data = value;
      }

      public bool MinimizeExposureDeviation
      {
         get => _colorBalancingEventGroup.MinimizeExposureDeviationDataEvent.Data;
         set => _colorBalancingEventGroup.MinimizeExposureDeviationDataEvent.Data = value;
      }

      public bool AnalyzeExposureDeviation
      {
         get => _colorBalancingEventGroup.AnalyzeExposureDeviationDataEvent.Data;
         set => _colorBalancingEventGroup.AnalyzeExposureDeviationDataEvent.Data = value;
      }

      /// <summary>
      /// Setting it also announces MaxMinutesPerSunAngleCalculationText, which depends on it.
      /// </summary>
      public int MaxMinutesPerSunAngleCalculation
      {
         get => _colorBalancingEventGroup.MaxMinutesPerSunAngleCalculationDataEvent.Data;
         set
         {
            _colorBalancingEventGroup.MaxMinutesPerSunAngleCalculationDataEvent.Data = value;
            NotifyOfPropertyChange( nameof( MaxMinutesPerSunAngleCalculationText ) );
         }
      }

      /// <summary>
      /// Zero is shown as "None", any other value as its number.
      /// </summary>
      public string MaxMinutesPerSunAngleCalculationText
      {
         get
         {
            if( MaxMinutesPerSunAngleCalculation == 0 )
            {
               return "None";
            }
            return MaxMinutesPerSunAngleCalculation.ToString();
         }
      }

      /// <summary>
      /// Stored value times 100, rounded: 0.35 shows as 35. Setting 35 stores 35 / 100.0 = 0.35,
      /// since the double constant avoids integer division.
      /// </summary>
      public int DeHazeRedAmount
      {
         get => (int)Math.Round( _colorBalancingEventGroup.DeHazeRedAmountDataEvent.Data * DeHazeLimitScale );
         set => _colorBalancingEventGroup.DeHazeRedAmountDataEvent.Data = value / DeHazeLimitScale;
      }

      public int DeHazeGreenAmount
      {
         get => (int)Math.Round( _colorBalancingEventGroup.DeHazeGreenAmountDataEvent.Data * DeHazeLimitScale );
         set => _colorBalancingEventGroup.DeHazeGreenAmountDataEvent.Data = value / DeHazeLimitScale;
      }

      /// <summary>
      /// Typed Double but rounded to whole numbers through the int cast, like the red and green
      /// amounts.
      /// </summary>
      public Double DeHazeBlueAmount
      {
         get => (int)Math.Round( _colorBalancingEventGroup.DeHazeBlueAmountDataEvent.Data * DeHazeLimitScale );
         set => _colorBalancingEventGroup.DeHazeBlueAmountDataEvent.Data = (double)value / DeHazeLimitScale;
      }

      /// <summary>
      /// Stored without scaling and shown rounded; values above 100 are capped at 100, so 140 is
      /// stored as 100, while lower values pass unchanged.
      /// </summary>
      public Double DeHazeLowBalance
      {
         get => (int)Math.Round( _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Data );
         set
         {
            double number = value;
            if( value > DeHazeLimitScale )
            {
               number = DeHazeLimitScale;
            }
            _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Data = number;
         }
      }

      /// <summary>
      /// Stored without scaling or capping and shown rounded.
      /// </summary>
      public Double DeHazeHighBalance
      {
         get => (int)Math.Round( _colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Data );
         set => _colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Data = value;
      }

      /// <summary>
      /// Same scaling as the amounts: a threshold of 0.2 shows as 20, and setting 20 stores 0.2.
      /// </summary>
      public int DeHazeLimitLow
      {
         get => (int)Math.Round( _colorBalancingEventGroup.BlackPointThresholdDataEvent.Data * DeHazeLimitScale );
         set => _colorBalancingEventGroup.BlackPointThresholdDataEvent.Data = value / DeHazeLimitScale;
      }

      public int DeHazeLimitHigh
      {
         get => (int)Math.Round( _colorBalancingEventGroup.WhitePointThresholdDataEvent.Data * DeHazeLimitScale );
         set => _colorBalancingEventGroup.WhitePointThresholdDataEvent.Data = value / DeHazeLimitScale;
      }

      /// <summary>
      /// Math.Round rounds halves to even, so a stored 0.5 shows as 0 and 1.5 as 2.
      /// </summary>
      public int DeHazeNoiseLimitLow
      {
         get => (int)Math.Round( _colorBalancingEventGroup.BlackPointNoiseThresholdDataEvent.Data * DeHazeNoiseLimitScale );
         set => _colorBalancingEventGroup.BlackPointNoiseThresholdDataEvent.Data = value / DeHazeNoiseLimitScale;
      }

      public int DeHazeNoiseLimitHigh
      {
         get => (int)Math.Round( _colorBalancingEventGroup.WhitePointNoiseThresholdDataEvent.Data * DeHazeNoiseLimitScale );
         set => _colorBalancingEventGroup.WhitePointNoiseThresholdDataEvent.Data = value / DeHazeNoiseLimitScale;
      }

      public int DeHazeBackOff
      {
         get => _colorBalancingEventGroup.BackOffDataEvent.Data;
         set => _colorBalancingEventGroup.BackOffDataEvent.Data = value;
      }

      /// <summary>
      /// Held in EnableUpdateOnMapDataEvent and passed to each balancing sequence when it is
      /// created.
      /// </summary>
      public bool SavePreviews
      {
         get => _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Data;
         set => _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Data = value;
      }

      /// <summary>
      /// Read by the search sequences when a run or standalone search starts.
      /// </summary>
      public bool AutomaticallyCreatePreviews
      {
         get => _automaticallyCreatePreviews;
         set => Set( ref _automaticallyCreatePreviews, value );
      }

      public int OverlapAlgorithmIndex
      {
         get => _colorBalancingEventGroup.OverlapAlgorithmDataEvent.Data;
         set => _colorBalancingEventGroup.OverlapAlgorithmDataEvent.Data = value;
      }

      /// <summary>
      /// Maps PreviewScaleEvent values 1, 2, 4 and 8 to positions 0 to 3; any other stored value
      /// reads as 0, and setting a position outside 0 to 3 changes nothing.
      /// </summary>
      public int PreviewScaleIndex
      {
         get
         {
            switch( _colorBalancingEventGroup.PreviewScaleEvent.Data )
            {
               case 1: return 0;
               case 2: return 1;
               case 4: return 2;
               case 8: return 3;
            }
            return 0;
         }
         set
         {
            switch( value )
            {
               case 0:
                  _colorBalancingEventGroup.PreviewScaleEvent.Data = 1;
                  break;
               case 1:
                  _colorBalancingEventGroup.PreviewScaleEvent.Data = 2;
                  break;
               case 2:
                  _colorBalancingEventGroup.PreviewScaleEvent.Data = 4;
                  break;
               case 3:
                  _colorBalancingEventGroup.PreviewScaleEvent.Data = 8;
                  break;
               default:
                  break;
            }
         }
      }

      public bool FixOverlapBias
      {
         get => _fixOverlapBias;
         set => Set( ref _fixOverlapBias, value );
      }

      public bool FixSideLapBias
      {
         get => _fixSideLapBias;
         set => Set( ref _fixSideLapBias, value );
      }

      /// <summary>
      /// Only a changed value is clamped to the last valid position, and the clamp writes the field
      /// directly after the change notice: with 3 topologies, setting 5 leaves 2.
      /// </summary>
      public int TopologyListIndex
      {
         get => _topologyListIndex;
         set
         {
            if( Set( ref _topologyListIndex, value ) )
            {
               if( _topologyListIndex >= TopologyList.Count )
               {
                  _topologyListIndex = TopologyList.Count - 1;
               }
            }
         }
      }
      #endregion Properties
   }
}
