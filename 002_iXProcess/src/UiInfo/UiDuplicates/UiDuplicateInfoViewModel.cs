/*
 * Drives a tab that lists groups of duplicate images so the user can pick which image of each
 * group to include in the working set. Project events arrive through HandleDataEvent. After
 * analysis, CreateDuplicateViewModels builds every qualifying group on a background task, then
 * fills AllDuplicates on the UI thread. UpdateDuplicateList filters AllDuplicates into the
 * displayed DuplicateList, deferring the additions to background dispatcher priority. Keyboard
 * input and per-line callbacks move a shared selection, made of a line index, an image index and a
 * duplicate number, and schedule map refreshes through a 50 ms restartable timer. Include-state
 * changes are remembered and reported through OnIncludeStateUpdated when the tab is hidden.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using System.Threading.Tasks;
using System.Threading;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.Window;

namespace iXProcess.UiInfo.UiDuplicates
{
	internal class UiDuplicateInfoViewModel : PropertyChangedBase, IDataEventHandler, ITabViewModel
	{
		/// <summary>
		/// Incremented by each ShowIncludedImagesOnMap call, then compared in
		/// ShowIncludedImagesOnMapAsync before the map event and focus update are raised.
		/// </summary>
		int _noOfCalls = 0;
		/// <summary>
		/// Each UpdateDuplicateList takes the next value. Its deferred fill runs only if no later
		/// update has started. For example, two quick updates capture 1 and 2; when the first
		/// deferred action runs, 1 != 2, so it returns and only the second fills the list.
		/// </summary>
		int _duplicateListUpdates = 0;

		private readonly IPreviewKeyboardHandler _keyboardHandler;
		private readonly IWindowManager _windowManager;
		private readonly ProjectManager _projectManager;
		private readonly ProjectEventGroup _projectEventGroup;
		private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
		private readonly ImageSelection _imageSelection;

		/// <summary>
		/// Each value is passed to Subscribe and comes back as the clientId that HandleDataEvent
		/// switches on, so it tells apart which event fired.
		/// </summary>
		private enum EventId
		{
			kCameraSelectorEvent,
			kProjectLoadedEvent,
			kWorkingSetChangedEvent,
			kDuplicatesAnalyzedEvent,
			kFocusEvent
		};

		/// <summary>
		/// DuplicateList holds the displayed, filtered lines, and every selection index refers to
		/// it. AllDuplicates holds every line built after analysis and is the source
		/// UpdateDuplicateList filters from.
		/// </summary>
		public BindableCollection<DuplicateLineViewModel> DuplicateList { get; set; } = new BindableCollection<DuplicateLineViewModel>();
		public BindableCollection<DuplicateLineViewModel> AllDuplicates { get; private set; } = new BindableCollection<DuplicateLineViewModel>();
		private bool _showHelpText;
		private bool _showGrid;
		private string _info;
		private string _helpText;
		private bool _showInfo = true;
		/// <summary>
		/// -1 means no line is selected. _selectedImageIndex is a position within that line, and
		/// _selectedDuplicateNo indexes the line's ImageList for the Enter key.
		/// </summary>
		private int _selectedDuplicateLineIndex = -1;

		private bool _isVisible;
		private int _selectedImageIndex = -1;
		/// <summary>
		/// Both flags are set only while OnUseLinePass applies a choice to every line. The
		/// per-image callbacks then skip signalling, and one signal is sent after the loop.
		/// </summary>
		private bool _suspendMapUpdates;
		private bool _isBatchUpdating;
		private bool _showAllCameras = true;
		private bool _showDuplicatesOutsideArea;
		private int _selectedDuplicateNo;
		/// <summary>
		/// Set for the duration of ShowIncludedImagesOnMapAsync. While it is set, the timer tick
		/// keeps waiting instead of starting another map update.
		/// </summary>
		private bool _isShowImagesOnMapInProgress;
		/// <summary>
		/// _imagesOnMap is rebuilt on every map update. _additionalImagesOnMap holds one-shot extra
		/// ids that are merged into it once and then cleared.
		/// </summary>
		private readonly List<string> _imagesOnMap = new List<string>();
		private readonly List<string> _additionalImagesOnMap = new List<string>();
		/// <summary>
		/// Replaced on every CreateDuplicateViewModels call and cancelled when the project unloads,
		/// so a running build stops feeding stale lines.
		/// </summary>
		private CancellationTokenSource _cancelDuplicates;
		/// <summary>
		/// Cleared when the tab becomes visible and set by any include-state change. OnInvisible
		/// reads it to decide whether to report the working set.
		/// </summary>
		private bool _duplicatesHaveChanged;
		private IProgressBarJobGroup _jobGroup;
		private readonly DispatcherTimer _delayedUpdateTimer;

		public event Action<List<string>, string> OnShowImageOnMap;
		public event Action<string> OnDuplicateStateChanged;
		public event Action OnIncludeStateUpdated;

		public UiDuplicateInfoViewModel(IPreviewKeyboardHandler keyboardHandler,
			IWindowManager windowManager, ProjectManager projectManager, ProjectEventGroup projectEventGroup,
			UiConfigurationEventGroup uiConfigurationEventGroup, ImageSelection imageSelection)
		{
			_keyboardHandler = keyboardHandler;
			_windowManager = windowManager;
			_projectManager = projectManager;
			_projectEventGroup = projectEventGroup;
			_uiConfigurationEventGroup = uiConfigurationEventGroup;
			_imageSelection = imageSelection;

			Info = "Project is not analyzed";
			HelpText = "For each line, select the image to be included in the working set." + Environment.NewLine +
				"- Use the right-click popup menu on each image" + Environment.NewLine +
				"- Shift-click on the image to include it" + Environment.NewLine +
				"- Shift-drag over images to include them" + Environment.NewLine +
				"When an image is selected, the keyboard can be used:" + Environment.NewLine +
				"  <ENTER> to include it" + Environment.NewLine +
				"  <DEL>     to clear selection";

			// The int passed with each subscription is the clientId later seen in HandleDataEvent.
			// The dispatcher is bound to the thread that constructs this object.
			var dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			int priority = (int)EventId.kCameraSelectorEvent;
			projectEventGroup.SelectedCamera.Subscribe(dataEventDispatcher, priority);
			priority = (int)EventId.kProjectLoadedEvent;
			projectEventGroup.IsProjectLoaded.Subscribe(dataEventDispatcher, priority);
			priority = (int)EventId.kDuplicatesAnalyzedEvent;
			projectEventGroup.IsDuplicatesAnalyzed.Subscribe(dataEventDispatcher, priority);
			priority = (int)EventId.kWorkingSetChangedEvent;
			projectEventGroup.WorkingSetImagesUpdated.Subscribe(dataEventDispatcher, priority);
			priority = (int)EventId.kFocusEvent;
			projectEventGroup.FocusedImageId.Subscribe(dataEventDispatcher, priority);

			// Debounces map updates. Each request restarts the 50 ms interval, so a burst of
			// requests leads to a single map refresh after the last one.
			_delayedUpdateTimer = new DispatcherTimer(DispatcherPriority.Background);
			_delayedUpdateTimer.Tick += OnDelayedUpdate;
			_delayedUpdateTimer.Interval = TimeSpan.FromMilliseconds(50);
		}

		/// <summary>
		/// If a map update is still running, the timer stays enabled and retries on the next tick.
		/// </summary>
		private void OnDelayedUpdate(object sender, EventArgs e)
		{
			if (!_isShowImagesOnMapInProgress)
			{
				_delayedUpdateTimer.Stop();
				ShowIncludedImagesOnMap();
			}
			else
			{
				Logger.LogDebug("Wait a bit more before updating map");
            }
		}

		/// <summary>
		/// Stopping before starting resets the interval. Requests at 0, 20 and 40 ms therefore
		/// produce one tick at about 90 ms.
		/// </summary>
		private void ShowIncludedImagesOnMapDelayed()
		{
			if (_delayedUpdateTimer.IsEnabled)
			{
				_delayedUpdateTimer.Stop();
            }

			_delayedUpdateTimer.Start();
		}

		public void OnVisible()
        {
            _isVisible = true;
            _duplicatesHaveChanged = false;
        }

        /// <summary>
        /// Hiding the tab after any include-state change raises OnIncludeStateUpdated once through
        /// UpdateWorkingSet.
        /// </summary>
        public void OnInvisible()
		{
            _isVisible = false;

			if (_duplicatesHaveChanged)
			{
				UpdateWorkingSet();
            }
        }

        public void UpdateTitles()
        {
            foreach (var r in AllDuplicates)
            {
                r.UpdateTitle();
            }
        }

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch (clientId)
			{
				case (int)EventId.kCameraSelectorEvent:
					// A camera change refilters only when a project is loaded, since AllDuplicates
					// is empty otherwise.
					if (_projectEventGroup.IsProjectLoaded.Data)
					{
						UpdateDuplicates();
					}
					break;

				case (int)EventId.kProjectLoadedEvent:
					if (!_projectEventGroup.IsProjectLoaded.Data)
					{
						// Any running background build is cancelled before both lists are cleared,
						// so its continuation does not refill them.
						_cancelDuplicates?.Cancel();
						OnUnloadProject();
					}
					NotifyOfPropertyChange("ShowContent");
					break;

				// A working-set change only refilters the lines already built. It does not rebuild
				// them from the project manager.
				case (int)EventId.kWorkingSetChangedEvent:
					UpdateDuplicates();
					break;

				case (int)EventId.kDuplicatesAnalyzedEvent:
					if (_projectEventGroup.IsDuplicatesAnalyzed.Data)
					{
						// The build runs asynchronously. The flags below switch the view right
						// away, while the grid fills in later.
						CreateDuplicateViewModels();

						Info = "";
						ShowHelpText = true;
						ShowInfo = false;
						ShowGrid = true;
					}
					else
					{
						Info = "Project is not analyzed";
						ShowHelpText = false;
						ShowInfo = true;
						ShowGrid = false;
					}
					break;

				case (int)EventId.kFocusEvent:
					break;
			}
		}

		/// <summary>
		/// Only reruns the filter over the existing lines.
		/// </summary>
		public void OnUsingPhysicalCameraUpdated()
		{
			Logger.LogDebug("Need to handle physical camera in duplicate info");

			UpdateDuplicates();
		}

		private void OnUnloadProject()
		{
			DuplicateList.Clear();

			AllDuplicates.Clear();
		}

		private void UpdateDuplicates()
		{
			UpdateDuplicateList();
		}

		/// <summary>
		/// Keeps a line only when every image in it has IsDuplicateInWorkingSet set. With
		/// ShowAllCameras off, at least one image must also have a corrected camera orientation
		/// equal to the selected camera value. Matching lines are appended to DuplicateList later,
		/// at background priority.
		/// </summary>
		private void UpdateDuplicateList()
        {
			using var busy = new UiBusyCursor();
			using var activity = new ScopedActivity("UpdateDuplicateList");

			DuplicateList.Clear();
			// Goes through the setter. An out-of-range value such as -1 only raises a property
			// notification, and it returns early if the index is already -1.
			SelectedDuplicateLineIndex = -1;
			int listUpdate = ++_duplicateListUpdates;

			var includedDuplicateSets = new BindableCollection<DuplicateLineViewModel>();

			// Iterates a copy, so the loops read a fixed set of lines.
			var allDuplicates = AllDuplicates.ToList();
			int activeCameraConfigurationId = _projectEventGroup.SelectedCamera.Data;
			if (_showAllCameras)
			{
				foreach (var line in allDuplicates)
				{
					if (!line.Images.Any(i => !i.IsDuplicateInWorkingSet))
					{
						line.IsInFocus = false;
						includedDuplicateSets.Add(line);
					}
				}
			}
			else
			{
				foreach (var line in allDuplicates)
				{
					if (!line.Images.Any(i => !i.IsDuplicateInWorkingSet))
					{
						if (line.Images.Any(i => i.GetCorrectedCameraOrientation() == activeCameraConfigurationId))
						{
							line.IsInFocus = false;
							includedDuplicateSets.Add(line);
						}
					}
				}
			}

			// Reset directly, without notifications, because no line is displayed until the
			// deferred fill runs.
			_selectedDuplicateLineIndex = -1;
			_selectedImageIndex = -1;
			_selectedDuplicateNo = -1;

			// When nothing matches, DuplicateList simply stays empty.
			if (includedDuplicateSets.Count > 0)
			{
				// Update UI delayed
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
				{
					if (listUpdate != _duplicateListUpdates)
					{
						return;
					}
					using var activity2 = new ScopedActivity("Create duplicate representations...");
					for (int i = 0; i < includedDuplicateSets.Count; ++i)
					{
						DuplicateList.Add(includedDuplicateSets[i]);
					}
				}), DispatcherPriority.Background);
			}
		}

		/// <summary>
		/// Turns the project manager's duplicate groups into line view models. Filtering runs on a
		/// pool thread; creating the view models and refiltering happen back on the dispatcher
		/// captured here.
		/// </summary>
		private void CreateDuplicateViewModels()
        {
			// Disposed in the background task's finally block rather than at the end of this
			// method.
			var activity = new ScopedActivity("Updating duplicate list...");

			var dispatcher = Dispatcher.CurrentDispatcher;

			_cancelDuplicates = new CancellationTokenSource();
			var token = _cancelDuplicates.Token;

			_selectedDuplicateLineIndex = -1;
			// Copies the key/value pairs, so the background loop enumerates a fixed set of groups.
			var duplicates = new Dictionary<string, List<string>>(_projectManager.Duplicates.DuplicateImages);
			var includedDuplicateSets = new List<Tuple<string, int, List<ImageData>>>();

			// With no groups, AllDuplicates keeps its previous content.
			if (duplicates.Count == 0)
			{
				return;
			}

			_jobGroup = MultiProgressBar.Create("Update Duplicate List", false);
			var progress = _jobGroup.AddJob("Updating list");
			progress.SetMax(duplicates.Count);

			Task.Run(() => {
				try
				{
					int i = 0;
					foreach (var k in duplicates)
					{
						token.ThrowIfCancellationRequested();

						var imageList = new List<ImageData>();
						// Counts the group's ids found in the working set. Ids not in the working
						// set are left out of imageList.
						int includeCount = 0;  // zero is ok...just check that more than one is enabled

						++i;
						// Progress text is refreshed every tenth group to limit updates.
						if (i % 10 == 0)
						{
							progress.SetTextAndProgress($"Updating {i} of {duplicates.Count}", i);
						}

						foreach (var imageId in k.Value)
						{
							if (_projectManager.WorkingSet.Images.Values.Any(i => i.UniqueID == imageId))
							{
								imageList.Add(_projectManager.WorkingSet.Images.Values.FirstOrDefault(i => i.UniqueID == imageId));
								++includeCount;
							}
						}

						// A group is kept with two or more working-set images, or with just one
						// when ShowDuplicatesOutsideArea is set. For example, a 3-id group with 1
						// image in the working set is kept only with the flag. A group with none
						// is never kept.
						int includeLimit = 1;
						if (_showDuplicatesOutsideArea)
                        {
							includeLimit = 0;
                        }

						if (includeCount > includeLimit)
						{
							// Stores the key, the total id count of the group and the matched
							// images. The first two form the line title "key: count".
							includedDuplicateSets.Add(new Tuple<string, int, List<ImageData>>(k.Key, k.Value.Count, imageList));
						}
					}

					progress.SetTextAndProgress($"Updating done", duplicates.Count);
				}
				catch (OperationCanceledException e)
                {
					Logger.LogDebug("Duplicates list cancelled. " + e.Message);
				}
				catch (Exception e)
                {
                    Logger.LogWarning("Error in duplicate list: " + e.Message);
                }
				finally
                {
                    progress.Close();
                    _jobGroup.Done(false);
					activity.Dispose();
				}
			}, _cancelDuplicates.Token).ContinueWith((_) =>
			{
				// ContinueWith also runs after a failed or cancelled task, so this check skips
				// filling the lists once cancellation is requested.
				if (_cancelDuplicates.IsCancellationRequested)
				{
					return;
				}

				// Invoke blocks until the UI thread has run the action. The bound collections are
				// only changed on that thread.
				dispatcher.Invoke(new Action(() => {
                    using var busy = new UiBusyCursor();

                    AllDuplicates.Clear();

					foreach (var q in includedDuplicateSets)
					{
						// The callbacks route each line's include, focus, line-pass and tree-view
						// actions back into this view model.
						var window = new DuplicateLineViewModel($"{q.Item1}: {q.Item2}", q.Item3,
							OnDuplicateImageChanged,
							OnFocusChanged, OnUseLinePass, OnSelectLinePass, OnShowImageInTreeview);
						AllDuplicates.Add(window);
					}

					UpdateDuplicates();

					ShowIncludedImagesOnMapDelayed();
				}));
			});
		}

		/// <summary>
		/// Does nothing while updates are suspended or the tab is hidden. Otherwise it queues the
		/// actual update on the dispatcher.
		/// </summary>
		private void ShowIncludedImagesOnMap()
		{
			if (_suspendMapUpdates)
			{
				return;
			}

			if (!_isVisible)
			{
				return;
			}

			_noOfCalls++;
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				ShowIncludedImagesOnMapAsync(_noOfCalls);
			}));
		}

		/// <summary>
		/// Builds the id list in order: the focused image slot for the selected line, then the
		/// included images, then the one-shot extras. It raises OnShowImageOnMap and sets the
		/// focused image.
		/// </summary>
		private void ShowIncludedImagesOnMapAsync(int noOfCalls)
        {
			using var activity = new ScopedActivity("Show images on map");

			_isShowImagesOnMapInProgress = true;
            _imagesOnMap.Clear();
			string focusedImageId = "";
			if (_selectedDuplicateLineIndex >= 0 && _selectedDuplicateLineIndex < DuplicateList.Count &&
				_selectedImageIndex < DuplicateList[_selectedDuplicateLineIndex].Images.Count)
			{
				// When the image index is outside ImageList, the entry added below is an empty
				// string and no image is focused.
				if (_selectedImageIndex >= 0 && _selectedImageIndex < DuplicateList[_selectedDuplicateLineIndex].ImageList.Count)
                {
					focusedImageId = DuplicateList[_selectedDuplicateLineIndex].ImageList[_selectedImageIndex].Image.UniqueID;
                }
                _imagesOnMap.Add(focusedImageId);
			}
			// With the shared setting on, every image in the displayed lines whose DuplicateState
			// equals 1 is added.
			if (_uiConfigurationEventGroup.ShowIncludedDuplicatesOnMapEvent.Data)
			{
				foreach (var line in DuplicateList)
				{
					foreach (var image in line.Images)
					{
						if (image.DuplicateState == 1)
						{
							_imagesOnMap.Add(image.UniqueID);
						}
					}
				}
			}

			// Extra ids are added only if not already present, then cleared, so they appear on
			// this update only.
			foreach (var id in _additionalImagesOnMap)
			{
				if (!_imagesOnMap.Contains(id))
				{
					_imagesOnMap.Add(id);
				}
			}
			_additionalImagesOnMap.Clear();

			// Discard older calls
			if (_noOfCalls == noOfCalls)
			{
				OnShowImageOnMap?.Invoke(_imagesOnMap, "Included Duplicates");
			}

			// Discard older calls
			if (_noOfCalls == noOfCalls)
			{
				_imageSelection.SetFocusedImage(focusedImageId);
            }

			_isShowImagesOnMapInProgress = false;
		}

		/// <summary>
		/// Queues ids to appear once on the next map update.
		/// </summary>
		private void OnDuplicateImageSelected(List<string> imageList)
		{
			Logger.LogDebug("OnDuplicateImageSelected()");

			_additionalImagesOnMap.AddRange(imageList);

			ShowIncludedImagesOnMap();
		}

		/// <summary>
		/// Finds the line by reference in DuplicateList; callbacks from lines not displayed are
		/// ignored. An imageIndex of -1 keeps the current image index. _selectedDuplicateNo changes
		/// only when the index fits ImageList.
		/// </summary>
		private void OnFocusChanged(DuplicateLineViewModel duplicateImage, int imageIndex)
        {
			for (int i = 0; i < DuplicateList.Count; ++i)
            {
				if (DuplicateList[i] == duplicateImage)
                {
					if (imageIndex == -1)
                    {
						imageIndex = _selectedImageIndex;
                    }
					if (imageIndex < DuplicateList[i].ImageList.Count)
                    {
						_selectedDuplicateNo = imageIndex;
                    }

					OnDuplicateImageFocusChanged(i, imageIndex);
                    return;
                }
            }
        }

		private void OnShowImageInTreeview()
		{
            _projectEventGroup.ShowFocusedImageInTreeview.Signal();
        }

		/// <summary>
		/// Re-selecting the same image in the same line does nothing. Moving to another line shifts
		/// the IsInFocus flag from the old line to the new one and notifies the bound index. Every
		/// other case stores the image index and schedules a map refresh.
		/// </summary>
		private void OnDuplicateImageFocusChanged(int duplicateIndex, int imageIndex)
		{
			// Skip selection if parent is selected
			if (_selectedDuplicateLineIndex != -1 && _selectedDuplicateLineIndex == duplicateIndex)
			{
                if (_selectedImageIndex == imageIndex)
                {
					Logger.LogDebug("Ignore OnDuplicateImageFocusChanged()");
                    return;
                }

				Logger.LogDebug($"Selection is within same line {_selectedDuplicateLineIndex}");
			}
			else
			{
				Logger.LogDebug($"Selection changed line {_selectedDuplicateLineIndex} -> {duplicateIndex}");
				if (_selectedDuplicateLineIndex != -1)
				{
					DuplicateList[_selectedDuplicateLineIndex].IsInFocus = false;
				}
				if (duplicateIndex != -1)
				{
					DuplicateList[duplicateIndex].IsInFocus = true;
				}
				_selectedDuplicateLineIndex = duplicateIndex;

				NotifyOfPropertyChange("SelectedDuplicateLineIndex");
			}
            _selectedImageIndex = imageIndex;
            
			ShowIncludedImagesOnMapDelayed();
		}

		/// <summary>
		/// Always marks the tab as changed and raises OnDuplicateStateChanged. The project signal
		/// and map refresh are left to OnUseLinePass during a batch.
		/// </summary>
		private void OnDuplicateImageChanged(string imageId)
		{
			_duplicatesHaveChanged = true;
            OnDuplicateStateChanged?.Invoke(imageId);

            if (!_isBatchUpdating)
			{
				_projectEventGroup.DuplicateImagesChanged.Signal();

				ShowIncludedImagesOnMapDelayed();
			}
		}

		/// <summary>
		/// Collects, from each displayed line, the image sharing the given image's line pass and
		/// shows those ids once on the map.
		/// </summary>
		private void OnSelectLinePass(ImageData image)
		{
			var imageIdList = new List<string>();
			foreach (var line in DuplicateList)
			{
				var lineImage = line.GetImageWithSameLinePass(image);
				if (lineImage != null)
				{
					imageIdList.Add(lineImage.UniqueID);
				}
			}

			OnDuplicateImageSelected(imageIdList);
		}

		/// <summary>
		/// Applies the same line-pass choice to every displayed line. The flags stop each resulting
		/// image change from signalling, so DuplicateImagesChanged is signalled once.
		/// </summary>
		private void OnUseLinePass(ImageData image)
		{
			_suspendMapUpdates = true;
			_isBatchUpdating = true;
			foreach (var line in DuplicateList)
			{
				line.UseImageWithSameLinePass(image);
			}
			_isBatchUpdating = false;
			_suspendMapUpdates = false;

			_projectEventGroup.DuplicateImagesChanged.Signal();

			ShowIncludedImagesOnMapDelayed();
		}

		public void OnKeyDown(object sender, KeyEventArgs args)
		{
			// Skip key press if handled by another control within this window
			if (args.Handled)
			{
				return;
			}

			try
			{
				// All keys below act on the selected line, so nothing happens without one.
				if (_selectedDuplicateLineIndex < 0)
				{
					Logger.LogDebug("No duplicate line selected");
					return;
				}

				switch (args.Key)
				{
                    case Key.Left:
                    {
						if (_selectedDuplicateNo > 0)
                        {
							_selectedDuplicateNo--;
                        }
						// Left clamps at 0 and Right clamps at Images.Count - 1. With 3 images and
						// index 2, Right gives Min(3, 2) = 2 and the selection stays put.
						var index = Math.Max(_selectedImageIndex - 1, 0);
						OnDuplicateImageFocusChanged(_selectedDuplicateLineIndex, index);
						args.Handled = true;
						break;
					}

					case Key.Right:
					{
						if (_selectedDuplicateNo < DuplicateList[_selectedDuplicateLineIndex].ImageList.Count - 1)
						{
							_selectedDuplicateNo++;
						}
						var index = Math.Min(_selectedImageIndex + 1, DuplicateList[_selectedDuplicateLineIndex].Images.Count - 1);
						OnDuplicateImageFocusChanged(_selectedDuplicateLineIndex, index);
						args.Handled = true;
						break;
					}

					case Key.Enter:
					{
						// Uses _selectedDuplicateNo into ImageList and includes that image only
						// when its state is not already 1. An out-of-range index throws and is
						// logged by the catch below.
						if (_selectedDuplicateLineIndex >= 0 && _selectedDuplicateLineIndex < DuplicateList.Count
                            && DuplicateList[_selectedDuplicateLineIndex].ImageList[_selectedDuplicateNo].Image.DuplicateState
                            != 1)
						{
							DuplicateList[_selectedDuplicateLineIndex].OnUseImage(DuplicateList[_selectedDuplicateLineIndex].ImageList[_selectedDuplicateNo]);
							ShowIncludedImagesOnMapDelayed();
						}
						args.Handled = true;
						break;
					}

					case Key.Delete:
					{
						if (_selectedDuplicateLineIndex >= 0 && _selectedDuplicateLineIndex < DuplicateList.Count)
						{
							// Clears the include choice for the whole selected line.
							DuplicateList[_selectedDuplicateLineIndex].OnUseNoImage();
							ShowIncludedImagesOnMapDelayed();
						}
						args.Handled = true;
						break;
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogWarning("Unable to show duplicate " + e.ToString());
			}
		}

		public void UpdateWorkingSet()
		{
			OnIncludeStateUpdated?.Invoke();
		}

		/// <summary>
		/// For each displayed line, picks the image with the latest UTC time, starting from default
		/// DateTime. Ties keep the earlier image, and a line where no time is later than the
		/// default uses index 0. The index found in Images is then used to pick the entry from
		/// ImageList.
		/// </summary>
		public void SelectNewest()
		{
			if (DuplicateList.Count > 0)
			{
				using var busy = new UiBusyCursor();
				using var activity = new ScopedActivity("Select newest duplicates");

				foreach (var d in DuplicateList)
				{
					var time = new DateTime();
					int index = 0;

					foreach (var i in d.Images)
					{
						if (i.LoggedImage.Time.ToDateTime(DateTimeKind.Utc).CompareTo(time) == 1)
						{
							time = i.LoggedImage.Time.ToDateTime(DateTimeKind.Utc);
							index = d.Images.IndexOf(i);
						}
					}

					int lineIndex = DuplicateList.IndexOf(d);
					DuplicateList[lineIndex].OnUseImage(DuplicateList[lineIndex].ImageList[index]);
				}
			}
		}

		#region Properties

		public bool ShowContent
		{
			get
			{
				// Re-read whenever the project-loaded event raises the ShowContent notification.
				return _projectEventGroup.IsProjectLoaded.Data;
			}
		}

		public bool ShowGrid
		{
			get => _showGrid;
            set
			{
				Set(ref _showGrid, value);
			}
		}

		public bool ShowInfo
		{
			get => _showInfo;
			set
			{
				Set(ref _showInfo, value);
			}
		}

		public bool ShowHelpText
		{
			get => _showHelpText;
			set
			{
				Set(ref _showHelpText, value);
			}
		}

		public string Info
		{
			get => _info;
			set
			{
				Set(ref _info, value);
			}
		}

		public string HelpText
		{
			get => _helpText;
			set
			{
				Set(ref _helpText, value);
			}
		}

		/// <summary>
		/// Writes the shared UI setting and refreshes the map at once, without the timer delay.
		/// </summary>
		public bool ShowAllIncludedImagesOnMap
		{
			get => _uiConfigurationEventGroup.ShowIncludedDuplicatesOnMapEvent.Data;
            set
            {
				_uiConfigurationEventGroup.ShowIncludedDuplicatesOnMapEvent.Data = value;
                ShowIncludedImagesOnMap();
            }
		}

		public bool ShowAllCameras
		{
			get => _showAllCameras;
			set
			{
				Set(ref _showAllCameras, value);
				// Refilters the existing lines for the new camera mode.
				UpdateDuplicates();
            }
		}

		/// <summary>
		/// The flag is read when CreateDuplicateViewModels builds AllDuplicates. UpdateDuplicates
		/// here refilters only the lines already built.
		/// </summary>
		public bool ShowDuplicatesOutsideArea
		{
			get => _showDuplicatesOutsideArea;
			set
			{
				Set(ref _showDuplicatesOutsideArea, value);
				UpdateDuplicates();
            }
		}

		/// <summary>
		/// Setting the same value does nothing. An in-range line keeps the current image index if
		/// it fits that line's Images, and otherwise selects image 0. An out-of-range value only
		/// raises the notification and leaves the selection unchanged.
		/// </summary>
		public int SelectedDuplicateLineIndex
        {
			get
            {
				return _selectedDuplicateLineIndex;
            }
			set
			{
				if (_selectedDuplicateLineIndex == value)
                {
					return;
                }
				if (value >= 0 && value < DuplicateList.Count)
				{
					if (_selectedImageIndex >= 0 && _selectedImageIndex < DuplicateList[value].Images.Count)
                    {
						_selectedDuplicateNo = _selectedImageIndex;
						OnDuplicateImageFocusChanged(value, _selectedImageIndex);
                    }
					else
                    {
						_selectedDuplicateNo = 0;
						OnDuplicateImageFocusChanged(value, 0);
                    }
				}

				NotifyOfPropertyChange("SelectedDuplicateLineIndex");
			}
        }
        #endregion
    }
}
