/*
 * Reacts to data events by switching on the client id and updating the window's child view models,
 * image tree, map and project state. Separate helpers analyse the flight plan in the background,
 * export lists of selected images, rebuild the mission tree from the working set, and set
 * duplicate flags in parallel. Several members share state: _projectLoaded gates most helpers, and
 * _imageIdInFocus, _showFrame and _oldStep carry focus and workflow state from one event to the
 * next. The load event must set _projectLoaded before it calls OnWorkingSetChanged, which returns
 * early while that flag is false.
 */
using iXProcess.EventGroups;
using iXProcess.FlightPlanUtils;
using iXProcess.Project;
using iXProcess.UiImageTree;
using static iXProcess.UiImageTree.FlightItem;
using iXProcess.UiInfo.UiCheckImagesInfo;
using iXProcess.UiInfo.UiImageAdjustments;
using iXProcess.UiInfo.UiImageInfo;
using iXProcess.UiInfo.UiLineInfo;
using iXProcess.UiInfo.UiMapInfo;
using iXProcess.UiInfo.UiMissionInfo;
using iXProcess.UiInfo.UiPositionInfo;
using iXProcess.UiInfo.UiProcessImagesInfo;
using iXProcess.UiInfo.UiProjectInfo;
using iXProcess.UiInfo.UiReflyInfo;
using iXProcess.UiProject;
using iXProcess.UiSettings;
using iXProcess.Utils;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.ProjectLog;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiResourceMonitor;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace iXProcess.UiMainWindow
{
	// ReSharper disable once ClassTooBig
	internal partial class iXProcessWindowViewModel : UiWindow, IDataEventHandler, IKeyboardHandler
	{
		/// <summary>
		/// Casts clientId to EventId and handles each case by reading the current values from the
		/// event groups rather than from the dataEvent argument. Ids with no case are ignored.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			var e = (EventId)clientId;
			switch (e)
			{
				case EventId.kIsProjectLoadedEvent:
					if (_projectEventGroup.IsProjectLoaded.Data)
					{
						// Set first, because OnWorkingSetChanged and UpdateMissionsTreeNoCameras
						// below return early while _projectLoaded is false.
						_projectLoaded = true;
						ResourceMonitorViewModel.Reset();
						OnWorkingSetChanged();
						// The map info panel shares the map's layer manager while a project is
						// open. The unload branch sets it back to null.
						MapInfoViewModel.MapLayersManager = MapViewModel.MapLayersManager;
						if (_projectManager.IsPasPana)
						{
							_overlapEventGroup.OverlapAllCamerasFilter.Data = true;
						}
						UpdateWorkflow();
						GoToProjectTab();
						if (_uiConfigurationEventGroup.ShowWizardOnOpenProject.Data)
						{
							// Once the wizard's view exists, the multi progress bar uses the
							// wizard window as its fallback focus target.
							WizardWindowModel.ViewAvailable += () => { MultiProgressBar.SetFallbackFocusedWindow(WizardWindowModel.Window); };
							OpenWizardWindow();
						}

						// 10 * 1000 ms is ten seconds. The first tick clears the fallback focus
						// window and the timer stops itself, so it fires only once.
						var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10 * 1000) };
						timer.Tick += (sender, args) =>
						{
							MultiProgressBar.SetFallbackFocusedWindow(null);
							(sender as DispatcherTimer)?.Stop();
						};
						timer.Start();
					}
					else
					{
						_projectLoaded = false;
						// A path analysis still running when the project unloads is stopped before
						// the tree and panels are cleared.
						if (_projectEventGroup.IsPathsAnalysisInProgress.Data)
						{
							_projectManager.PathAnalyzer.StopAnalysis();
						}
						ImageTreeViewModel.FlightItems.Clear();
						ImageInfoViewModel.ShowContent = false;
						ImageInfoWindow.ShowContent = false;
						MapInfoViewModel.ShowContent = false;
						LineInfoViewModel.ShowContent = false;
						LineInfoViewModel2.ShowContent = false;
						MissionInfoViewModel.ShowContent = false;
						ProjectInfoViewModel.ShowContent = false;
						MapInfoViewModel.MapLayersManager = null;
						ReflyInfoViewModel.IsProjectAnalyzed = false;
						CommentsInfoViewModel.ShowContent = false;
						_projectEventGroup.ImagesOnMapSourceEvent.Data = "";

						CameraSelectorViewModel.SetCameraSystem(null);

						FilterModel.EnableFilter = false;
						// Closing a project puts the workflow back at its first step,
						// ProjectRequirements.
						_projectEventGroup.WorkflowStep.Data = WorkflowStepType.ProjectRequirements;

						ApplicationLog.TerminateAll();
					}
					break;
				case EventId.kCameraSelectorEvent:
					if (SelectedImageItem != null)
					{
						UpdateImageOnInfoView(SelectedImageItem);
					}
					break;
				case EventId.kEnableShowFocusedImageFrame:
					_showFrame = _projectEventGroup.EnableShowFocusedImageFrame.Data;
					break;
				case EventId.kImageInFocusEvent:
					// Looks up the tree items for both the previous focus id (_imageIdInFocus) and
					// the new one, so that both can redraw their highlight at the end.
					var focusedImageId = _projectEventGroup.FocusedImageId.Data;
					var imageTreeItemFrom = ImageTreeViewModel.GetFlightItem(_imageIdInFocus);
					var imageTreeItemTo = ImageTreeViewModel.GetFlightItem(focusedImageId);

					// The focused image's frame is drawn on the map when frames are enabled, and
					// also always in the Adjustments step.
					if (_showFrame || _projectEventGroup.WorkflowStep.Data == WorkflowStepType.Adjustments)
					{
						OnSomeoneWantsToDisplayImageFrameOnMap(focusedImageId);
					}
					UpdateImageOnInfoView(imageTreeItemTo);
					// An empty id means no image is focused, so the line panels are left as they
					// are.
					if (focusedImageId != "")
					{
						var lineItem = ImageTreeViewModel.GetLineItem(focusedImageId);
						// When the focused image belongs to a different line, both line panels
						// switch to that line. When the line is unchanged, or no line is found,
						// they only resync their selection state.
						if (lineItem != null && lineItem != LineInfoViewModel.LinePass)
						{
							LineInfoViewModel.LinePass = lineItem;
							LineInfoViewModel2.LinePass = lineItem;
						}
						else
						{
							LineInfoViewModel.SyncToImageSelectionState();
							LineInfoViewModel2.SyncToImageSelectionState();
						}
					}

					if (imageTreeItemFrom != null)
					{
						imageTreeItemFrom.UpdateUi();
					}
					if (imageTreeItemTo != null)
					{
						imageTreeItemTo.UpdateUi();
					}
					break;
				case EventId.kPathAnalysisInProgressEvent:
					// The menu item that starts a search for IIQ files is disabled while a path
					// analysis is running.
					_menu.EnableSearchForIIQFilesStartMenu = !_projectEventGroup.IsPathsAnalysisInProgress.Data;
					break;
				case EventId.kProjectStatusUpdateEvent:
					StatusText = _projectEventGroup.StatusTextEvent.Data;
					break;
				case EventId.kIsImagesLoadedOnMapEvent:
					// When images finish loading on the map, the map is redrawn and flight plan
					// analysis starts on a worker thread.
					if (_projectEventGroup.IsImagesLoadedOnMap.Data)
					{
						UpdateImagesOnMap();
						AnalyzeFlightPlanInBackground();
						// A new project that has no file yet is saved to the path entered in the
						// create dialog. Standard projects use the iXFlight view model's path and
						// all other types use the image project's path. The title bar is then
						// updated and the iXFlight path is cleared.
						if (!_projectEventGroup.IsProjectStoredInFile.Data)
						{
							if (_projectManager.ProjectType == ProjectType.StandardProject)
							{
								_projectManager.SaveProject(_createProjectWindowViewModel.CreateIxFlightProjectViewModel.SavePath);
							}
							else
							{
								_projectManager.SaveProject(_createProjectWindowViewModel.CreateImageProjectViewModel.SavePath);
							}
							TitleBar.OpenProject = _projectManager.OpenProjectFile;
							NotifyOfPropertyChange("TitleBar");
							_createProjectWindowViewModel.CreateIxFlightProjectViewModel.SavePath = "";
						}
						// Image projects regenerate their previews after loading.
						if (_projectManager.ProjectType == ProjectType.ImageProject)
						{
							_projectManager.CreatePreviewsAgain();
						}
					}
					break;
				case EventId.kShowImagesOnMapEvent:
					NotifyOfPropertyChange("ShowHilightedOnMap");
					NotifyOfPropertyChange("ShowMarkedForExportOnMap");
					// The notifications above run every time, but the map is redrawn only once
					// images are loaded on it.
					if (_projectEventGroup.IsImagesLoadedOnMap.Data)
					{
						UpdateImagesOnMap();
					}
					break;
				case EventId.kHiglightedPointsChanged:
					if (_projectEventGroup.IsImagesLoadedOnMap.Data)
					{
						// A change in the map's highlighted points is treated as a completed tree
						// selection, and listeners are then told that the image selection changed.
						OnFlightItemsSelectedDone(true);
						_projectEventGroup.ImageSelectionChanged.Signal();
					}
					break;
				case EventId.kImagesChanged:
					if (SelectedImageItem != null)
					{
						UpdateImageOnInfoView(SelectedImageItem);
					}
					RefreshFlightItems();
					break;
				// These five tree-view display toggles all share one refresh of the flight items'
				// extra info.
				case EventId.kShowLineInfoInTreeViewEvent:
				case EventId.kShowNotesInfoInTreeViewEvent:
				case EventId.kShowTagInfoInTreeViewEvent:
				case EventId.kShowMoreCameraInfoInTreeViewEvent:
				case EventId.kShowMarkedBadInTreeViewEvent:
					UpdateFlightItemsShowMoreInfo();
					break;
				case EventId.kShowTreeViewLegendEvent:
					NotifyOfPropertyChange("ShowTreeIndicatorLegend");
					break;
				case EventId.kShowGuideEvent:
					NotifyOfPropertyChange("ShowGuide");
					break;
				case EventId.kWorkflowStepEvent:
					// Entering Adjustments with a loaded but unsaved project is refused. The
					// message's OK callback saves the project, and the step is reverted to
					// _oldStep. For example, moving from Review to Adjustments without saving
					// shows the message and sets the step back to Review.
					if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.Adjustments && _projectEventGroup.IsProjectLoaded.Data && !_projectManager.IsProjectSaved)
					{
						P1WindowsFoundation.UiMessageBox.PopupMessage.ShowOK(-1, "Save project", "Please save the project before adjusting the images", () =>
						{
							_projectManager.SaveProject(null, false);
						});
						_projectEventGroup.WorkflowStep.Data = _oldStep;
					}
					else
					{
						UpdateWorkflow();
						RefreshFlightItems();
						// _oldStep only records steps that were accepted, so a refused step is
						// never stored as the one to revert to.
						_oldStep = _projectEventGroup.WorkflowStep.Data;
					}

					// In Adjustments, frames are forced on and the focused image is brought to the
					// front with its frame. In other steps, this happens only if frames were
					// already enabled.
					if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.Adjustments)
					{
						if (_imageIdInFocus != "")
						{
							_showFrame = true;
							MapViewModel.BringImageToFront(_imageIdInFocus, true);
						}
					}
					else if (_imageIdInFocus != "")
					{
						if (_showFrame)
						{
							MapViewModel.BringImageToFront(_imageIdInFocus, _showFrame);
						}
					}
					break;
				case EventId.kUsePhysicalCameraOrientationEvent:
					// Orientation changes before a project loads are ignored, because there are no
					// tree items or panels to rename yet.
					if (_projectLoaded)
					{
						UpdateFlightItemsUsePhysicalCameraOrientation();
						DuplicateInfoViewModel.OnUsingPhysicalCameraUpdated();
						UpdateGeographicalOrientation();
					}
					break;
				case EventId.kMapSplitEvent:
					// Star widths are relative to the other star columns in the same grid. A split
					// of 2 next to a 1* column therefore takes two thirds of the width.
					double mapSplit = _uiConfigurationEventGroup.MapSplit.Data;
					MapViewWidth = new GridLength(mapSplit, GridUnitType.Star);
					NotifyOfPropertyChange("MapViewWidth");
					break;
				case EventId.kWorkflowSplitEvent:
					double workflowSplit = _uiConfigurationEventGroup.WorkflowSplit.Data;
					WorkflowViewWidth = new GridLength(workflowSplit, GridUnitType.Star);
					NotifyOfPropertyChange("WorkflowViewWidth");
					break;
				case EventId.kImageTreeSplitEvent:
					double imageTreeSplit = _uiConfigurationEventGroup.ImageTreeSplit.Data;
					ImageTreeViewWidth = new GridLength(imageTreeSplit, GridUnitType.Star);
					NotifyOfPropertyChange("ImageTreeViewWidth");
					break;
				case EventId.kToggleThumbnails:
					// Every highlighted image is flagged with the requested thumbnail state.
					// FocusedImageId is then re-signalled so that listeners of the focus event
					// redraw.
					var activity = new ScopedActivity("Updating previews");
					var images = _imageSelection.GetHighlightedImages(false, false);
					foreach (var image in images)
					{
						image.RequestThumbnailToggle = _projectEventGroup.ToggleThumbnails.Data;
					}
					_projectEventGroup.FocusedImageId.Signal();
					activity.Dispose();
					break;
				case EventId.kIsProjectAnalysed:
					// Overlaps are set up only when a project is loaded, its analysis is complete,
					// and at least one overlap exists.
					if (_projectEventGroup.IsProjectLoaded.Data)
					{
						if (!_projectEventGroup.IsProjectAnalyzed.Data)
						{
							break;
						}
						if (_projectManager != null && _projectManager.OverlapsList.Count > 0)
						{
							_projectManager.SetupOverlaps();
						}
					}
					break;
				case EventId.kDuplicatesAnalyzedEvent:
					if (_projectEventGroup.IsDuplicatesAnalyzed.Data)
					{
						// When duplicate analysis completes, the duplicate-in-working-set flags
						// are recomputed in the background.
						OnWorkingSetImagesChanged();

					}
					break;
				case EventId.kFootPrintsUpdatedEvent:
					UpdateImageAndLineInfo();
					break;
			}
		}

		/// <summary>
		/// Refreshes every displayed name that depends on camera orientation. Panels that are not
		/// visible or active are skipped, and their names keep the old orientation until this runs
		/// again while they are shown. The map's image-at-point name is always refreshed.
		/// </summary>
		public void UpdateGeographicalOrientation()
		{
			ImageInfoViewModel.UpdateOrientation();
			if (ImageInfoWindow.IsActive)
			{
				ImageInfoWindow.UpdateOrientation();
			}
			if (CheckImagesInfoViewModel.IsVisible)
			{
				foreach (var issue in CheckImagesInfoViewModel.IssueList)
				{
					issue.UpdateName();
				}
			}
			if (PositionInfoViewModel.IsVisible)
			{
				foreach (var position in PositionInfoViewModel.PositionList)
				{
					// Position names take the orientation flag directly, while the other items
					// read it themselves inside UpdateName.
					position.UpdateName(_projectEventGroup.UsePhysicalCameraOrientation.Data);
				}
			}
			if (ImageAdjustmentsViewModel.IsVisible)
			{
				foreach (ImageAdjustmentViewModel v in ImageAdjustmentsViewModel.FilterViewModel.SelectedAdjustments)
				{
					v.UpdateName();
				}
				ImageAdjustmentsViewModel.FilterViewModel.UpdateName();
			}
			if (ProcessImagesViewModel.IsVisible)
			{
				foreach (var jobItem in ProcessImagesViewModel.JobList)
				{
					foreach (var child in jobItem.Children)
					{
						child.UpdateName();
					}
				}
			}
			if (LineInfoViewModel2.ShowContent)
			{
				LineInfoViewModel2.UpdateCameraName();
			}
			if (LineInfoViewModel.ShowContent)
			{
				LineInfoViewModel.UpdateCameraName();
			}
			MapViewModel.UpdateImageAtPointName();
		}

		/// <summary>
		/// Runs without awaiting. AnalyzeFlightPlan catches its own exceptions and logs them.
		/// </summary>
		private void AnalyzeFlightPlanInBackground()
		{
			Task.Run(AnalyzeFlightPlan);
		}
		private void AnalyzeFlightPlan()
		{
			if (!_projectLoaded)
			{
				return;
			}
			try
			{
				const string jsonFileName = "FlightPlan.json";
				var flightPlanExists = false;
				string? flightPlan = null;

				if (_projectManager.FlightPlanFolder is not null)
				{
					// A file matches when its full path contains the JSON file name as a
					// substring. The first match is used as the plan.
					var filesInFolder = Directory.GetFiles(_projectManager.FlightPlanFolder);
					if (filesInFolder.Any(file => file.Contains(jsonFileName)))
					{
						flightPlanExists = true;
						flightPlan = filesInFolder.FirstOrDefault(file => file.Contains(jsonFileName));
					}
				}

				if (MapViewModel.FlightMap == null && !flightPlanExists)
				{//if project has no iXFlight data and flight plan is not available, create file
					// A plan is generated from the image log only if the flight plan folder
					// exists, and flightPlanExists then takes the creator's result. When the
					// folder is missing, flightPlanExists stays false.
					var creator = new FlightPlanCreator(_projectManager);
					if (Directory.Exists(_projectManager.FlightPlanFolder))
					{
						flightPlan = Path.Combine(_projectManager.FlightPlanFolder, jsonFileName);
						_projectManager.ProjectLog.Add(LogEntry.Information("AnalyzeFlightPlan", "Creating JSON flight plan from ImageLog", "", LogEntry.EntryType.Generic));
						flightPlanExists = creator.CreateFlightPlanFromImageLog(flightPlan);
					}
				}
				// An analyzer is built from the iXFlight map, a JSON plan, or both. It is then
				// shared with the project info panel, the refly panel and the project manager.
				// When neither source is present, any earlier analyzer is left in place.
				if ((MapViewModel.FlightMap != null) || flightPlanExists)
				{
					var activity = new ScopedActivity("Updating Flight Analyzers...");
					_flightPlanAnalyzer = new FlightPlanAnalyzer(MapViewModel.FlightMap, MapViewModel.CaptureMap, _projectManager, flightPlanExists, flightPlan);
					ProjectInfoViewModel.FlightPlan = _flightPlanAnalyzer;
					ReflyInfoViewModel.FlightPlan = _flightPlanAnalyzer;
					_projectManager.FlightPlanAnalyzer = _flightPlanAnalyzer;
					activity.Dispose();
				}

			}
			catch (Exception e)
			{
				// Failures, such as an unreadable folder, are only logged as a warning and leave
				// the earlier analyzer in place.
				Logger.LogWarning("Could not analyze flight plan. " + e.Message);
			}
		}

		/// <summary>
		/// Walks every tree item and, for each highlighted capture point, collects the left and
		/// right raw file paths of its included images. It writes them one per line to
		/// ImageList_&lt;dd-MM_HH-mm-ss&gt;.txt in the project folder (for example
		/// ImageList_05-03_14-07-09.txt) and opens Explorer with that file selected.
		/// </summary>
		void CreateListOfSelectedImages2()
		{
			var imageList = new List<string>();
			foreach (var flightItem in ImageTreeViewModel.FlightItems)
			{
				flightItem.ExecuteForAll(item =>
				{
					if (item.IsHighLighted)
					{
						if (item is CapturePointPass point)
						{
							foreach (var image in point.Images)
							{
								if (image.Value.IncludedState == FlightItem.IncludedType.Included)
								{

									var uniqueId = image.Value.UniqueID;
									var leftPath = _projectManager.PathAnalyzer.PathToLeftRawFile(uniqueId);
									var rightPath = _projectManager.PathAnalyzer.PathToRightRawFile(uniqueId);
									if (leftPath != null)
									{
										imageList.Add(leftPath);
									}
									if (rightPath != null)
									{
										imageList.Add(rightPath);
									}

								}
							}
						}
					}
				});
			}
			if (imageList.Count > 0)
			{
				var path = _projectManager.CreateProjectFolder();
				// An empty path from CreateProjectFolder stops the export without writing
				// anything.
				if (path == "")
				{
					return;
				}

				var now = DateTime.Now;
				var current_date = now.ToString("dd-MM_HH-mm-ss");

				var filePath = path + "\\ImageList_" + current_date + ".txt";
				if (filePath != null)
				{
					try
					{
						File.WriteAllLines(filePath, imageList);
					}
					catch (Exception e)
					{
						P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "IIQ Files", "Save to " + filePath + " failed.\n" + e.Message);
					}
					// Explorer's "/select," argument opens the folder with the new file
					// highlighted.
					var argument = "/select, \"" + filePath + "\"";
					Process.Start("explorer.exe", argument);
				}
			}
			else
			{
				P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "IIQ Files", "No images were added to the file.\nPlease select minimum one included image and make sure that the path to the IIQ file is located.");
			}
		}

		void CreateListOfSelectedImages()
		{
			// Exporting needs the raw IIQ paths to have been located first.
			if (_projectManager.PathAnalyzer == null || !_projectManager.PathAnalyzer.IsAnalyzed)
			{
				P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Warning", "Project has not located IIQ files");
				return;
			}
			// The processed-file analyzer is created lazily in CustomFiles mode with an empty name
			// list. The first call only creates it and returns. A later call that finds it not
			// analyzed starts its analysis and returns. The export runs only once it reports as
			// analyzed.
			if (_processedImagePathAnalyzer == null)
			{
				List<string> names = new List<string>();
				_processedImagePathAnalyzer = new PathAnalyzer(_projectManager, _projectManager.FullSet.Images, names, _projectEventGroup.IsPathsAnalyzed, _projectEventGroup.IsPathsAnalysisInProgress, true, PathAnalyzer.Mode.CustomFiles);
				P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Warning", "Start looking for processed files");
				return;
			}
			else
			{
				if (!_processedImagePathAnalyzer.IsAnalyzed)
				{
					P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Warning", "Project has not located processed files");
					_processedImagePathAnalyzer.StartAnalysis();
					return;
				}
			}


			var imageList = new List<string>();
			var noOfCapturePoints = 0;
			var noOfImagesExpected = 0;
			var noOfImagesFound = 0;
			var noOfProcessedImagesFound = 0;

			foreach (var flightItem in ImageTreeViewModel.FlightItems)
			{
				flightItem.ExecuteForAll(item =>
				{
					if (item.IsHighLighted)
					{
						if (item is CapturePointPass point)
						{
							noOfCapturePoints++;
							foreach (var image in point.Images)
							{
								// Only RightFront camera images are exported, giving one or two
								// rows for each such image in a highlighted capture point.
								if (image.Value.LoggedImage.CameraConfiguration.Position == CameraPosition.RightFront)
								{
									var uniqueId = image.Value.UniqueID;
									var eventId = image.Value.LoggedImage.EventId;
									var lineNo = image.Value.LineNumber;
									var noInLine = image.Value.NoInLine;
									var cameraName = image.Value.LoggedImage.CameraConfiguration.Name;


									var leftPath = _projectManager.PathAnalyzer.PathToLeftRawFile(uniqueId);
									var rightPath = _projectManager.PathAnalyzer.PathToRightRawFile(uniqueId);
									var leftPathP = _processedImagePathAnalyzer.PathToLeftRawFile(uniqueId);
									var rightPathP = _processedImagePathAnalyzer.PathToRightRawFile(uniqueId);

									if (leftPath != null)
									{
										noOfImagesFound++;
									}
									else
									{
										// Missing paths are written as "********" so that every
										// row keeps six columns.
										leftPath = "********";
									}

									if (leftPathP != null)
									{
										noOfProcessedImagesFound++;
									}
									else
									{
										leftPathP = "********";
									}

									// A compound image is expected to have two files and produces
									// an .L row and an .R row. For example, a compound image whose
									// left raw file is found but whose right is missing adds 2 to
									// expected and 1 to found.
									if (_projectManager.PathAnalyzer.IsCompoundImage(uniqueId))
									{
										noOfImagesExpected += 2;
										if (rightPath != null)
										{
											noOfImagesFound++;
										}
										else
										{
											rightPath = "********";
										}

										if (rightPathP != null)
										{
											noOfProcessedImagesFound++;
										}
										else
										{
											rightPathP = "********";
										}

										// Each row holds the event id, line number, number in
										// line, camera name, raw path and processed path,
										// separated by commas.
										var rowLeft = $"{eventId},{lineNo},{noInLine},{cameraName}.L,{leftPath},{leftPathP}";
										var rowRight = $"{eventId},{lineNo},{noInLine},{cameraName}.R,{rightPath},{rightPathP}";
										Logger.LogInformation(rowLeft);
										Logger.LogInformation(rowRight);
										imageList.Add(rowLeft);
										imageList.Add(rowRight);
									}
									else
									{
										noOfImagesExpected += 1;
										var rowLeft = $"{eventId},{lineNo},{noInLine},{cameraName},{leftPath},{leftPathP}";
										Logger.LogInformation(rowLeft);
										imageList.Add(rowLeft);
									}
								}
							}
						}
					}
				});
			}

			// The check counts highlighted capture points rather than rows, so a selection with no
			// RightFront images still reaches the save dialog.
			if (noOfCapturePoints == 0)
			{
				P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Warning", "No images selected");
				return;
			}

			using (var saveFileDialog = new SaveFileDialog())
			{
				if (saveFileDialog.ShowFileDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var filePath = saveFileDialog.FileName;
					if (filePath != null && filePath != "")
					{
						try
						{
							// ".csv" is appended only when the chosen name does not contain it
							// anywhere.
							if (!filePath.Contains(".csv"))
							{
								filePath = filePath + ".csv";
							}

							using (var file = File.CreateText(filePath))
							{
								{
									foreach (var line in imageList)
									{
										file.WriteLine(line);
									}
									file.Close();
								}
							}
							// After a successful write, the summary reports the four counters
							// gathered during the walk.
							var sb = new StringBuilder();
							sb.AppendLine($"{noOfCapturePoints} Capture Points Selected");
							sb.AppendLine($"{noOfImagesExpected} Images Expected");
							sb.AppendLine($"{noOfImagesFound} Images found");
							sb.AppendLine($"{noOfProcessedImagesFound} Processed Images found");
							sb.AppendLine($"Export to {filePath} completed");
							P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "IIQ Files:", sb.ToString());
						}
						catch (Exception e)
						{
							P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "IIQ Files", "Save to " + filePath + " failed.\nHave you remembered to provide a filename?\n" + e.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the image tree from the working set's missions. Orientation and the current
		/// filter are then reapplied to the new items.
		/// </summary>
		private void UpdateMissionsTreeNoCameras()
		{
			if (!_projectLoaded)
			{
				return;
			}

			ImageTreeViewModel.FlightItems.Clear();
			foreach (var mission in _projectManager.WorkingSet.Missions)
			{
				ImageTreeViewModel.FlightItems.Add(mission);
			}
			ImageTreeViewModel.BuildFlightItemList();

			UpdateFlightItemsUsePhysicalCameraOrientation();
			FilterModel.ApplyFilter();
		}

		/// <summary>
		/// Runs in a fixed order: the tree is rebuilt first, then display modes are applied and
		/// items refreshed, and finally WorkingSetUpdated is signalled once the tree matches the
		/// new set.
		/// </summary>
		private void OnWorkingSetChanged()
		{
			Logger.LogInformation("Changed working set");
			if (!_projectLoaded)
			{
				return;
			}

			UpdateMissionsTreeNoCameras();
			UpdateFlightItemsShowMoreInfo();
			UpdateFlightItemsOkMode(_okMode);

			RefreshFlightItems();
			NotifyOfPropertyChange("UseROIFilter");
			NotifyOfPropertyChange("UseDuplicateFilter");
			_projectEventGroup.WorkingSetUpdated.Signal();
		}

		/// <summary>
		/// Clears the tree selection, then highlights each capture point that holds an image whose
		/// id is in ids and whose logical orientation matches the selected camera. Items that are
		/// already highlighted are skipped. The map is redrawn unless updateOnMap is false.
		/// </summary>
		void OnSelectImages(List<string> ids, bool updateOnMap = true)
		{
			ImageTreeViewModel.SelectNone(false);
			var activeOrientation = _projectEventGroup.SelectedCamera.Data;
			foreach (var flightItem in ImageTreeViewModel.FlightItems)
			{
				flightItem.ExecuteForAll(item =>
				{
					if (item.IsHighLighted)
					{
						return;
					}
					if (item is not CapturePointPass point)
					{
						return;
					}
					foreach (var image in point.Images)
					{
						if (ids.Contains(image.Value.UniqueID) && image.Value.GetLogicalCameraOrientation() == activeOrientation)
						{
							item.IsHighLighted = true;
							break;
						}
					}
				});
			}
			if (updateOnMap)
			{
				UpdateImagesOnMap();
			}
		}

		/// <summary>
		/// Recomputes the duplicate flags on a worker thread, using at most one parallel task per
		/// processor. Once the body starts, the finally block signals WorkingSetImagesUpdated and
		/// ends the activity, even if the update throws.
		/// </summary>
		private void OnWorkingSetImagesChanged()
		{
			if (!_projectLoaded)
			{
				return;
			}
			var activity =
				new ScopedActivity("Updating duplicates in working set...");
			// A new cancellation source is created on every call and stored in
			// _cancelWorkingSetImages.
			_cancelWorkingSetImages = new CancellationTokenSource();
			var options = new ParallelOptions();
			options.CancellationToken = _cancelWorkingSetImages.Token;
			options.MaxDegreeOfParallelism = Environment.ProcessorCount;

			Task.Run(() =>
			{
				try
				{
					UpdateDuplicateInWorkingSet(options);
				}
				catch (Exception e)
				{
					Logger.LogDebug("Error on OnWorkingSetImagesChanged. " + e.Message);
				}
				finally
				{
					_projectEventGroup.WorkingSetImagesUpdated.Signal();
					activity.Dispose();
				}
			}, _cancelWorkingSetImages.Token);
		}

		void UpdateDuplicateInWorkingSet(ParallelOptions options)
		{
			// For each duplicate group, counts how many of its ids are in the working set. With
			// fewer than two, every member's flag is cleared; otherwise every member is flagged.
			// For example, in group {A,B,C} with only A in the working set, all three are cleared.
			// With A and C in the set, all three are flagged, including B.
			Parallel.ForEach(_projectManager.Duplicates.DuplicateImages, options, duplicate =>
			{
				var noSameIdImages = 0;
				foreach (var old in duplicate.Value)
				{
					// Each lookup scans all working set images, and the flag updates below scan
					// the full set, so the cost grows with group size times image count.
					if (_projectManager.WorkingSet.Images.Values.Any(v => v.UniqueID == old))
					{
						noSameIdImages++;
					}
				}

				if (noSameIdImages < 2) //duplicates not in workingset
				{
					foreach (var old in duplicate.Value)
					{
						if (_projectManager.FullSet.Images.Values.Any(img => img.UniqueID == old))
						{
							_projectManager.FullSet.Images.Values.FirstOrDefault(img => img.UniqueID == old).IsDuplicateInWorkingSet = false;
						}
					}
				}
				else
				{
					foreach (var old in duplicate.Value)
					{
						if (_projectManager.FullSet.Images.Values.Any(img => img.UniqueID == old))
						{
							_projectManager.FullSet.Images.Values.FirstOrDefault(img => img.UniqueID == old).IsDuplicateInWorkingSet = true;
						}
					}
				}
			});
		}
	}
}
