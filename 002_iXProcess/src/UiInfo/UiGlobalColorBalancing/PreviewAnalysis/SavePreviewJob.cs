/*
 * Saves every preview's large image to the project's preview-analysis set in parallel, then
 * notifies each preview's image data of the change one by one. Parallel.ForEach returns only after
 * all saves finish, so notifications start only then. HiLightClippedPixels is passed through to
 * each save.
 */
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using iXProcess.ColorBalancing;
using iXProcess.Project;

// ReSharper disable once CheckNamespace
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

internal class SavePreviewJob : AnalysisJob
{
    private readonly ProjectManager _projectManager;
    private readonly Dictionary<string, Preview> _previewList;

    public SavePreviewJob(ProjectManager projectManager, Dictionary<string, Preview> previewList, Dictionary<string, ImageData> imageList) : base(imageList.Values.ToList())
    {
        Name = "Saving Previews";
        _projectManager = projectManager;
        _previewList = previewList;
    }

    protected override void OnRun()
    {
        var noOfPreviews = _previewList.Count;
        // Allows one step per save plus one per hundred notifications. For example, 250 previews
        // give 253, with notification steps at indexes 0, 100 and 200. The final SetProgress fills
        // the bar whatever the count.
        var task = noOfPreviews + noOfPreviews / 100 + 1;
        Progress?.SetMax(task);
        Progress?.SetTextAndProgress($"{Name} for {noOfPreviews} images", 0);

        var i = 1;
        Parallel.ForEach(_previewList.Values, (preview) =>
        {
            // Cancellation skips only the remaining saves; the notification loop below still runs
            // for every preview.
            if (CancellationToken.IsCancellationRequested) return;

            preview.SaveLargeImage(_projectManager.PreviewAnalysisPreviewSetId, HiLightClippedPixels, false);
            Progress?.UpdateProgress(1, $"{Name} for {i++} of {noOfPreviews} images");
        });

        Progress?.UpdateProgress(0, "Update on map");
        i = 0;
        foreach (var preview in _previewList.Values)
        {
            preview.ImageData.NotifyPreviewChange();
            if (i++ % 100 == 0) Progress?.IncrementProgress();
        }

        Progress?.SetProgress(task);
    }

    public bool HiLightClippedPixels { get; set; } = false;
}
