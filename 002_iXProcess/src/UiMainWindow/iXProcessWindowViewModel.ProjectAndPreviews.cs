/*
 * Handles the main window's project, map, image-viewer, preview and progress events. Settings from
 * the create and edit dialogs are collected into lists and handed to _projectManager. The UI
 * panels are then told to refresh. Opening an image checks that its files exist, then either
 * reuses the one viewer window or builds a new one. That viewer's next/previous requests come back
 * through GotoImage, which picks a neighbouring image and calls OnOpenImage again. Preview
 * generation is paused, resumed or restarted through _thumbnailGenerator and _previewsManager, and
 * UpdateProgress mirrors its progress into two panels.
 */
using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using System;
using System.Windows;
using System.Linq;
using System.IO;
using iXProcess.Project;
using P1WindowsFoundation.UiMessageBox;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.UiInfo.UiProjectInfo;
using iXProcess.UiInfo.UiMapInfo;
using iXProcess.UiImageInspector;
using DalveRix.DataEvents;
using DalveRix.Logging;
using Logger = DalveRix.Logging.Logger;
using iXProcess.UiProject;
using iXProcess.UiProject.IxFlightProject;
using VelvaTo.FlightManagement.PostFlight;
using iXProcess.UiShowInFolder;
using System.Dynamic;
using System.Windows.Media.Imaging;
using ImageEngine.Contract;
using iXProcess.ImageAdjustment;
using iXProcess.UiImageTree;
using System.Collections.Generic;
using iXProcess.Utils;
using iXProcess.ThumbnailBatchEngine;
using System.ComponentModel;
using iXProcess.PreviewsManagement;
using P1License;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Threading;
using System.Timers;
using DrawingColor = System.Drawing.Color;
using System.IO.Compression;
using DalveRix;
using System.Collections.ObjectModel;

#nullable disable
namespace iXProcess.UiMainWindow
{
  internal partial class iXProcessWindowViewModel :
    UiWindow,
    IDataEventHandler,
    IKeyboardHandler
  {
    private void OnProjectCreated(CreateIxFlightProjectViewModel model)
    {
      // The ProjectCreated event is raised only while this window is inactive; the logging and
      // project creation below run either way.
      if (!IsActive)
        ProjectCreated?.Invoke();
      Logger.LogDebug("Project created", new object[0]);
      // Each mission item lands in exactly one of the two mission lists by IsSelected. directories
      // grows alongside usedMissions, so index n in both refers to the same selected item.
      List<MissionExecution> usedMissions = new List<MissionExecution>();
      List<MissionExecution> unusedMissions = new List<MissionExecution>();
      ObservableCollection<MissionItem> missionItems = model.MissionItems;
      List<string> directories = new List<string>();
      foreach (MissionItem missionItem in missionItems)
      {
        if (missionItem.IsSelected)
        {
          usedMissions.Add(missionItem.Mission);
          directories.Add(missionItem.Directory);
        }
        else
          unusedMissions.Add(missionItem.Mission);
      }
      ObservableCollection<iXProcess.UiShowInFolder.UiShowInFolderViewModel> folderViewModels = model.Paths;
      List<string> paths = new List<string>();
      foreach (iXProcess.UiShowInFolder.UiShowInFolderViewModel folderViewModel in folderViewModels)
        paths.Add(folderViewModel.Path);
      // UnusedMissionExecutions is assigned before CreateNewProject is called, so the manager
      // already holds it during creation.
      _projectManager.UnusedMissionExecutions = unusedMissions;
      ProjectManager.OpenProjectState state = _projectManager.CreateNewProject(model.FlightPlanPath, model.SavePath, usedMissions, directories, paths);
      CheckCreateProjectState(state, model.SavePath);
    }

    private void OnProjectUpdated(EditProjectDialogViewModel model)
    {
      List<MissionExecution> usedMissions = new List<MissionExecution>();
      List<string> directories = new List<string>();
      ObservableCollection<MissionItem> missionItems = model.MissionItems;
      foreach (MissionItem missionItem in missionItems)
      {
        if (missionItem.IsSelected)
        {
          usedMissions.Add(missionItem.Mission);
          directories.Add(missionItem.Directory);
        }
      }
      // Only the dialog's folder paths are passed to UpdateProject; the image info panel then
      // reloads its paths and raises its property notifications.
      ObservableCollection<iXProcess.UiShowInFolder.UiShowInFolderViewModel> folderViewModels = model.Paths;
      List<string> paths = new List<string>();
      foreach (iXProcess.UiShowInFolder.UiShowInFolderViewModel folderViewModel in folderViewModels)
        paths.Add(folderViewModel.Path);
      _projectManager.UpdateProject(paths);
      ImageInfoViewModel.OnUpdatePaths();
      ImageInfoViewModel.NotifyPropertyChanges();
    }

    private void OnMapsUpdated(List<string> maps)
    {
      Logger.LogDebug("Update maps", new object[0]);
      // List<string>.Equals compares references, so this returns only when the very MapSourceFiles
      // list is passed in. A new list with the same entries still reloads every map.
      if (maps.Equals(_projectManager.MapSourceFiles))
        return;
      // Loaded maps and layer lists are cleared before CopyMapFiles runs. MapSourceFiles is then
      // rebuilt from FlightPlanFolder, and UpdateMaps at the end works from the rebuilt list.
      MapViewModel.UnloadMaps();
      MapInfoViewModel.Layers.Clear();
      _projectManager.VisibleMapLayers.Clear();
      _projectManager.CopyMapFiles(maps);
      _projectManager.MapSourceFiles.Clear();
      // Only .tif and .shp files whose base name matches a requested map are kept. For example, a
      // requested "roads.shp" picks up "roads.shp", and the Contains check stops duplicates.
      foreach (string file in Directory.GetFiles(_projectManager.FlightPlanFolder).ToList<string>())
      {
        // The string comparison is case-sensitive, so a file ending in ".TIF" is not picked up.
        if (System.IO.Path.GetExtension(file) == ".tif" || System.IO.Path.GetExtension(file) == ".shp")
        {
          if (!_projectManager.MapSourceFiles.Contains(file) && maps.Any<string>(m => System.IO.Path.GetFileNameWithoutExtension(m) == System.IO.Path.GetFileNameWithoutExtension(file)))
            _projectManager.MapSourceFiles.Add(file);
        }
      }
      MapViewModel.UpdateMaps();
    }

    private void OnOpenImage(
      ImageData imageData,
      string path,
      Rotation rotation,
      Window parent = null)
    {
      string rawFilePath1;
      string rawFilePath2;
      // A compound path splits into two raw file paths, and both must exist; any other path must
      // exist itself. A missing file shows a popup and logs a warning, returning before any viewer
      // state changes.
      if (EntryPoint.IsCompoundImagePath(path, out rawFilePath1, out rawFilePath2))
      {
        if (!System.IO.File.Exists(rawFilePath1) || !System.IO.File.Exists(rawFilePath2))
        {
          P1WindowsFoundation.UiMessageBox.PopupMessage.Show(18, "Open Compound Image", "Files does not exist " + path, parent, true);
          Logger.LogWarning("File does not exist " + path, new object[0]);
          return;
        }
      }
      else if (!System.IO.File.Exists(path))
      {
        P1WindowsFoundation.UiMessageBox.PopupMessage.Show(18, "Open Image", "File does not exist " + path, parent, true);
        Logger.LogWarning("File does not exist " + path, new object[0]);
        return;
      }
      // No viewer opens while the image adjustments are open; the user only gets a popup.
      if (_projectEventGroup.AdjustmentsOpen.Data)
      {
        P1WindowsFoundation.UiMessageBox.PopupMessage.Show(18, "Open Image", "Please close the image adjustments", parent, true);
      }
      else
      {
        try
        {
          // ImageViewerOpen is set before the viewer is built so the catch block can reset it if
          // construction or showing throws.
          _projectEventGroup.ImageViewerOpen.Data = true;
          // When a viewer window already exists, it is activated and handed the new image through
          // AskToClose, and the method returns instead of opening a second viewer.
          if (ImageAdjustmentViewer != null)
          {
            if (ImageAdjustmentViewer.GetView() is Window view)
            {
              view.Activate();
              ImageAdjustmentViewer.AskToClose(imageData, path, rotation);
              return;
            }
          }
          ImageAdjustmentViewer = new UiImageViewerViewModel(_keyboardHandler, _windowManager, imageData, path, _uiConfigurationEventGroup, _projectEventGroup, _uiImageInspectorEventGroup, _projectManager, _convertConfigProvider, _adjustmentTemplateManager, rotation);
          // The viewer's next/previous requests go to GotoImage, which calls back into this method
          // with the neighbouring image and the viewer's window as parent.
          ImageAdjustmentViewer.OnGotoNextImage += new Action<ImageData, bool, string, Window>(GotoImage);
          // The ExpandoObject serves as Caliburn's settings dictionary: a fixed 1200x800 window
          // with manual sizing.
          dynamic settings = new ExpandoObject();
          settings.Height = 800;
          settings.Width = 1200;
          settings.SizeToContent = System.Windows.SizeToContent.Manual;
          _windowManager.ShowWindowAsync(ImageAdjustmentViewer, null, settings);
        }
        catch (Exception ex)
        {
          _projectEventGroup.ImageViewerOpen.Data = false;
          P1WindowsFoundation.UiMessageBox.PopupMessage.Show(18, "Open Image", "Could not open image " + path, parent, true);
          // After a failure, the viewer is closed only if it had already become active.
          if (ImageAdjustmentViewer != null && ((Screen) ImageAdjustmentViewer).IsActive)
            ((Screen) ImageAdjustmentViewer)?.TryCloseAsync(new bool?());
        }
      }
    }

    public void GotoImage(ImageData image, bool next, string pathToCurrent, Window window)
    {
      // Navigation runs over working-set images whose corrected camera orientation equals the
      // selected camera, in the dictionary's order. For example, with list [A, B, C] and image B,
      // next gives C. Next from C, previous from A, or an image missing from the list returns
      // without change.
      int activeOrientation = _projectEventGroup.SelectedCamera.Data;
      List<ImageData> list = _projectManager.WorkingSet.Images.Values.Where<ImageData>(i => i.GetCorrectedCameraOrientation() == activeOrientation).ToList<ImageData>();
      int index = list.IndexOf(image);
      if (index == -1)
        return;
      ImageData newImage = null;
      if (next)
      {
        if (index + 1 >= list.Count)
          return;
        newImage = list[index + 1];
      }
      else
      {
        if (index == 0)
          return;
        newImage = list[index - 1];
      }
      bool isCompound = _projectManager.PathAnalyzer.IsCompoundImage(newImage.UniqueID);
      string leftPath = _projectManager.PathAnalyzer.PathToLeftRawFile(newImage.UniqueID);
      // The rotation starts at Rotate0 and adds the new image's logged yaw plus the current map
      // rotation angle.
      Rotation rotation = _projectManager.AddAngleToRotation(Rotation.Rotate0, newImage.LoggedImage.Position.Yaw + _mapEventGroup.MapRotationAngle.Data);
      if (!isCompound)
      {
        OnOpenImage(newImage, leftPath, rotation, window);
      }
      else
      {
        // For compound images the viewer keeps the same side. If pathToCurrent was the current
        // image's left raw file, the new image opens on its left file; otherwise it opens on its
        // right file.
        string currentLeftPath = _projectManager.PathAnalyzer.PathToLeftRawFile(image.UniqueID);
        string rightPath = _projectManager.PathAnalyzer.PathToRightRawFile(newImage.UniqueID);
        if (currentLeftPath == pathToCurrent)
          OnOpenImage(newImage, leftPath, rotation, window);
        else
          OnOpenImage(newImage, rightPath, rotation, window);
      }
      // Focus and selection move to the new image after OnOpenImage, including when OnOpenImage
      // returned early.
      string uniqueId = newImage.UniqueID;
      _imageSelection.SetFocusedImage(uniqueId);
      List<string> selectedIds = new List<string>() { uniqueId };
      _imageSelection.SelectImages(selectedIds);
    }

    public void RecalculateFootprints() => _projectManager.RecalculateFootprints();

    public void StopCreatingNewPreviews()
    {
      // Pausing is a no-op unless a thumbnail task is running.
      if (!_thumbnailGenerator.IsTaskRunning)
        return;
      _thumbnailGenerator.Pause();
    }

    public void CreatePreviewsAgain()
    {
      // A running task is resumed unless _forceNewPreviews is set. In that case, or when nothing
      // runs, the full set is scanned for images whose OriginalPreviewFilePath file is absent, and
      // only those are requested.
      if (_thumbnailGenerator.IsTaskRunning && !_forceNewPreviews)
      {
        _thumbnailGenerator.Resume();
      }
      else
      {
        List<ImageData> missing = new List<ImageData>();
        foreach (ImageData image in _projectManager.FullSet.Images.Values.Where<ImageData>(i => !System.IO.File.Exists(i.OriginalPreviewFilePath)))
          missing.Add(image);
        CreateMissingThumbnails(missing);
      }
    }

    public void CreateMissingThumbnails(List<ImageData> missing)
    {
      // Two checks come before any request: at least one search path must be non-empty, and at
      // least one must be an existing directory. Each failure shows its own popup and requests
      // nothing.
      if (!_projectManager.ImageSearchPathPC.Any<string>(p => p != ""))
        P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Create previews", "Please specify a path to the IIQ files before creating previews.\nTo do so go to Project -> Properties", null, true);
      else if (!_projectManager.ImageSearchPathPC.Any<string>(p => Directory.Exists(p)))
        P1WindowsFoundation.UiMessageBox.PopupMessage.Show(-1, "Create previews", "The specified path" + _projectManager.ImageSearchPathPC.Count.PluEnd("s") + " to the IIQ files does not exist.\nYou can check the path by going to Project -> Properties", null, true);
      else
        _previewsManager.RequestPreviewsForImagesWithoutPreviews(missing);
    }

    private void OnSetTagFilter(List<string> tagList)
    {
      ImageTreeViewModel.OnSetTagFilter(tagList);
      UpdateImagesOnMap();
    }

    private void UpdateProgress(string text)
    {
      // Both progress panels get the same values. Progress goes up by one per call, so each call
      // counts one finished item. MaxProgress is re-read from the generator's MaxImages every
      // time.
      ImageAdjustmentsViewModel.FilterViewModel.Progress++;
      ImageAdjustmentsViewModel.FilterViewModel.MaxProgress = _thumbnailGenerator.MaxImages;
      ImageAdjustmentsViewModel.FilterViewModel.ProgressText = text;
      GlobalColorBalancingViewModel.Progress++;
      GlobalColorBalancingViewModel.MaxProgress = _thumbnailGenerator.MaxImages;
      GlobalColorBalancingViewModel.ProgressText = text;
    }

    private void OnImageInfoViewChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only IsMarkedForExport changes coming from ImageInfoViewModel refresh the selected tree
      // item; every other notification is ignored.
      if (sender != ImageInfoViewModel || e.PropertyName != "IsMarkedForExport")
        return;
      SelectedImageItem?.UpdateUi();
    }

    private void UpdateImageTreeItems()
    {
      foreach (FlightItem flightItem in ImageTreeViewModel.FlightItems)
      {
        // UpdateUi is called on each item ExecuteForAll passes to the lambda; the parameter reuses
        // the loop variable's name.
        flightItem.ExecuteForAll(flightItem => flightItem.UpdateUi());
      }
    }

    private void TakeScreenShot(string path)
    {
      // The camera selector is rendered at its current ActualWidth/ActualHeight, truncated to int,
      // at 96 DPI into a PNG frame. Only the file write is inside the try, so a failed save is
      // logged as a warning and not thrown.
      FrameworkElement view = CameraSelectorViewModel.GetView() as FrameworkElement;
      RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int) view.ActualWidth, (int) view.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
      renderTargetBitmap.Render(view);
      PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
      pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
      try
      {
        using (Stream stream = File.Create(path))
          pngBitmapEncoder.Save(stream);
      }
      catch (Exception ex)
      {
        Logger.LogWarning("Could not save camera selector. " + ex.Message, new object[0]);
      }
    }

    private void UpdateShowProgress(bool inProgress)
    {
      // While work is in progress the taskbar shows an indeterminate bar; otherwise the bar is
      // removed.
      if (inProgress)
        ShowProgress = TaskbarItemProgressState.Indeterminate;
      else
        ShowProgress = TaskbarItemProgressState.None;
    }
  }
}
