/*
 * Inspector window view model for global color balancing: it takes a list of topology results,
 * lets the user pick a topology, a flight line and an image row, and feeds the selected image to
 * nine tabs and to the map highlight. Update picks the first topology; UpdateTopology caches its
 * nodes, previews, sidelaps and connections, rebuilds the line and image tables and tells every
 * tab. Line and image changes go through SetIndexes, which only stores a requested (line, image)
 * pair in ImageIndex. A 300 ms sampled subscription applies the latest pair on the UI thread
 * through DoSetIndexes and UpdateSelectedImage. For PasPana projects the selection is narrowed
 * further to one camera position (L2, L1, ND, R1, R2) at the chosen capture point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiCommon;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System.Reactive;
using System.Reactive.Linq;

using DalveRix.Logging;


namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
	//
	// The main window worker
	//
	// Role:
	// - Handles loading and selection of the compiled logged data.
	// - The data is given to the tabs for visualization
	// - Handles the creation of the tabs, the selection of tabs has to be done by the GUI
	//
	internal class InspectorViewModel : UiWindow, IDataEventHandler
	{
		//
		// Properties
		//
		public List<int> TopologyList { get; private set; } = new List<int>();
		public List<int> LineList { get; set; } = new List<int>();
		public List<string> ImageList { get; set; } = new List<string>();
        /// <summary>
        /// Per line (in LineList order), a list of rows ordered by NoInLine, each row holding the
        /// NiceName of every preview sharing that NoInLine.
        /// </summary>
        public List<List<List<string>>> ImageTable;
        public List<List<string>> CapturePointTable;
        /// <summary>
        /// Camera configuration name to preview for every image at the selected capture point;
        /// refilled by UpdateSelectedImage in PasPana mode only.
        /// </summary>
        public Dictionary<string, Preview> CapturePointImageList = new Dictionary<string, Preview>();
		//
		// Member variables
		//
		private IDisposable _observable;

        private readonly IWindowManager _windowManager;
        private readonly ProjectManager _projectManager;
        private Tab _tabViewModel;
        private string _status = "";
        private InspectorView _inspectorView;
        private Menu _menu;

		// Topology info data
		private List<ITopologyInfo> _topologyInfoList;
		private Dictionary<string, IImageNode> _topology;
		private Dictionary<string, Preview> _previewList;
        /// <summary>
        /// UniqueID of the first preview of each row in the selected line, mapped to its row number
        /// as text; rebuilt on every DoSetIndexes call.
        /// </summary>
        private Dictionary<string, string> _imageList = new Dictionary<string, string>();
        private List<LineSidelapInfo> _sidelapInfoList;
		private List<Connection> _connectionList;
		private int _topologyListIndex;
		private int _lineListIndex;
		/// <summary>
		/// Line number (not index) whose previews fill _imageList; only refreshed when DoSetIndexes
		/// sees a different line index.
		/// </summary>
		private int _selectedLineNo;
		private int _imageListIndex;
		private string _selectedImageId = "";
		private bool _showSelectedImageOnMap = true;
		
		// Tabs
		private readonly Dictionary<int, Tab> _tabs = new Dictionary<int, Tab>();

		// Image selector popup
		private ImageSelectorViewModel _imageSelectorViewModel;
		private InspectorWindowViewModel _imageSelectorWindow;

		// Image position
		private int _imagePosition;

		private enum EventId
		{
			kEnableMidTones
		}

		//
		// Constructor
		//
		public InspectorViewModel(IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler, ProjectManager projectManager, ColorBalancingEventGroup colorBalancingEventGroup, string title, ImageSelection imageSelection) : base("Inspector" + title, title, keyboardHandler)
		{
			// Keeps the window manager for opening the image selector and the project manager for
			// the PasPana check.
			_windowManager = windowManager;
			_projectManager = projectManager;

            ColorBalancingEventGroup = colorBalancingEventGroup;
			ImageSelection = imageSelection;

            // Options are built from the same event group that the tabs reach through
            // ColorBalancingEventGroup.
            Options = new InspectorOptions(colorBalancingEventGroup);
			Options.Initialize();

			int id = 0;
			// Pre-increment makes the keys 1 to 9, matching the D1 to D9 shortcuts and the
			// TabTitleN, ShowTabN and TabVisibleN properties.
			_tabs.Add(++id, new TabImageViewModel("Image", id, this));
			_tabs.Add(++id, new TabOverlapViewModel("Overlaps", id, this));
			_tabs.Add(++id, new TabLineViewModel("Line", id, this));
			_tabs.Add(++id, new TabAreaViewModel("Area", id, this));
			_tabs.Add(++id, new TabChartsViewModel("Charts", id, this));
			_tabs.Add(++id, new TabAverageImageViewModel("Average", id, this));
			_tabs.Add(++id, new TabAIViewModel("AI", id, this, _projectManager));

			// Keys 8 and 9 are enabled only in PasPana projects, where key 2 is disabled instead
			// (see UpdateTopology).
			_tabs.Add(++id, new TabPasPanaOverlapViewModel("Overlaps", id, this));
            _tabs.Add(++id, new TabPasPanaImageViewModel("PasPana", id, this));
			// The window starts on key 2, the first "Overlaps" tab.
			TabViewModel = _tabs[2];

			// Image selector popup window
			_imageSelectorViewModel = new ImageSelectorViewModel(this);
			// The popup window and its view model refer to each other, so the window model is
			// attached after both exist.
			_imageSelectorWindow = new InspectorWindowViewModel(keyboardHandler, "Image Selector", _imageSelectorViewModel);
			_imageSelectorViewModel.WindowModel = _imageSelectorWindow;

			
			// To avoid freezing GUI when hovering over all the images.
			_observable = Observable
			.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
				handler => this.PropertyChanged += handler,
				handler => this.PropertyChanged -= handler
			)
			.Where(e => e.EventArgs.PropertyName == nameof(ImageIndex))
			.Sample(TimeSpan.FromMilliseconds(300))
			.Subscribe(_ =>
			{
				// Execute the selected image logic
				Execute.OnUIThreadAsync(() =>
				{
                    // Sample emits only the latest ImageIndex change in each 300 ms period, so a
                    // burst of requests (for example hovering across many images) collapses into
                    // one DoSetIndexes call using the newest pair.
                    var indexes = ImageIndex;

                    DoSetIndexes(indexes.Item1,indexes.Item2);
                    return System.Threading.Tasks.Task.CompletedTask;
				});
			});
		}

		//
		// Update the view completly
		//
		public void Update(List<ITopologyInfo> topologyInfoList)
		{
			_topologyInfoList = topologyInfoList;
			// Set before TopologyList is rebuilt; if the index was already 0 the setter does
			// nothing, which is why entry 0 is also loaded explicitly below.
			TopologyListIndex = 0;

			TopologyList.Clear();
			for (int i = 0; i < _topologyInfoList.Count; i++)
			{
				TopologyList.Add(i);
			}
			// HasManyTopologies is computed from TopologyList and has no setter, so the binding
			// must be told by hand.
			NotifyOfPropertyChange(nameof(HasManyTopologies));

			if (_topologyInfoList.Count > 0)
			{
				// An empty list leaves the previous topology data in place.
				UpdateTopology(topologyInfoList[0]);
			}
		}

		//
		// Called by the caliburn framework when the views for this model
		// has been created and added to the visual tree.
		//
		protected override void OnViewLoaded(object view)
		{
			// A new title bar is built each time the view loads; its close button goes through
			// TryCloseAsync.
			TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), hasEditButton: false) { MinimizeButtonVisibility = Visibility.Collapsed };
			NotifyOfPropertyChange(nameof(TitleBar));


			if (view is InspectorView inspectorView)
			{
				_inspectorView = inspectorView;
				_menu = inspectorView.MainMenu;

				// A WPF element can have only one logical parent, so the current tab's menu is
				// detached from any previous menu before being added to this window's main menu.
				if (TabViewModel.TabMenu != null)
				{
					if (TabViewModel.TabMenu.Parent is Menu menu)
					{
						menu.Items.Remove(TabViewModel.TabMenu);
					}

					_menu.Items.Add(TabViewModel.TabMenu);
				}
			}

			base.OnViewLoaded(view);
		}

		//
		// Data messages
		//
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
		}

		public void OnClose()
		{
			// The image selector popup is closed first so it does not stay open after the
			// inspector closes.
			_imageSelectorWindow.OnClose();

			TryCloseAsync();
		}

		private void UpdateTopology(ITopologyInfo topologyInfo)
		{
			// PasPana projects swap tab 2 for tabs 8 and 9 and start at position 2 (ND); other
			// projects start at position 0. Tab 1 is never changed here.
			if (_projectManager.IsPasPana)
			{
				_tabs[2].IsEnabled = false;
				_tabs[3].IsEnabled = true;
				_tabs[4].IsEnabled = true;
				_tabs[5].IsEnabled = true;
				_tabs[6].IsEnabled = true;
				_tabs[7].IsEnabled =true;
				_tabs[8].IsEnabled = true;
				_tabs[9].IsEnabled = true;
				_imagePosition = 2;
			}
			else
			{
				_tabs[2].IsEnabled = true;
				_tabs[3].IsEnabled = true;
				_tabs[4].IsEnabled = true;
				_tabs[5].IsEnabled = true;
				_tabs[6].IsEnabled = true;
				_tabs[7].IsEnabled =true;
				_tabs[8].IsEnabled = false;
				_tabs[9].IsEnabled = false;
				_imagePosition = 0;
			}
			
			// TabVisibleN read IsEnabled through GetTabIsEnabled, so each must be re-announced
			// after the flags change.
			NotifyOfPropertyChange(nameof(TabVisible1));
			NotifyOfPropertyChange(nameof(TabVisible2));
			NotifyOfPropertyChange(nameof(TabVisible3));
			NotifyOfPropertyChange(nameof(TabVisible4));
			NotifyOfPropertyChange(nameof(TabVisible5));
			NotifyOfPropertyChange(nameof(TabVisible6));
			NotifyOfPropertyChange(nameof(TabVisible7));
			NotifyOfPropertyChange(nameof(TabVisible8));
			NotifyOfPropertyChange(nameof(TabVisible9));
			NotifyOfPropertyChange(nameof(IsPasPana));
			// These fields feed BuildImageTable, DoSetIndexes and UpdateSelectedImage, so they
			// must be set before those run.
			_topology = topologyInfo.Topology;
			_previewList = topologyInfo.PreviewList;
			_sidelapInfoList = topologyInfo.SidelapInfoList;
			_connectionList = topologyInfo.ConnectionList;

			// Update the Line list
			List<int> lineList = new List<int>();
			foreach (IImageNode imageNode in _topology.Values)
			{
				int lineNo = imageNode.ImageData.LineNo;

				if (!lineList.Contains(lineNo))
				{
					lineList.Add(lineNo);
				}
			}
			lineList.Sort();
			
			LineList = lineList;

            // Needs LineList and _previewList from above.
            BuildImageTable();

			// The first time a topology is loaded the tab is disabled.
			// This code makes it visible and hence the rest of the tabs are updated.
			{
				if (!TabViewModel.IsVisible)
				{
					TabViewModel.IsVisible = true;

				}
			}

			// Every tab is told of the new image set first, then the current tab refreshes, and
			// only then do all tabs get OnTopologyChange.
			foreach (Tab tab in _tabs.Values)
			{
				tab.OnImageSetChanged();
			}


			// Update the content of the tab.
			OnRefresh();

			foreach (Tab tab in _tabs.Values)
			{
				tab.OnTopologyChange();
			}
		}


        private void BuildImageTable()
        {
			ImageTable = new List<List<List<string>>>();

            CapturePointTable = new List<List<string>>();
            foreach (int line in LineList)
            {
                var lineImageTable = new List<List<string>>();
                var row = new List<string> ();
                int rowInLine = 0;
                var linePreview = _previewList.Values.Where(preview => preview.ImageData.LineNo == line).ToList();
                List<string> data = new List<string>();
                foreach (Preview preview in linePreview.OrderBy(preview => preview.ImageData.NoInLine))
                {
                    if (rowInLine != preview.ImageData.NoInLine)
                    {
                        rowInLine = preview.ImageData.NoInLine;
                        row = new List<string>();
                        lineImageTable.Add(row);
                        data.Add($"{line}-{rowInLine}");
                    }

                    row.Add(preview.ImageData.NiceName);
                }
                ImageTable.Add(lineImageTable);
                CapturePointTable.Add(data);
            }

			// Update the UI to yield an update to all properties.
			SetIndexes(_lineListIndex++, _imageListIndex++);

			// Called after ImageTable and CapturePointTable are rebuilt.
			_imageSelectorViewModel.Initialize();
		}

		public void OnRefresh()
		{
			// The selected image is resolved before the tab redraws.
			UpdateSelectedImage();

			TabViewModel.OnRefresh();
		}

		public void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			OnRefresh();
		}

		public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
		{
			// The active tab sees the key first; anything it handles is not processed here.
			TabViewModel.OnPreviewKeyDown(sender, args);

			if (args.Handled)
			{
				return;
			}

			// Assume handled; cases that act return early, and only fall-through keys reach the
			// reset below.
			args.Handled = true;

			bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
			bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

			switch (args.Key)
			{
				case Key.Escape:
					OnClose();
					return;
				// Digit keys pick the tab with that key; SetTabNo ignores numbers not in _tabs.
				case Key.D1:
					SetTabNo(1);
					return;
				case Key.D2:
					SetTabNo(2);
					return;
				case Key.D3:
					SetTabNo(3);
					return;
				case Key.D4:
					SetTabNo(4);
					return;
				case Key.D5:
					SetTabNo(5);
					return;
				case Key.D6:
					SetTabNo(6);
					return;
				case Key.D7:
					SetTabNo(7);
					return;
				case Key.D8:
					SetTabNo(8);
					return;
				case Key.D9:
					SetTabNo(9);
					return;

				// Left and right step between lines, up and down between image rows, each stopping
				// at the ends.
				case Key.Left:
					OnPreviousLine();
					return;
				case Key.Right:
					OnNextLine();
					return;
				case Key.Up:
					OnPreviousImage();
					return;
				case Key.Down:
					OnNextImage();
					return;
				case Key.S:
					OnOpenImageSelector();
					return;

				// R, Space and E act only with their modifier; otherwise they fall through to the
				// base handler.
				case Key.R:
					if (ctrl)
					{
						OnRefresh();
						return;
					}
					break;

				case Key.Space:
					if (shift)
					{
						ShowSelectedImageOnMap = !ShowSelectedImageOnMap;
						return;
					}
					break;

				case Key.E:
					if (ctrl)
					{
						OnCalculateError();
						return;
					}
					break;
					
				default:
					break;
			}

			// Unused keys go to the base window handler unhandled.
			args.Handled = false;
			base.OnPreviewKeyDown(sender, args);
		}

		//
		// Debug
		//
		public void OnCalculateError()
		{
			double total = 0.0;
			double maxDiff = 0.0;
			
			// Sums and tracks the largest absolute left/right luminosity gap; e.g. gaps 2 and 4
			// give "2 overlaps: 3.00 Max=4.00".
			foreach (Connection c in _connectionList)
			{
				double diff = Math.Abs(c.LeftLuminosity - c.RightLuminosity);
				total += diff;
				maxDiff = Math.Max(maxDiff, diff);
			}
			// With no connections this is 0.0 / 0, which for doubles yields NaN rather than an
			// exception.
			total /= _connectionList.Count;
			Status = $"Average difference in luminosity across {_connectionList.Count} overlaps: {total:F2} Max={maxDiff:F2}";
		}

		//
		// Gui support, tab visibility
		//
		private bool IsTabSelected(int tabNo)
		{
			return tabNo == _tabViewModel.No;
		}
		
		private void SetTabNo(int no)
		{
			// Unknown numbers leave the current tab unchanged.
			if (!_tabs.ContainsKey(no))
			{
				return;
			}
			
			// Remove Tab
			TabViewModel.IsVisible = false;
			
			// Set new tab
			TabViewModel = _tabs[no];
			
			// Make visible
			TabViewModel.IsVisible = true;
			
			// Every ShowTabN is re-announced so the previous selection reads false and the new one
			// true.
			NotifyOfPropertyChange(nameof(ShowTab1));
			NotifyOfPropertyChange(nameof(ShowTab2));
			NotifyOfPropertyChange(nameof(ShowTab3));
			NotifyOfPropertyChange(nameof(ShowTab4));
			NotifyOfPropertyChange(nameof(ShowTab5));
			NotifyOfPropertyChange(nameof(ShowTab6));
			NotifyOfPropertyChange(nameof(ShowTab7));
			NotifyOfPropertyChange(nameof(ShowTab8));
			NotifyOfPropertyChange(nameof(ShowTab9));
		}

		private string GetTabTitle(int no)
		{
			if (!_tabs.ContainsKey(no))
			{
				// Placeholder title for a key that has no tab.
				return "??";
			}

			return _tabs[no].TabTitle;
		}

		private bool GetTabIsEnabled(int no)
		{
			if (!_tabs.ContainsKey(no))
			{
				return false;
			}

			return _tabs[no].IsEnabled;
		}

		#region
		/// <summary>
		/// One fixed property per tab key for binding; titles come from the tabs themselves.
		/// </summary>
		public string TabTitle1 { get { return GetTabTitle(1); } }
		public string TabTitle2 { get { return GetTabTitle(2); } }
		public string TabTitle3 { get { return GetTabTitle(3); } }
		public string TabTitle4 { get { return GetTabTitle(4); } }
		public string TabTitle5 { get { return GetTabTitle(5); } }
		public string TabTitle6 { get { return GetTabTitle(6); } }
		public string TabTitle7 { get { return GetTabTitle(7); } }
		public string TabTitle8 { get { return GetTabTitle(8); } }
		public string TabTitle9 { get { return GetTabTitle(9); } }

		/// <summary>
		/// Setters act only on true, so clearing one option does not change tabs; only the newly
		/// checked one calls SetTabNo.
		/// </summary>
		public bool ShowTab1 { get { return IsTabSelected(1); } set { if (value) { SetTabNo(1); } } }
		public bool ShowTab2 { get { return IsTabSelected(2); } set { if (value) { SetTabNo(2); } } }
		public bool ShowTab3 { get { return IsTabSelected(3); } set { if (value) { SetTabNo(3); } } }
		public bool ShowTab4 { get { return IsTabSelected(4); } set { if (value) { SetTabNo(4); } } }
		public bool ShowTab5 { get { return IsTabSelected(5); } set { if (value) { SetTabNo(5); } } }
		public bool ShowTab6 { get { return IsTabSelected(6); } set { if (value) { SetTabNo(6); } } }
		public bool ShowTab7 { get { return IsTabSelected(7); } set { if (value) { SetTabNo(7); } } }
		public bool ShowTab8 { get { return IsTabSelected(8); } set { if (value) { SetTabNo(8); } } }
		public bool ShowTab9 { get { return IsTabSelected(9); } set { if (value) { SetTabNo(9); } } }
		
		/// <summary>
		/// Reflects IsEnabled, which UpdateTopology sets per project type.
		/// </summary>
		public bool TabVisible1 { get { return GetTabIsEnabled(1); } }
		public bool TabVisible2 { get { return GetTabIsEnabled(2); } }
		public bool TabVisible3 { get { return GetTabIsEnabled(3); } }
		public bool TabVisible4 { get { return GetTabIsEnabled(4); } }
		public bool TabVisible5 { get { return GetTabIsEnabled(5); } }
		public bool TabVisible6 { get { return GetTabIsEnabled(6); } }
		public bool TabVisible7 { get { return GetTabIsEnabled(7); } }
		public bool TabVisible8 { get { return GetTabIsEnabled(8); } }
		public bool TabVisible9 { get { return GetTabIsEnabled(9); } }
		#endregion
		
		// Only directional steps
		private void OnNextImage()
		{
			// Bounds come from _imageList for the current line; the property setter goes through
			// SetIndexes, so the move takes effect after the sampled update.
			if (_imageListIndex < _imageList.Count - 1)
			{
				ImageListIndex = _imageListIndex + 1;
			}
		}
		
		// Only directional steps
		private void OnPreviousImage()
		{
			if (_imageListIndex > 0)
			{
				ImageListIndex = _imageListIndex - 1;
			}
		}

		// Only directional steps
		private void OnNextLine()
		{
			// Assigning LineListIndex keeps the current image index, which DoSetIndexes clamps to
			// the new line's row count.
			if (_lineListIndex < LineList.Count - 1)
			{
				LineListIndex = _lineListIndex +1;
			}
		}

		// Only directional steps
		private void OnPreviousLine()
		{
			if (_lineListIndex > 0)
			{
				LineListIndex = _lineListIndex - 1;
			}
		}

		// 
		// Image selector logic
		//
		public void OnOpenImageSelector()
		{
			// Opens the popup through the shared window helper, then moves keyboard focus into it.
			WindowManagement.OpenWindowWithModel(_imageSelectorWindow, _windowManager);

			_imageSelectorViewModel.SetFocus();
		}
		
		public string GetImageIdFromIndex(int imageIndex)
		{
			if (imageIndex >= 0 && imageIndex < ImageList.Count)
			{
				string imageName = ImageList[imageIndex];
				// Reverse lookup from row label to UniqueID; labels are unique within a line, so
				// one key matches. Out-of-range indices return null.
				return _imageList.FirstOrDefault(i => i.Value == imageName).Key;
			}

			return null;
		}

		public bool GetImageIndex(int lineNo, int noInLine, out int lineIndex, out int imageIndex)
		{
			imageIndex = 0;
			// lineIndex is -1 and the method returns false when lineNo is not in LineList.
			lineIndex =  LineList.IndexOf(lineNo);
			
			if (lineIndex < 0)
			{
				return false;
			}

			List<Preview> linePreview = _previewList.Values.Where(preview => preview.ImageData.LineNo == lineNo).ToList();
            
			int previewIndex = 0;

			int row = 0;

			// previewIndex counts distinct NoInLine values seen before the match, which equals the
			// row index used by DoSetIndexes. E.g. NoInLine 1, 1, 2, 3 with target 3: the counter
			// reaches 2 before the match, so imageIndex = 2; target 1 matches at once and gives 0.
			foreach(Preview preview in linePreview.OrderBy(preview => preview.ImageData.NoInLine))
			{
				if (preview.ImageData.NoInLine == noInLine)
				{
					imageIndex = previewIndex;
					return true;
				}
				
				if (row != preview.ImageData.NoInLine)
				{
					row = preview.ImageData.NoInLine;
					++previewIndex;
				}
			}

			return false;
		}

		//
		// Properties, called from GUI
		//
        public TitleBarViewModel TitleBar { get; private set; }
        // Tabs
        public Tab TabViewModel
        {
            get { return _tabViewModel; }
            set { Set(ref _tabViewModel, value); }
        }

        // Options for GUI
        public InspectorOptions Options { get; private set; }

        public bool ShowSelectedImageOnMap
		{
			get => _showSelectedImageOnMap;
			set
			{
				// Turning the option on focuses the current image on the map at once; turning it
				// off leaves the map as is.
				Set(ref _showSelectedImageOnMap, value);

				if (value)
				{
					ImageSelection.SetFocusedImage(_selectedImageId);
				}
			}
		}


        
        /// <summary>
        /// Read live from the project manager, so callers must notify it when the project type can
        /// have changed (UpdateTopology does).
        /// </summary>
        public bool IsPasPana { get {  return _projectManager.IsPasPana; } }

        //
        // Events
        //
        public event Action<int, int> SelectedImageIndexChanged;
		public event Action<string> SelectedImageChanged;

		public void SetSelectedImageIndex(int lineIndex, int imageIndex)
		{
			SetIndexes(lineIndex, imageIndex);
		}

		//
		// Function for Analysis to set selected image to show
		//
		public void SetSelectedImage(int lineNo, int noInLine)
		{
			// Unknown line or row numbers are ignored and the selection stays as it was.
			if (GetImageIndex(lineNo, noInLine, out int lineIndex, out int imageIndex))
			{
				SetSelectedImageIndex(lineIndex, imageIndex);
			}
		}

		//
		// Properties, called from GUI
		//
		public string Status
		{
			get => _status;
			set => Set(ref _status, value);
		}

		public bool IsImageL2Selected
		{
			// Positions 0 to 4 match the L2, L1, ND, R1, R2 order used by ImagePositionName.
			get => GetIsImageSelected(0);
			set { if (value) { SetIsImageSelected(0); } }
		}

		public bool IsImageL1Selected
		{
			get => GetIsImageSelected(1);
			set { if (value) { SetIsImageSelected(1); } }
		}

		public bool IsImageNDSelected
		{
			get => GetIsImageSelected(2);
			set { if (value) { SetIsImageSelected(2); } }
		}

		public bool IsImageR1Selected
		{
			get => GetIsImageSelected(3);
			set { if (value) { SetIsImageSelected(3); } }
		}

		public bool IsImageR2Selected
		{
			get => GetIsImageSelected(4);
			set { if (value) { SetIsImageSelected(4); } }
		}

		public Dictionary<string, IImageNode> Topology => _topology;
		public ColorBalancingEventGroup ColorBalancingEventGroup { get; private set; }
		public ImageSelection ImageSelection { get; private set; }
		//
		// Properties
		//
		public List<ITopologyInfo> TopologyInfoList => _topologyInfoList;
		public Dictionary<string, IImageNode> ImageNodeList => _topology;
		public Dictionary<string, Preview> PreviewList => _previewList;
		public List<LineSidelapInfo> SidelapInfoList => _sidelapInfoList;

		public string SelectedImageId
		{
			get => _selectedImageId;
			set => Set(ref _selectedImageId, value);
		}
		
		public int TopologyListIndex
		{
			get => _topologyListIndex;
			set
			{
				// Set reports true only on a real change; an index past the end is then clamped to
				// the last topology without a further notification.
				if (Set(ref _topologyListIndex, value))
				{
					if (_topologyListIndex >= TopologyList.Count)
					{
						_topologyListIndex = TopologyList.Count - 1;
					}

					UpdateTopology(_topologyInfoList[_topologyListIndex]);
				}
			}
		}

		public int LineListIndex
		{
			get => _lineListIndex;
			set
			{
				// Routed through SetIndexes like every other index change, so the update is
				// deferred to the sampled subscription.
				SetIndexes(value, _imageListIndex);
			}
		}
		
		public int ImageListIndex
		{
			get => _imageListIndex;
			set
			{
				// Equal values are ignored. A -1 is dropped while LineList has entries, so a
				// cleared selection does not move the index.
				if (value == _imageListIndex)
				{
					return;
				}
                if (value != -1 || LineList.Count <= 0)
                {
					SetIndexes(_lineListIndex, value);
                }
			}
		}

        /// <summary>
        /// Holds the latest requested (line index, image index) pair waiting for DoSetIndexes; it
        /// is not the applied selection.
        /// </summary>
        public System.Tuple<int,int> ImageIndex { get; set; }

		public bool HasManyTopologies => TopologyList.Count > 1;

		public int ImagePosition => _imagePosition;

		public string ImagePositionName
        {
			get
			{
                if (IsPasPana)
                {
					// In PasPana mode the name comes from _imagePosition, which must stay within 0
					// to 4.
					string[] positions = new string[5] { "L2", "L1", "ND", "R1", "R2" };

					return positions[_imagePosition];
				}
				// Outside PasPana the name is the camera configuration of the selected preview;
				// with nothing selected the fallback is "ND".
				if (_selectedImageId != "")
				{
					return _previewList[_selectedImageId].ImageData.LoggedImage.CameraConfiguration.Name;
				}

				// No matching
				return "ND";
			}
		}
	
		public Menu MainMenu => _menu;


		//
		// Private Member functions
		//
		private void SetIndexes(int lineIndex, int imageIndex)
		{
            // Only records the request; the PropertyChanged notification is what feeds the sampled
            // subscription in the constructor.
            ImageIndex = new System.Tuple<int, int>(lineIndex, imageIndex);
			NotifyOfPropertyChange(nameof(ImageIndex));
		}

        private void DoSetIndexes(int lineIndex, int imageIndex)
        {
            // A line index past the end (including any index when LineList is empty) is dropped
            // with no change.
            if (lineIndex >= LineList.Count)
            {
                return;
            }

            bool hasNewLine = false;
            bool hasNewImage = false;

			// If new line is selected
			if (lineIndex != _lineListIndex)
			{
                
				// _selectedLineNo changes only here, so the image list below keeps the old line
				// whenever the index is unchanged.
				_lineListIndex = lineIndex;
				_selectedLineNo = LineList[lineIndex];
				hasNewLine = true;
			}

			// Rebuilt from scratch: one entry per distinct NoInLine of the selected line, keyed by
			// the first preview's UniqueID. E.g. rows 1, 1, 2 give ImageList ["1", "2"].
			_imageList.Clear();
            List<Preview> linePreview = _previewList.Values.Where(preview => preview.ImageData.LineNo == _selectedLineNo).ToList();
            
			// Store unique row numbers in collection.
			int row = 0;
            foreach (Preview preview in linePreview.OrderBy(preview => preview.ImageData.NoInLine))
            {
                if (row != preview.ImageData.NoInLine)
                {
                    row = preview.ImageData.NoInLine;
                    _imageList.Add(preview.ImageData.UniqueID, $"{row}");
                }
            }

            ImageList = _imageList.Values.ToList();
            NotifyOfPropertyChange(nameof(ImageList));

			// Too large an image index is clamped to the last row, e.g. 5 with two rows becomes 1;
			// with no rows it becomes 0.
			if (imageIndex >= ImageList.Count)
			{
				imageIndex = Math.Max(ImageList.Count - 1, 0);
			}

			if (imageIndex != _imageListIndex)
			{
				_imageListIndex = imageIndex;
                hasNewImage = true;
			}


			// Runs even when neither index changed, because the rebuilt list may hold different
			// images.
			UpdateSelectedImage();

			if (hasNewLine)
			{
				NotifyOfPropertyChange(nameof(LineListIndex));

            }
            

            if (hasNewImage)
				NotifyOfPropertyChange(nameof(ImageListIndex));

			// Subscribers get the applied, already clamped indices, not the requested ones.
			if (hasNewLine | hasNewImage)
			{
                
				SelectedImageIndexChanged?.Invoke(lineIndex, imageIndex);
            }

        }

		private void UpdateSelectedImage()
		{
			try
			{
				// Kept so SelectedImageChanged fires only on a real change.
				string previousSelectedImageId = _selectedImageId;
				// The index is resolved through the row label back to a UniqueID; an index past
				// the end resets to row 0, and an empty list keeps the previous id.
				if (_imageListIndex < ImageList.Count)
				{
					string imageName = ImageList[_imageListIndex];
					_selectedImageId = _imageList.FirstOrDefault(i => i.Value == imageName).Key;
				}
				else if (ImageList.Count > 0)
				{
					_imageListIndex = 0;
					string imageName = ImageList[_imageListIndex];
					_selectedImageId = _imageList.FirstOrDefault(i => i.Value == imageName).Key;
				}
				// In PasPana mode the row lookup only yields a capture point; the actual image is
				// the one whose camera matches the selected position.
				if (IsPasPana && !string.IsNullOrEmpty(_selectedImageId))
				{
					int lineNumber = PreviewList[_selectedImageId].ImageData.LineNo;
					int rowNumber = PreviewList[_selectedImageId].ImageData.NoInLine;

                    CapturePointImageList.Clear();
                    // Gathers every preview at the same line and NoInLine; Add throws on a
                    // repeated camera name, which the catch below logs.
                    foreach (Preview capturePreview in PreviewList.Values.Where(p => p.ImageData.LineNo  == lineNumber && p.ImageData.NoInLine == rowNumber))
					{
						CapturePointImageList.Add(capturePreview.ImageData.LoggedImage.CameraConfiguration.Name, capturePreview);
					}

					// When no camera matches the position, _selectedImageId stays on the row's
					// first image and the status reports the miss.
					if (CapturePointImageList.TryGetValue(ImagePositionName, out Preview selectedPreview))
					{
						_selectedImageId = selectedPreview.ImageData.UniqueID;
					}
					else
					{
						Status = "Unable to find image"; 
					}
				}

				if(_selectedImageId != previousSelectedImageId)
				{ 
					SelectedImageChanged?.Invoke(_selectedImageId);
                }
				// The status shows the selected image's NiceName, overwriting any earlier message
				// from this method.
				if (!string.IsNullOrEmpty(_selectedImageId) && _previewList.TryGetValue(_selectedImageId, out Preview preview))
				{
					Status = preview.ImageData.NiceName;
					
				}
				else
				{
					Status = "Cannot load preview";
				}

				// The map focus follows the selection only while ShowSelectedImageOnMap is on.
				if (_showSelectedImageOnMap)
				{
					ImageSelection.SetFocusedImage(_selectedImageId);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged as warnings and the selection is left as far as it got.
				Logger.LogWarning("UpdateSelectedImage: Exception: " + ex.Message);
			}
		}

		private bool GetIsImageSelected(int imagePosition)
		{
			// Compares against the stored position, which UpdateTopology also resets (2 for
			// PasPana, 0 otherwise).
			return imagePosition == _imagePosition;
		}
		
		public bool SetIsImageSelected(int imagePosition)
		{
			// All five IsImageXSelected flags are re-announced so the old one clears, and the
			// image is re-resolved for the new camera position; the return value tells whether
			// anything changed.
			if (_imagePosition != imagePosition)
			{
				_imagePosition = imagePosition;
				NotifyOfPropertyChange(nameof(IsImageL2Selected));
				NotifyOfPropertyChange(nameof(IsImageL1Selected));
				NotifyOfPropertyChange(nameof(IsImageNDSelected));
				NotifyOfPropertyChange(nameof(IsImageR1Selected));
				NotifyOfPropertyChange(nameof(IsImageR2Selected));
				UpdateSelectedImage();
				return true;
			}

			return false;
		}
	}
}
