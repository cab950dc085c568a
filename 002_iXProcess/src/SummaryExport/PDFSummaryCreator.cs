/*
 * Builds a PDF review report for the project's working set and then opens it with the system's
 * default handler. GenerateSummary sorts overlaps and side-laps into approved and unapproved sets
 * and finds duplicate images. It then writes requirement, camera, flight-line and problem
 * sections, takes snapshots of the live map viewport, and ends with per-line attitude, altitude,
 * sun-angle and speed charts. Setup must run first to supply the viewport, layer manager, map view
 * model and the start/stop callbacks for viewport updates; GenerateSummary checks this under the
 * same lock. While the report is built, viewport updates are stopped and layer visibility is
 * changed for each snapshot; the finally block restores both and raises the finished event.
 * StepUpdate reports progress and checks for cancellation.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.FlightPlanUtils;
using iXProcess.Project;
using iXProcess.UiImageTree;
using iXProcess.UiInfo.UiWorkflow;
using iXProcess.UiMap;
using iXProcess.UiMap.Managers;
using iXProcess.Utils;
using Math = System.Math;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;
using DalveRix.Logging;
using P1WindowsFoundation.Utils;
using VelvaTo.Utils;

namespace iXProcess.SummaryExport;

/// <summary>
/// Report text is written through PDFReportCreator, and map pictures come from the shared viewport
/// captured by SaveViewportPng. Only the camera selector export is routed through the application
/// dispatcher; all map and layer calls are made directly from the thread that calls
/// GenerateSummary.
/// </summary>
class PDFSummaryCreator : BaseSummaryCreator
{
    /// <summary>
    /// Handler that receives the target PNG path for the camera selector picture. The report embeds
    /// that path right after the synchronous dispatcher call returns.
    /// </summary>
    public Action<string> OnSaveCameraSelector;
    /// <summary>
    /// Supplies the overlap and side-lap tolerances printed in the report. Its
    /// ShowOnlyOverlapPolygon flag is switched during the overlap snapshots and set back to its
    /// earlier value afterwards.
    /// </summary>
    readonly OverlapEventGroup _overlapEventGroup;
    /// <summary>
    /// The fields from here through _stopUpdatingViewport are null until Setup assigns them, and
    /// GenerateSummary uses all of them.
    /// </summary>
    private MapLayersManager _mapLayersManager;
    private Viewport2D _viewport;
    private UiMapViewModel _mapViewModel;
    /// <summary>
    /// Called in GenerateSummary's finally block so the map resumes its normal refresh after the
    /// report is done.
    /// </summary>
    private Action _startUpdateViewport;
    /// <summary>
    /// Called before any layer or zoom change, so the viewport only redraws when SaveViewportPng
    /// calls update explicitly.
    /// </summary>
    private Action _stopUpdatingViewport;
    /// <summary>
    /// Set only inside Setup's lock; GenerateSummary reads it under the same lock and does nothing
    /// until it is true.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Source of the altitude/distance and speed unit choices used by every converted value in the
    /// report.
    /// </summary>
    private UiConfigurationEventGroup _uiConfigurationEventGroup;
    /// <summary>
    /// Caps the x-axis labels in a line chart; lines with more capture points than this get only
    /// every n-th point labelled (see axisStep).
    /// </summary>
    const int kMaxPointsTitlesInChart = 20;
    /// <summary>
    /// ProgressSteps starts at 13; GenerateSummary later derives the real maximum from it by
    /// subtracting 3 and adding one step per approved-overlap camera, approved-side-lap camera and
    /// camera.
    /// </summary>
    public PDFSummaryCreator(ProjectManager projectManager, OverlapEventGroup overlapEventGroup, ProjectEventGroup projectEventGroup, UiConfigurationEventGroup uiConfigurationEventGroup) : base(projectManager, projectEventGroup)
    {
        _overlapEventGroup = overlapEventGroup;
        _projectEventGroup = projectEventGroup;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        ProgressSteps = 13;
    }

    /// <summary>
    /// Runs the whole report in one pass, in this order: classification, title page, requirements,
    /// camera table, flight lines, camera maps, geo comments, overlap maps, bad and corrupt image
    /// lists, then charts. Each map picture depends on the layer and zoom changes made just before
    /// it. Cancellation surfaces as an OperationCanceledException from StepUpdate or
    /// ThrowIfCancellationRequested and ends in the catch block like any other error.
    /// </summary>
    public override void GenerateSummary(IReportDataHolder data, CancellationToken token, bool useFullSet = false)
    {
        // The lock pairs with Setup. A call made before Setup only logs and returns; the finished
        // event is still raised so the caller ends its progress and busy state.
        lock (this)
        {
            if (!_isInitialized)
            {
                Logger.LogDebug("PDFSummaryCreator: can't generate because PDFSummaryCreator is not initialized");
                RaiseFinishedEvent();
                return;
            }
        }

        // no capture points
        if (_projectManager.WorkingSet.Images.Count == 0)
        {
            // This return and the one for an uninitialised creator both happen before viewport
            // updates are stopped, so they need no restore step.
            Logger.LogDebug("PDFSummaryCreator: can't generate because working set is empty");
            RaiseFinishedEvent();
            return;
        }

        Logger.LogDebug(("PDFSummaryCreator: starting report creation. stopping the viewport UI updates"));
        // Stopped here and restarted only in the finally block, which this try covers from the
        // next statement on.
        _stopUpdatingViewport();

        // save state
        var currentMapLayersVisibility = _mapLayersManager.GetCurrentMapLayersVisibility();
        // The layer visibility is captured before the try so the finally block can always put it
        // back. Every exception inside, including cancellation, is caught below, logged and not
        // rethrown.
        try
        {
            // First() throws when there are no mission executions; the outer catch then ends the
            // run without a PDF.
            var flight = _projectManager.MissionExecutions.First();

            // create pdf file and write initial date
            StepUpdate(token, "creating pdf document..");
            var pdf = new PDFReportCreator();
            var outputDirectory = _projectManager.CreateProjectFolder();
            // The document header gets the plan name, the execution start read as UTC, and the
            // project logo path; the document is created in the project folder.
            pdf.CreateDocument(outputDirectory, MissionDebriefTypes.PostFlight, flight.PlanName, flight.ExecutionStart.ToDateTime(DateTimeKind.Utc), _projectManager.LogoPath);

            // calculate progress step
            var duplicates = new List<string>();

            // Unapproved items are kept as flat UniqueId lists; approved items are grouped by the
            // camera configuration name of the overlap's FromImage.
            var unapprovedOverlaps = new List<int>();
            // Each key later produces one coverage snapshot and one progress step. For example,
            // approved overlaps from two cameras give two keys and two "Approved ... Overlaps
            // Coverage" pages.
            var approvedOverlaps = new Dictionary<string, List<int>>();
            var unapprovedSidelaps = new List<int>();
            var approvedSidelaps = new Dictionary<string, List<int>>();

            // Routes one overlap into the four collections. It ignores null overlaps, overlaps
            // with Undefined status, and side-laps with no inner overlaps. In IsPasPana projects
            // it keeps only overlaps flagged IsPanaOverlap, or side-laps containing at least one
            // such overlap; other projects keep all remaining ones.
            void AddOverlap(Overlap overlap)
            {
                if (overlap == null)
                    return;

                if (overlap.Status == OverlapStatus.Undefined)
                    return;

                // Property pattern: matches a Sidelap whose Overlaps collection has fewer than one
                // element, i.e. an empty one.
                if (overlap is Sidelap { Overlaps.Count: < 1 })
                    return;

                // The side-lap branch needs both IsSidelap and an actual Sidelap instance;
                // anything else, including IsSidelap set on a non-Sidelap object, is handled as a
                // plain overlap.
                if (!overlap.Approved)
                {
                    //un-approved
                    if (overlap.IsSidelap && overlap is Sidelap sl)
                    {
                        // terraLens first or start/end of the line (no multi overlaps)
                        if (!_projectManager.IsPasPana || (_projectManager.IsPasPana && sl.Overlaps.Any(s => s.IsPanaOverlap)))
                            unapprovedSidelaps.Add(overlap.UniqueId);
                    }
                    else // Overlaps
                    {
                        // terraLens first or start/end of the line (no multi overlaps)
                        if (!_projectManager.IsPasPana || (_projectManager.IsPasPana && overlap.IsPanaOverlap))
                            unapprovedOverlaps.Add(overlap.UniqueId);
                    }
                }
                else // approved ones
                {
                    if (overlap.IsSidelap && overlap is Sidelap sl)
                    {
                        // terraLens first or start/end of the line (no multi overlaps)
                        if (!_projectManager.IsPasPana || (_projectManager.IsPasPana && sl.Overlaps.Any(s => s.IsPanaOverlap)))
                        {
                            // Creates the camera's list on its first approved side-lap, so the
                            // indexer on the next line never misses.
                            if (!approvedSidelaps.ContainsKey(overlap.FromImage.LoggedImage.CameraConfiguration.Name))
                                approvedSidelaps.Add(overlap.FromImage.LoggedImage.CameraConfiguration.Name, new List<int>());
                            approvedSidelaps[overlap.FromImage.LoggedImage.CameraConfiguration.Name].Add(overlap.UniqueId);
                        }
                    }
                    else // Overlaps
                    {
                        // terraLens first or start/end of the line (no multi overlaps)
                        if (!_projectManager.IsPasPana || (_projectManager.IsPasPana && overlap.IsPanaOverlap))
                        {
                            // Same grouping as for side-laps: the first approved overlap from a
                            // camera name creates its list.
                            if (!approvedOverlaps.ContainsKey(overlap.FromImage.LoggedImage.CameraConfiguration.Name))
                                approvedOverlaps.Add(overlap.FromImage.LoggedImage.CameraConfiguration.Name, new List<int>());
                            approvedOverlaps[overlap.FromImage.LoggedImage.CameraConfiguration.Name].Add(overlap.UniqueId);
                        }
                    }
                }


                return;
            }

            // Writes "title: value" in the Big style. Null or empty values write nothing, but a
            // value of only spaces is still written.
            void AddIfNotEmpty(string title, string value)
            {
                if (value != null && value != "")
                    pdf.AddStyledText(title + ": " + value, "Big");
            }

            // Set for any duplicate image, while the duplicates list holds only images whose
            // DuplicateState is 0. The summary page reads "all of them resolved" when the flag is
            // set and the list is empty.
            var hasDuplicates = false;
            // In IsPasPana projects the overlaps are read from each image's Parent when it is a
            // PasPanaCapturePointPass, not from the images themselves.
            if (_projectManager.IsPasPana)
            {
                // One entry per image, so a parent shared by several images appears once for each
                // of them.
                var allCps = _projectManager.WorkingSet.Images.Values.Select(i => i.Parent).ToList();
                foreach (var allCp in allCps)
                {
                    if (allCp is PasPanaCapturePointPass cp)
                    {
                        AddOverlap(cp.ForwardOverlap);
                        AddOverlap(cp.BackwardOverlap);
                        AddOverlap(cp.LeftSidelap);
                        AddOverlap(cp.RightSidelap);
                    }
                }

                foreach (var img in _projectManager.WorkingSet.Images.Values)
                {
                    if (img.IsDuplicate)
                    {
                        // Only images in DuplicateState 0 are listed. The others still set
                        // hasDuplicates.
                        if (img.DuplicateState == 0)
                            duplicates.Add(img.NiceName);

                        hasDuplicates = true;
                    }
                }
            }
            else
            {
                // Non-IsPasPana projects read the four overlaps from each image directly and check
                // duplicates in the same loop.
                foreach (var img in _projectManager.WorkingSet.Images.Values)
                {
                    AddOverlap(img.ForwardOverlap);
                    AddOverlap(img.BackwardOverlap);
                    AddOverlap(img.LeftSidelap);
                    AddOverlap(img.RightSidelap);

                    if (img.IsDuplicate)
                    {
                        if (img.DuplicateState == 0)
                            duplicates.Add(img.NiceName);

                        hasDuplicates = true;
                    }
                }
            }

            //total Steps 13 + approved Overlaps + approved sidelaps per each camera + camera total

            var maxSteps = ProgressSteps - 3 + approvedOverlaps.Count + approvedSidelaps.Count + FlightItem.CameraSystemConfiguration.Cameras.Count;

            // Example: with ProgressSteps 13, approved overlaps from 2 cameras, approved side-laps
            // from 1 camera and 5 cameras, the maximum is 13 - 3 + 2 + 1 + 5 = 15.
            UpdateMaxStep(maxSteps);

            // page 1: main details
            StepUpdate(token, "creating Review Summary..");
            // The empty Big lines between fields act as vertical spacers on the title page.
            pdf.AddParagraphTitle("Review Summary", false);
            pdf.AddStyledText("", "Big");
            AddIfNotEmpty("Company", data.CompanyName);
            pdf.AddStyledText("", "Big");
            AddIfNotEmpty("Location", data.Location);
            pdf.AddStyledText("", "Big");
            AddIfNotEmpty("Date", data.Date);
            pdf.AddStyledText("", "Big");
            AddIfNotEmpty("Aircraft", data.Aircraft);
            pdf.AddStyledText("", "Big");
            AddIfNotEmpty("Operator", data.Operator);
            pdf.AddStyledText("", "Big");
            AddIfNotEmpty("Customer", data.Customer);
            pdf.AddStyledText("", "Big");

            // The Notes heading and text are written only when notes are present; null and empty
            // strings both skip the block.
            if (data.Notes != null && data.Notes != "")
            {
                pdf.AddStyledText("Notes:", "Big");
                pdf.AddStyledText(data.Notes ?? "", "Big");
            }

            // page Project Requirements
            var anyReq = false;
            // Both unit selections are read once here and reused for the requirement values and
            // all later charts and statistics.
            var altitudeDistanceUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
            var speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
            pdf.AddParagraphTitle("Project Requirements", false);
            pdf.AddStyledText("Attitude Requirements", "BigBlue");
            // Each enabled requirement adds a spacer and one line and sets anyReq; with none
            // enabled, the block prints "None".
            if (_projectEventGroup.IsRequiredMaxPitchDeviation.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Pitch - ±{_projectEventGroup.RequiredMaxPitchDeviation.Data}°", "Big");
                anyReq = true;
            }
            if (_projectEventGroup.IsRequiredMaxRollDeviation.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Roll - ±{_projectEventGroup.RequiredMaxRollDeviation.Data}°", "Big");
                anyReq = true;
            }

            if (_projectEventGroup.IsRequiredMaxYawDeviation.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Yaw - ±{_projectEventGroup.RequiredMaxYawDeviation.Data}°", "Big");
                anyReq = true;
            }

            if (_projectEventGroup.IsRequiredMaxAltitude.Data)
            {
                pdf.AddStyledText("", "Big");
                // The stored requirement is converted into the selected altitude unit and rounded
                // to a whole number before printing with that unit's label.
                pdf.AddStyledText($"Max Altitude - {Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMaxAltitude.Data, altitudeDistanceUnit))} {StandardToUiUnitConverter.GetDistanceUnitText(altitudeDistanceUnit)}", "Big");
                anyReq = true;
            }
            if (_projectEventGroup.IsRequiredMinAltitude.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Min Altitude - {Math.Round(StandardToUiUnitConverter.GetDistance(_projectEventGroup.RequiredMinAltitude.Data, altitudeDistanceUnit))} {StandardToUiUnitConverter.GetDistanceUnitText(altitudeDistanceUnit)}", "Big");
                anyReq = true;
            }

            if (_projectEventGroup.IsRequiredMinSunAngle.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Min Sun Angle - {_projectEventGroup.RequiredMinSunAngle.Data}°", "Big");
                anyReq = true;
            }

            if (_projectEventGroup.IsRequiredMaxSpeed.Data)
            {
                pdf.AddStyledText("", "Big");
                // The maximum speed is converted into the selected speed unit and rounded to a
                // whole number.
                pdf.AddStyledText($"Max Speed - {Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(_projectEventGroup.RequiredMaxSpeed.Data, speedUnit))} {StandardToUiUnitConverter.GetSpeedUnitText(speedUnit)}", "Big");
                anyReq = true;
            }

            if (!anyReq)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText("None", "Big");
            }

            pdf.AddStyledText("", "Big");
            pdf.AddStyledText("", "Big");

            // Reset so the overlap block decides its own "None" line independently of the attitude
            // block.
            anyReq = false;
            pdf.AddStyledText("Overlap and Side-lap Requirements", "BigBlue");
            if (_projectEventGroup.IsRequiredNadirOverlap.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Nadir Overlap - {_projectEventGroup.RequiredNadirOverlap.Data}%", "Big");
                anyReq = true;
            }

            if (_projectEventGroup.IsRequiredNadirSidelap.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Nadir Side-lap - {_projectEventGroup.RequiredNadirSidelap.Data}%", "Big");
                anyReq = true;
            }

            // Oblique requirements are printed only when the project has oblique cameras, even if
            // the requirement flag is set.
            if (_projectManager.AnyOblique && _projectEventGroup.IsRequiredObliqueOverlap.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Oblique Overlap - {_projectEventGroup.RequiredObliqueOverlap.Data}%", "Big");
                anyReq = true;
            }

            if (_projectManager.AnyOblique && _projectEventGroup.IsRequiredObliqueSidelap.Data)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText($"Oblique Side-lap - {_projectEventGroup.RequiredObliqueSidelap.Data}%", "Big");
                anyReq = true;
            }

            if (!anyReq)
            {
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText("None", "Big");
            }

            pdf.AddStyledText("", "Big");
            pdf.AddStyledText("", "Big");
            pdf.AddStyledText("", "Big");

            // Nothing is printed here when unresolved duplicates remain, i.e. hasDuplicates is set
            // and the duplicates list is not empty.
            if (!hasDuplicates)
            {
                pdf.AddStyledText("No duplicated images found", "BigBlue");
            }
            else if (duplicates.Count == 0)
            {
                pdf.AddStyledText($"Found {_projectManager.WorkingSet.Images.Values.Count(i => i.IsDuplicate)} duplicated images. all of them resolved", "BigBlue");
            }

            if (unapprovedOverlaps.Count() == 0)
            {
                pdf.AddStyledText("All overlaps were approved", "BigBlue");
            }
            if (unapprovedSidelaps.Count() == 0)
            {
                pdf.AddStyledText("All side-laps were approved", "BigBlue");
            }

            // Counts images that have problem tags and are not IsCheckImageExcluded; the message
            // appears only when that count is zero.
            if ((_projectManager.WorkingSet.Images.Values.Where(i => i.ProblemTags.Any())).Where(i => !i.IsCheckImageExcluded).Count() == 0)
            {
                pdf.AddStyledText("All image problem were approved", "BigBlue");
            }

            // page set verified
            var status = data.Approved ? "Project approved" : "Project not approved";
            // An empty reviewer becomes "~unknown~"; a null reviewer prints as nothing after "by".
            var reviewer = data.ReviewdBy == "" ? "~unknown~" : data.ReviewdBy;
            pdf.AddStyledText($"{status} by {reviewer}", "BigBlue");

            // export selector transform image
            var selectorPath = ((App)App.Current).ReportCacheFolder + @"\Selector.png";
            // Dispatcher.Invoke runs the handler synchronously on the UI thread, so it has
            // returned before AddSmallImage below reads selectorPath.
            Application.Current.Dispatcher.Invoke(() => OnSaveCameraSelector.Invoke(selectorPath));

            // Composite format strings that right-align a value to width 2 or 3. For example 7
            // becomes " 7" and "  7"; longer values are not cut.
            var numPad2 = "{0,2}";
            var numPad3 = "{0,3}";

            // create cameras table
            var cameras = new List<string>();
            var pitches = new List<string>();
            var yaws = new List<string>();
            var rolls = new List<string>();
            var colors = new List<string>();
            var positions = new List<string>();
            var orientation = new List<string>();
            // The first header labels the row-name column filled from cameras; the other six must
            // stay in the same order as the arrays in data2.
            var cameraHeaders = new[] { "Names", "Picth", "Yaw", "Roll", "Color", "Position", "Orientation" };

            foreach (var camera in FlightItem.CameraSystemConfiguration.Cameras)
            {
                cameras.Add(string.Format(numPad2, camera.Name));
                pitches.Add(string.Format(numPad3, camera.Pitch));
                yaws.Add(string.Format(numPad3, camera.Yaw));
                rolls.Add(string.Format(numPad3, camera.Roll));
                colors.Add(string.Format(numPad3, camera.ColorType));
                positions.Add(string.Format(numPad3, camera.Position));
                orientation.Add(string.Format(numPad3, camera.Orientation));
            }
            var data2 = new List<string[]>() { pitches.ToArray(), yaws.ToArray(), rolls.ToArray(), colors.ToArray(), positions.ToArray(), orientation.ToArray() };

            // add camera system page
            pdf.AddParagraphTitle("Camera configuration", false);
            // Seven widths, one for each header including the name column.
            pdf.AddTable("Camera setup", cameras.ToArray(), cameraHeaders, data2, new List<double>() { 2, 2, 2, 2, 2, 2, 2 });
            pdf.AddSmallImage(selectorPath, "Camera Selector");

            // next page
            StepUpdate(token, "creating Review Summary..");
            // Without a flight plan analyzer, the Flight Execution section and the Lines
            // Information table are both left out.
            var analyzer = _projectManager.FlightPlanAnalyzer;
            if (analyzer != null)
            {
                pdf.AddParagraphTitle("Flight Execution", false);
                pdf.AddStyledText("Plan contains:", "Big");
                pdf.AddStyledText($" {analyzer.NoOfExpectedLines} Lines with {analyzer.NoOfExpectedPoints} points and {analyzer.NoOfExpectedImages} images", "Big");
                pdf.AddStyledText("", "Big");
                pdf.AddStyledText("Flight has:", "Big");
                pdf.AddStyledText(" " + string.Format(numPad2, analyzer.LinesWithAllImages.Count()) + $" Lines with all images", "Big");
                pdf.AddStyledText(" " + string.Format(numPad2, analyzer.LinesWithNotAllImages.Count()) + $" Lines with missing images", "Big");
                pdf.AddStyledText(" " + string.Format(numPad2, analyzer.LinesWithNoImages.Count()) + $" Lines with no images (not flown)", "Big");
                if (analyzer.LinesWithNotAllImages.Count() > 0)
                {
                    pdf.AddStyledText("", "Big");
                    pdf.AddStyledText("Lines with missing images:", "Big");
                    foreach (var line in analyzer.LinesWithNotAllImages)
                    {
                        // Example: a line with 18 images and 2 missing prints "missing   2 out of
                        // 20".
                        var totalCount = line.NoOfImages + line.NoOfMissingImages;

                        pdf.AddStyledText($"  Line {string.Format(numPad2, line.No)} missing {string.Format(numPad3, line.NoOfMissingImages)} out of {totalCount}", "Big");
                    }
                }

                var lineNo = new List<string>();
                var child = new List<string>();
                var passes = new List<string>();
                var images = new List<string>();
                var failed = new List<string>();
                var bad = new List<string>();
                var missing = new List<string>();
                var noGoodImages = new List<string>();
                var problem = new List<string>();
                // Column order must match lineData. The "Points" column is filled from each line's
                // Children count, and "Failed" from NoOfMissedImages.
                var header = new[] { "Line Number", "Passes", "Points", "Images", "Failed", "Bad", "Missing", "No Good Images", "Problem" };

                foreach (var line in analyzer.PlannedItems)
                {
                    lineNo.Add(string.Format(numPad2, line.No));
                    passes.Add(string.Format(numPad3, line.NoOfPasses));
                    child.Add(string.Format(numPad3, line.Children.Count()));
                    images.Add(string.Format(numPad3, line.NoOfImages));
                    failed.Add(string.Format(numPad3, line.NoOfMissedImages));
                    bad.Add(string.Format(numPad3, line.NoOfBadImages));
                    missing.Add(string.Format(numPad3, line.NoOfMissingImages));
                    noGoodImages.Add(string.Format(numPad3, line.NoOfNoGoodImages));
                    // Problem-tagged images whose LineNo matches this line; zero is shown as "-",
                    // and any other count is right-aligned to width 3.
                    var c = _projectManager.WorkingSet.Images.Values.Where(img => img.LineNo == line.No).Where(i => i.ProblemTags.Any()).Count();
                    problem.Add(string.Format(numPad3, c > 0 ? c.ToString() : "-"));
                }

                // Order matches header after "Line Number": passes, children (Points), images,
                // failed, bad, missing, no-good, problem.
                var lineData = new List<string[]>() { passes.ToArray(), child.ToArray(), images.ToArray(), failed.ToArray(), bad.ToArray(), missing.ToArray(), noGoodImages.ToArray(), problem.ToArray() };

                pdf.AddParagraphTitle("Lines Information", false);

                pdf.AddTable("Image Collection", lineNo.ToArray(), header, lineData, new List<double>() { 2, 2, 2, 2, 2, 2, 2, 2, 2 });

                // Counted over the whole working set, after the analyzer's per-line data.
                var imagesWithAdjustment = _projectManager.WorkingSet.Images.Values.Count(i => i.IsColorAdjusted);
                var numberOfImages = _projectManager.WorkingSet.Images.Count();
                pdf.AddStyledText($" {imagesWithAdjustment} of {numberOfImages} images have adjustments.", "Big");
            }

            // prepare viewport
            _mapViewModel.ZoomToProject();
            // Turns every saved layer off by mapping each (name, visible) pair to false. The ROI
            // layer (when its name is not empty), the base map and the thumbnails are then
            // switched back on for the camera maps.
            var newMissionLayerDisplayInfo = currentMapLayersVisibility.Select(tuple => (tuple.Item1, false)).ToList();
            _mapLayersManager.SetLayersVisibilities(newMissionLayerDisplayInfo);
            var roi = _mapLayersManager.RoiMapName;
            if (roi != "")
                _mapLayersManager.ChangeLayerVisibility(roi, true);
            _mapLayersManager.ChangeLayerVisibility("OpenStreetMap", true);
            _mapLayersManager.ChangeLayerVisibility("Image Thumbnails", true);

            // One map page per camera, named by the same physical or geographical rule that
            // CreateImagesMap uses for the snapshot file.
            foreach (var cam in FlightItem.CameraSystemConfiguration.Cameras)
            {
                string cameraName;
                if (_projectEventGroup.UsePhysicalCameraOrientation.Data)
                    cameraName = cam.Name;
                else
                    cameraName = GetGeographicalName(cam);

                StepUpdate(token, "adding " + cameraName + " camera images map..");
                var imagesPath = CreateImagesMap(cam);
                pdf.AddImage(imagesPath, cameraName + " images map");
            }
            // Thumbnails are turned off before the comment pictures, so those show only the base
            // map, ROI and Geo Comments layers.
            _mapLayersManager.ChangeLayerVisibility("Image Thumbnails", false);

            _mapLayersManager.ChangeLayerVisibility("Geo Comments", true);
            StepUpdate(token, "adding geo comments..");
            // The overview picture is added only when there are at least two comments; every
            // comment also gets its own zoomed picture.
            if (_projectManager.GeoComments.Count > 0)
            {
                if(_projectManager.GeoComments.Count > 1)
                {
                    var combImagesPath = SaveViewportPng("CommentsOverview");
                    pdf.AddImage(combImagesPath, "GeoComments Overview");
                }

                foreach (var comment in _projectManager.GeoComments.Values)
                {
                    // Comments have no StepUpdate of their own, so cancellation is checked here
                    // once per comment.
                    token.ThrowIfCancellationRequested();
                    var commentImagesPath = CreateGeoCommentMap(comment.Id);
                    // An empty title prints "No Title" and a null title prints nothing. A null
                    // comment body adds no line, and an empty one prints "No Comment".
                    var title = comment.Title == "" ? "No Title" : comment.Title;
                    pdf.AddImage(commentImagesPath, title ?? "");
                    if(comment.Comment != null)
                    {
                        var pdfComment = comment.Comment == "" ? "No Comment" : comment.Comment;
                        pdf.AddStyledText(" - " + pdfComment, "Big");
                    }
                }
            }

            StepUpdate(token, "adding un-approved overlaps..");
            // The current setting is saved so it can be restored at the end of the approved
            // coverage pages. It is false for the unapproved pictures and true for the coverage
            // pictures.
            var onlyOverlap = _overlapEventGroup.ShowOnlyOverlapPolygon.Data;
            _overlapEventGroup.ShowOnlyOverlapPolygon.Data = false;
            _mapViewModel.ZoomToProject();
            _mapLayersManager.ChangeLayerVisibility("Geo Comments", false);
            _mapLayersManager.ChangeLayerVisibility("Overlap Layer", true);
            // Tolerance lines follow the picture only for the requirement types that are enabled,
            // and oblique ones only when the project has oblique cameras.
            if (unapprovedOverlaps.Count > 0)
            {
                _mapViewModel.ShowOverlaps(unapprovedOverlaps);
                var unOverlapsPath = SaveViewportPng("overlapsOverview");
                pdf.AddImage(unOverlapsPath, "Un-Approved Overlaps");
                var nadirOverlapTolerance = _overlapEventGroup.OverlapNadirTolerance.Data;
                var obliqueOverlapTolerance = _overlapEventGroup.OverlapObliqueTolerance.Data;
                if (_projectEventGroup.IsRequiredNadirOverlap.Data)
                    pdf.AddStyledText($" - Nadir Tolerance: {nadirOverlapTolerance}%", "Big");
                if (_projectManager.AnyOblique && _projectEventGroup.IsRequiredObliqueOverlap.Data)
                    pdf.AddStyledText($" - Oblique Tolerance: {obliqueOverlapTolerance}%", "Big");
            }

            if (unapprovedSidelaps.Count > 0)
            {
                _mapViewModel.ShowOverlaps(unapprovedSidelaps);
                var unsidelapsPath = SaveViewportPng("sidelapsOverview");
                pdf.AddImage(unsidelapsPath, "Un-Approved Side-laps");
                var nadirSidelapTolerance = _overlapEventGroup.SidelapNadirTolerance.Data;
                var obliqueSidelapTolerance = _overlapEventGroup.SidelapObliqueTolerance.Data;
                if (_projectEventGroup.IsRequiredNadirSidelap.Data)
                    pdf.AddStyledText($" - Nadir Tolerance: {nadirSidelapTolerance}%", "Big");
                if (_projectManager.AnyOblique && _projectEventGroup.IsRequiredObliqueSidelap.Data)
                    pdf.AddStyledText($" - Oblique Tolerance: {obliqueSidelapTolerance}%", "Big");
            }

            // Cleared before the coverage loop so each camera's snapshot shows only that camera's
            // approved overlaps.
            _mapViewModel.HideAllOverlaps();
            _overlapEventGroup.ShowOnlyOverlapPolygon.Data = true;

            foreach (var approvedOverlap in approvedOverlaps)
            {
                StepUpdate(token, $"adding {approvedOverlap.Key} overlaps coverage..");
                _mapViewModel.ShowOverlaps(approvedOverlap.Value);
                // Coverage pictures use 10 redraws 200 ms apart, about 2 s, instead of the default
                // 5 × 250 ms.
                var coveragePath = SaveViewportPng("overlapsCoverageOverview" + approvedOverlap.Key, 10, 200);
                pdf.AddImage(coveragePath, "Approved " + approvedOverlap.Key + " Overlaps Coverage");
            }

            foreach (var approvedSideLap in approvedSidelaps)
            {
                StepUpdate(token, $"adding {approvedSideLap.Key} overlaps coverage..");
                _mapViewModel.ShowOverlaps(approvedSideLap.Value);
                var coveragePath = SaveViewportPng("sidelapsCoverageOverview" + approvedSideLap.Key, 10, 200);
                pdf.AddImage(coveragePath, "Approved " + approvedSideLap.Key + " Sidelaps Coverage");
            }

            // Restored only on this path; the finally block puts back layer visibility and zoom
            // but not this flag.
            _overlapEventGroup.ShowOnlyOverlapPolygon.Data = onlyOverlap;

            StepUpdate(token, "adding marked bad image list");
            // Marked bad means the logged image state is Bad; each such image is listed with its
            // name and pass.
            var badImageList = _projectManager.WorkingSet.Images.Values.Where(img => img.LoggedImage.State == LoggedImageState.Bad).ToList();
            if (badImageList.Any())
            {
                pdf.AddParagraphTitle("Marked Bad Images", false);
                foreach (var badImage in badImageList)
                {

                    pdf.AddStyledText($" - {badImage.NiceName} Pass {badImage.LinePass}", "List");
                }
            }


            StepUpdate(token, "adding corrupt image list");
            var problemImageList = _projectManager.WorkingSet.Images.Values.Where(img => img.ProblemTags.Any()).ToList();
            if (problemImageList.Any())
            {
                pdf.AddParagraphTitle("Corrupt Images", false);
                // NumberOfRunTests maps a check headline to whether it ran. For example, three
                // entries with two true print "2 of 3 checks run:".
                var checkRun = _projectManager.NumberOfRunTests.Count(i => i.Value);
                var totalChecks = _projectManager.NumberOfRunTests.Count;
                pdf.AddStyledText($" {checkRun} of {totalChecks} checks run:", "Big");
                foreach (var kv in _projectManager.NumberOfRunTests)
                {
                    // Deconstructs the KeyValuePair into headline and run flag.
                    var (headline, included) = kv;
                    pdf.AddStyledText(included ? headline + " was run" : headline + " was NOT run", "List");
                }
                foreach (var problemImage in problemImageList)
                {

                    pdf.AddStyledText($" - {problemImage.NiceName} Pass {problemImage.LinePass}: {problemImage.ProblemTagsAsText}", "List");
                }
            }

            // Only the first line chart title passes true to AddParagraphTitle; all later ones
            // pass false.
            var firstCharts = true;
            StepUpdate(token, "adding line charts..");
            pdf.AddParagraph("Charts");
            foreach (var mission in _projectManager.WorkingSet.Missions)
            {
                foreach (var line in mission.Lines.Values)
                {
                    token.ThrowIfCancellationRequested();
                    var nImages = line.CapturePoints.Values.Count;
                    if (nImages < 2)
                        continue; // less than 2 points will fail in SolidFill and is boring to look at
                    pdf.AddParagraphTitle(line.Name ?? "", firstCharts);
                    firstCharts = false;
                    try
                    {
                        var pitch = new double[nImages];
                        var roll = new double[nImages];
                        var yaw = new double[nImages];
                        var altitude = new double[nImages];
                        var sunAngle = new double[nImages];
                        var groundSpeed = new double[nImages];
                        var xLabels = new string[nImages];
                        var expectedYaw = 0.0;
                        var expectedAltitude = 0.0;

                        // For lines with more than 20 points, every axisStep-th point gets a
                        // label. Example: 45 points give 45 / 20 + 1 = 3, labelling indexes 1, 4,
                        // 7 and so on (15 labels); lines under 20 points label every point.
                        var axisStep = nImages;
                        if (nImages > kMaxPointsTitlesInChart)
                            axisStep = nImages / kMaxPointsTitlesInChart + 1;

                        for (int i = 0; i < nImages; i++)
                        {
                            // Each capture point's first image supplies the logged position, sun
                            // angle and ground speed for that chart sample.
                            var cp = line.CapturePoints.Values.ElementAt(i);
                            var position = cp.Images.First().Value.LoggedImage.Position;

                            pitch[i] = position.Pitch;
                            roll[i] = position.Roll;
                            altitude[i] = Math.Round(StandardToUiUnitConverter.GetDistance(position.Altitude, altitudeDistanceUnit));

                            // The target track comes from the logged line info when present;
                            // otherwise it is the bearing from the first to the last trigger
                            // position on the line.
                            var targetYaw = 0.0;
                            if (line.LoggedLine.Info != null)
                                targetYaw = line.LoggedLine.Info.GroundTrackTarget;
                            else
                            {
                                Position start = line.CapturePoints.First().Value.TriggerPosition;
                                Position end = line.CapturePoints.Last().Value.TriggerPosition;
                                targetYaw = MathExtended.CalculateBearing(start, end);
                            }

                            var yawAngle = position.Yaw;
                            // Unwraps the yaw across the 0/360 boundary. For example, target 10
                            // and yaw 355 differ by 345, and since yaw is larger it becomes -5, so
                            // the chart stays near the target.
                            if (Math.Abs(yawAngle - targetYaw) > 180)
                                yawAngle = yawAngle < targetYaw ? yawAngle + 360 : yawAngle - 360; // bearing shifts in the transition
                            yaw[i] = yawAngle;

                            sunAngle[i] = cp.Images.First().Value.SunAngleData;

                            // The logged ground speed is read as knots, converted to metres per
                            // second, then to the selected speed unit and rounded.
                            var speed = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(cp.Images.First().Value.LoggedImage.GroundSpeed, SpeedUnit.Knots);
                            groundSpeed[i] = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(speed, speedUnit));

                            if (i % axisStep == 1)
                                xLabels[i] = $"{cp.Number}";
                            else if (nImages < kMaxPointsTitlesInChart)
                                xLabels[i] = $"{cp.Number}";
                            else
                                xLabels[i] = "";
                        }


                        // Pitch and roll are both charted around 0 with bounds -5 to 5 and a step
                        // of 2.5, all derived from this value.
                        var defaultYaw = 5.0; // actual yaw tolerance
                        if (line.LoggedLine.Info != null)
                        {
                            expectedYaw = line.LoggedLine.Info.GroundTrackTarget;
                            expectedAltitude = Math.Round(StandardToUiUnitConverter.GetDistance(line.LoggedLine.Info.AltitudeTarget, altitudeDistanceUnit));
                        }
                        else
                        {
                            Position start = line.CapturePoints.First().Value.TriggerPosition;
                            Position end = line.CapturePoints.Last().Value.TriggerPosition;
                            expectedYaw = MathExtended.CalculateBearing(start, end);
                            // Without line info, the expected altitude is the mean of this line's
                            // altitudes, which are already in the selected unit.
                            expectedAltitude = altitude.Average();
                        }

                        // Altitude bounds are expected ± 200 and the step is 100, both converted
                        // from the standard unit into the selected one and rounded.
                        var defaultAltitude = Math.Round(StandardToUiUnitConverter.GetDistance(200, altitudeDistanceUnit)); // Tolerance not available form engine so we are using
                        var midRange = Math.Round(StandardToUiUnitConverter.GetDistance(100, altitudeDistanceUnit));

                        pdf.AddChart("Pitch", pitch, xLabels, 0, -defaultYaw, defaultYaw, defaultYaw / 2, "Degrees");
                        pdf.AddChart("Roll", roll, xLabels, 0, -defaultYaw, defaultYaw, defaultYaw / 2, "Degrees");
                        // Yaw bounds are the expected track ± 10 degrees, rounded, with a step of
                        // 5.
                        pdf.AddChart("Yaw", yaw, xLabels, expectedYaw, Math.Round(expectedYaw - 10), Math.Round(expectedYaw + 10), 5, "Degrees");

                        pdf.AddChart("Altitude", altitude, xLabels, expectedAltitude, Math.Round(expectedAltitude - defaultAltitude), Math.Round(expectedAltitude + defaultAltitude), midRange, StandardToUiUnitConverter.GetDistanceUnitText(altitudeDistanceUnit));

                        var avgSunAngle = Math.Round(sunAngle.Average(), 1);
                        // Sun angle is charted around its own average, ±1 degree rounded to one
                        // decimal, with a step of 0.5.
                        pdf.AddChart("Sun Angle", sunAngle, xLabels, avgSunAngle, Math.Round(avgSunAngle - 1, 1), Math.Round(avgSunAngle + 1, 1), 0.5, "Degrees");

                        var avgSpeed = groundSpeed.Average();
                        // The speed chart is centred on the average speed, with bounds ± 20 m/s
                        // and a step of 10 m/s, each converted to the selected unit.
                        var defSpeed = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(20, speedUnit)); // no speed tolerance only reference lines so we are using 20 m/s
                        var breakLines = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(10, speedUnit)); // WE want a line each 10 meters per second

                        pdf.AddChart("Speed", groundSpeed, xLabels, avgSpeed, Math.Round(avgSpeed - defSpeed), Math.Round(avgSpeed + defSpeed), breakLines, StandardToUiUnitConverter.GetSpeedUnitText(speedUnit));

                        // Mean altitude minus expected altitude, both in the selected unit,
                        // converted back to metres before being shown in the statistics table.
                        var diffInMeter = StandardToUiUnitConverter.GetDistanceInMeter(altitude.Average() - expectedAltitude, altitudeDistanceUnit);

                        // Horizontal distance statistics exist only in the logged line info;
                        // otherwise a note explains that targets were estimated.
                        if (line.LoggedLine.Info != null)
                        {
                            var avgFlightDistance = StandardToUiUnitConverter.GetDistance(line.LoggedLine.Info.DistanceAvg, altitudeDistanceUnit);
                            var maxFlightDistance = StandardToUiUnitConverter.GetDistance(line.LoggedLine.Info.DistanceMax, altitudeDistanceUnit);
                            var stdFlightDistance = StandardToUiUnitConverter.GetDistance(line.LoggedLine.Info.DistanceStdev, altitudeDistanceUnit);
                            var diffFlightDistance = StandardToUiUnitConverter.GetDistance(diffInMeter, altitudeDistanceUnit);
                            var statHeadline = new[] { "Average Horizontal Distance From Line", "Maximum Horizontal Distance From Line", "Standard Deviation Of Horizontal Distance From Line", "Average Vertical Distance From Line" };
                            var distanceUnitText = StandardToUiUnitConverter.GetDistanceUnitText(altitudeDistanceUnit);
                            var statValues = new[] { $"{avgFlightDistance:F1} {distanceUnitText}", $"{maxFlightDistance:F1} {distanceUnitText}", $"{stdFlightDistance:F1} {distanceUnitText}", $"{diffFlightDistance:F1} {distanceUnitText}" };
                            pdf.Add2ColTable("Statistics", statHeadline, statValues);
                        }
                        else
                            pdf.AddTextLine("NOTE: No statistics available. Yaw target and altitude target is not available.\nAltitude target has been set to the average altitude of the line.");
                    }
                    catch (Exception ex)
                    {
                        // A failure in one line is logged and that line is skipped; anything
                        // already added for it stays, and later lines still get their charts.
                        Logger.LogError("PDFSummaryCreator: could not add line charts to " + line.Name);
                    }
                }
            }




            // CloseDocument finishes the file and returns the path that is then opened.
            var pdfPath = pdf.CloseDocument();
            Logger.LogDebug("PDFSummaryCreator: saved report pdf {0}", pdfPath);

            // reset the UI
            _mapViewModel.ZoomToProject();

            // Clears the thumbnails shown for the camera maps; layer visibility is restored in the
            // finally block.
            _mapLayersManager.HideAllImageThumbnails();

            // open the file
            RaiseProgressUpdateEvent("Opening pdf file..");
            Thread.Sleep(500);
            // UseShellExecute opens the PDF with whatever program the system associates with the
            // file type.
            Process.Start(new ProcessStartInfo(pdfPath) {UseShellExecute = true});

            // This call still checks the token, so a cancellation arriving now is caught after the
            // file was already opened.
            StepUpdate(token, "Done");
            Logger.LogDebug("PDFSummaryCreator: finished pdf creation");
        }
        catch (Exception ex)
        {
            // Errors and cancellations are only logged at debug level; callers learn that the run
            // ended only through the finished event.
            Logger.LogDebug("PDFSummaryCreator:" + ex.Message);
        }
        finally
        {
            // Restores layers and zoom, then raises the finished event, and only after that
            // restarts the viewport updates.
            _mapLayersManager.SetLayersVisibilities(currentMapLayersVisibility);
            _mapViewModel.ZoomToProject();
            RaiseFinishedEvent();

            _startUpdateViewport();
            Logger.LogDebug("PDFSummaryCreator: start updating the viewport");
        }
    }

    /// <summary>
    /// Selects the images whose corrected camera orientation equals this camera's Id and shows them
    /// as thumbnails. It waits 10 s for them to render, then saves the viewport under the camera's
    /// display name, so each camera map takes at least about 11 s.
    /// </summary>
    string CreateImagesMap(CameraConfiguration cameraConfiguration)
    {
        List<string> imageIds = new List<string>();
        foreach (var kv in _projectManager.WorkingSet.Images)
        {
            if (kv.Value.GetCorrectedCameraOrientation() == cameraConfiguration.Id)
            {
                imageIds.Add(kv.Value.UniqueID);
            }
        }

        string cameraName;
        if (_projectEventGroup.UsePhysicalCameraOrientation.Data)
            cameraName = cameraConfiguration.Name;
        else
            cameraName = GetGeographicalName(cameraConfiguration);

        // set the position point image thumbnails
        _mapViewModel.ShowImageThumbnails(imageIds, "PDF " + cameraName + " map", (uint)imageIds.Count);
        Thread.Sleep(10000);
        return SaveViewportPng(cameraName ?? "");
    }

    /// <summary>
    /// Mono cameras keep their own name; others get a compass letter for their position, N, W, C, E
    /// or S, and "?" otherwise. When several active cameras share the position and colour type, a
    /// 1-based index in Id order is appended; for example, the second of two front colour cameras
    /// becomes "N2".
    /// </summary>
    string GetGeographicalName(CameraConfiguration cameraConfiguration)
    {
        string cameraName = "";

        var sameCams = _projectManager.ActiveCameraSystemConfiguration.Cameras
            .Where(cam => cam.Position == cameraConfiguration.Position && cam.ColorType == cameraConfiguration.ColorType)
            .OrderBy(cam => cam.Id).ToList();

        if(cameraConfiguration.ColorType == CameraColor.Mono)
        {
            cameraName = cameraConfiguration.Name;
        } else
            cameraName = cameraConfiguration.Position switch
            {
                CameraPosition.Front => "N",
                CameraPosition.Left => "W",
                CameraPosition.Center => "C",
                CameraPosition.Right => "E",
                CameraPosition.Back => "S",
                _ => "?"
            };

        if (sameCams.Count() > 1)
        {
            var index = sameCams.IndexOf(cameraConfiguration);
            cameraName += $"{index+1}";
        }

        return cameraName;
    }

    /// <summary>
    /// Zooms the map to the comment and saves the snapshot as comment_&lt;id&gt;.png with the
    /// default redraw timing.
    /// </summary>
    string CreateGeoCommentMap(int commentId)
    {
        _mapViewModel.ZoomToGeoComment(commentId);
        return SaveViewportPng($"comment_{commentId}");
    }

    /// <summary>
    /// render the viewport as png within given seconds
    /// </summary>
    string SaveViewportPng(string name, int times = 5, int sleep = 250)
    {
        // Each round sleeps and then redraws, so the defaults wait 5 × 250 ms before the snapshot.
        // The PNG is written as <name>.png in the report cache folder and its path is returned.
        for (int i = 0; i < times; i++)
        {
            Thread.Sleep(sleep);
            _viewport.update();
        }

        var snapshot = _viewport.snapShot();
        var path = ((App)App.Current).ReportCacheFolder + @"\" + name + ".png";
        snapshot.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        return path;
    }

    /// <summary>
    /// The token is checked first, so a cancelled run throws before the progress text is raised or
    /// logged.
    /// </summary>
    void StepUpdate(CancellationToken token, string text)
    {
        token.ThrowIfCancellationRequested();
        RaiseProgressUpdateEvent(text);
        Logger.LogDebug("PDFSummaryCreator: " + text);
    }

    /// <summary>
    /// Assigns all five dependencies under the lock before setting _isInitialized. A later call
    /// replaces them for the next GenerateSummary run.
    /// </summary>
    public void Setup(Viewport2D viewport, MapLayersManager mapLayersManager, UiMapViewModel mapViewModel, Action startUpdateViewport, Action stopUpdatingViewport)
    {
        lock (this)
        {
            _mapLayersManager = mapLayersManager;
            _viewport = viewport;
            _mapViewModel = mapViewModel;
            _startUpdateViewport = startUpdateViewport;
            _stopUpdatingViewport = stopUpdatingViewport;
            _isInitialized = true;
        }
    }
}
