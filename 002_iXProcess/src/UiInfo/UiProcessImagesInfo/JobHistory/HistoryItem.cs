/*
 * Wraps one stored ProcessJob as a job-history entry and turns job and recipe fields into
 * ready-made label strings. The constructor builds one ImageItem per stored image. ToString
 * stitches the same labels into an indented plain-text report. Lookup tables turn enum values into
 * display text. A value missing from a table yields the label with nothing after it.
 */
using System.Collections.ObjectModel;
using System.Text;
using Caliburn.Micro;
using iXProcess.Project;
using iXProcess.Utils;
using static iXProcess.Utils.ProcessRecipe;
using P1License;
using P1WindowsFoundation.UiCommon;


namespace iXProcess.UiInfo.UiProcessImagesInfo.JobHistory
{
    internal class HistoryItem : PropertyChangedBase
    {
        public ObservableCollection<ImageItem> ImageJobs { get; set; } = new();
        /// <summary>
        /// Only the two forced RGB depths have display text here.
        /// </summary>
        public readonly Dictionary<ColorDepth, string> _colorDepthTable = new()
        {
            { ColorDepth.ForceRGB48, "16-bit" },
            { ColorDepth.ForceRGB24, "8-bit"}
        };
        /// <summary>
        /// Holds only LocalSequential; ExecutionOption handles every other option without this
        /// table.
        /// </summary>
        private readonly Dictionary<ProcessExecutionOption, string> _processExecutionTable = new()
        {
            { ProcessExecutionOption.LocalSequential, "Local, Sequential" },
        };

        private readonly Dictionary<TileSize, string> _tileSizeTable = new()
        {
            { TileSize.NoTiling, "No Tiling" },
            { TileSize.Tile256, "256" },
            { TileSize.Tile512, "512" },
            { TileSize.Tile1024, "1024" },
            { TileSize.Tile2048, "2048" }
        };

        /// <summary>
        /// Each image gets the recipe's IIQ flag and whether the triple-head config is three- or
        /// four-band, so every ImageItem of one job shares those two values.
        /// </summary>
        public HistoryItem(ProcessJob processJob, ProjectManager projectManager)
        {
            ProcessJob = processJob;
            foreach (var imageJob in ProcessJob.StoredImages)
            {
                ImageJobs.Add(new ImageItem(imageJob, projectManager, ProcessJob.Recipe.ProcessIIQ,
                    ProcessJob.Recipe.TripleHeadConfig.FourBand || ProcessJob.Recipe.TripleHeadConfig.ThreeBand));
            }
        }

        public ProcessJob ProcessJob { get; set; }

        public string Name => ProcessJob.Name;
        public string ProcessType => $"{(ProcessJob.Recipe.ProcessIIQ ? "Process IIQ" : "Export List")}";
        /// <summary>
        /// Counts images flagged with an error message against all stored images, e.g. 2 flagged of
        /// 10 gives '2 out of 10 images have issues'.
        /// </summary>
        public string Summary => $"{ProcessJob.StoredImages.Count(i => i.HasErrorMessage)} out of {ProcessJob.StoredImages.Count} images have issues";
        public string State => $"State: {ProcessJob.State}";
        /// <summary>
        /// Remove(0, 6) drops the first six characters of the stored duration text; text shorter
        /// than six characters makes Remove throw ArgumentOutOfRangeException.
        /// </summary>
        public string Duration => "Duration: " + ProcessJob.Duration.Remove(0, 6);
        /// <summary>
        /// Created is not nullable, unlike Started and Ended, and is labelled as UTC.
        /// </summary>
        public string Created => "Created: " + ProcessJob.Created.ToString("dd/MM/yyyy HH:mm:ss") + " (UTC)";
        /// <summary>
        /// A job without an end time shows an empty "Ended: " label.
        /// </summary>
        public string Ended => "Ended: " + ProcessJob.Ended?.ToString("dd/MM/yyyy HH:mm:ss");
        public string LongError => "Long error message: " + ProcessJob.ErrorStateMessageLong;
        public string ShortError => "Short error message: " + ProcessJob.ErrorStateMessageShort;

        /// <summary>
        /// Same rule as Ended: a job that never started shows an empty label.
        /// </summary>
        public string Started => "Started: " + ProcessJob.Started?.ToString("dd/MM/yyyy HH:mm:ss");

        public string RecipeName => "Process name: " + ProcessJob.Recipe.Name;

        public string DestinationRootDirectory =>
            "Destination directory: \"" + ProcessJob.Recipe.DestinationRootDirectory + "\"";

        /// <summary>
        /// FirstOrDefault returns a default pair when the depth is not in the table, so its null
        /// Value concatenates to just 'Color depth: '.
        /// </summary>
        public string OutputColorDepth =>
            "Color depth: " + _colorDepthTable.FirstOrDefault(k => k.Key == ProcessJob.Recipe.OutputColorDepth).Value;

        public string OutputFileType => $"File type: {ProcessJob.Recipe.OutputFileType}";

        public string OutputTileSize => "Tile Size: " + _tileSizeTable.FirstOrDefault(s => s.Key == ProcessJob.Recipe.OutputTileSize).Value;

        public string OutputRotation => $"Rotation: {ProcessJob.Recipe.OutputRotation}";

        public string ExecutionOption
        {
            get
            {
                string executionType = "";
                // Any option other than LocalSequential is shown as 'Local, Pipelined', whatever
                // its actual value.
                if (ProcessJob.Recipe.ExecutionOption == ProcessExecutionOption.LocalSequential)
                {
                    executionType = "Execution type: " + _processExecutionTable
                        .FirstOrDefault(e => e.Key == ProcessJob.Recipe.ExecutionOption).Value;
                }
                else
                {
                    executionType = "Execution type: " + "Local, Pipelined";
                }
                return executionType;
            }
        }

        public string OverwriteExistingOutputFiles => $"Overwrite files: {ProcessJob.Recipe.OverwriteExistingOutputFiles}";

        public string SingleHeadConfig => "Single head camera: " + ProcessJob.Recipe.SingleHeadConfig.ToString();

        public string DualHeadConfig => "Dual head camera: " + ProcessJob.Recipe.DualHeadConfig.ToString();

        public string TripleHeadConfig => "Triple head camera: " + ProcessJob.Recipe.TripleHeadConfig.ToString();
        /// <summary>
        /// Empty when compensation is off; ToString relies on that empty string to skip the
        /// pressure line.
        /// </summary>
        public string PressureCompensation =>
            ProcessJob.Recipe.PressureCompensation ? $"Pressure value: {ProcessJob.Recipe.PressureValue}" : "";

        public string UseLevelling => $"Use levelling: {ProcessJob.Recipe.UseLevelling}";

        public string IncludeUniqueId => $"Include unique Id: {ProcessJob.Recipe.IncludeUniqueId}";
        /// <summary>
        /// Any non-null short message counts as an error, even an empty one.
        /// </summary>
        public bool HasError => ProcessJob.ErrorStateMessageShort != null;

        public bool ProcessIIQ => ProcessJob.Recipe.ProcessIIQ;

        /// <summary>
        /// Builds a report indented by two spaces, with recipe details at four spaces that differ
        /// by job type: IIQ jobs list output and camera settings, other jobs list the levelling and
        /// unique-id flags.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append($"{Name}:");
            builder.AppendLine();
            builder.AppendLine($"  {Summary}");
            builder.AppendLine($"  {ProcessType}");
            builder.AppendLine($"  {State}");
            builder.AppendLine($"  {Duration}");
            builder.AppendLine($"  {Started}");
            builder.AppendLine($"  {Ended}");
            builder.AppendLine($"  {LongError}");
            builder.AppendLine($"  {ShortError}");
            builder.AppendLine($"  {RecipeName}:");
            if (ProcessJob.Recipe.ProcessIIQ)
            {
                builder.AppendLine($"    {DestinationRootDirectory}");
                builder.AppendLine($"    {OutputColorDepth}");
                builder.AppendLine($"    {OutputFileType}");
                builder.AppendLine($"    {ExecutionOption}");
                builder.AppendLine($"    {OutputTileSize}");
                builder.AppendLine($"    {OutputRotation}");
                builder.AppendLine($"    {OverwriteExistingOutputFiles}");
                builder.AppendLine($"    {SingleHeadConfig}");
                builder.AppendLine($"    {DualHeadConfig}");
                builder.AppendLine($"    {TripleHeadConfig}");
                if (PressureCompensation != "")
                {
                    builder.AppendLine($"    {PressureCompensation}");
                }
            }
            else
            {
                builder.AppendLine($"    {UseLevelling}");
                builder.AppendLine($"    {IncludeUniqueId}");
            }

            builder.AppendLine("  Images:");
            foreach (var item in ImageJobs)
            {
                builder.AppendLine($"    {item.Name}");
                // The calibration line depends on the single-head config's CorrectedRGB flag,
                // checked for every image whichever head config the job used.
                if (ProcessJob.Recipe.SingleHeadConfig.CorrectedRGB)
                {
                    builder.AppendLine($"    {item.Calibration}");
                }

                builder.AppendLine($"    {item.ConvertConfig}");
                builder.AppendLine($"    {item.Paths}");
                builder.AppendLine($"    {item.Error}");
                builder.AppendLine($"    {item.Warning}");
            }

            return builder.ToString();
        }
    }
}
