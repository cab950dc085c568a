using System.IO;
using System.Globalization;
using System.Text;
using ObvoNo.Model.Readers;

namespace ObvoNo.Model.Validators
{
    /// <summary>
    /// The result of analyzing a property's values against a trained profile.
    /// </summary>
    /// see UnimodalDataProfileAnalyzer
    public class DataEvaluationResult
    {
        /// <summary>The property name that was evaluated.</summary>
        public string Property { get; set; }

        /// <summary>
        /// Normalized match score in [0,1].
        /// High = close to the learned profile, low = far from it; an outlier scores 0.
        /// </summary>
        public double Score { get; set; }

        /// <summary>Whether any value was flagged as an outlier.</summary>
        public bool IsOutlier { get; set; }

        /// <summary>
        /// Whether the data is multimodal (more than one peak in its distribution).
        /// </summary>
        public bool IsMultimodal { get; set; }

        /// <summary>Fuzzy classification of the score (Low/Medium/High).</summary>
        public DataProfileFuzzyMatch FuzzyMatch { get; set; }

        /// <summary>Human-readable description of the fuzzy match.</summary>
        public string MatchDescription { get; set; }

        /// <summary>Membership degree in [0,1] for the fuzzy match.</summary>
        public double Membership { get; set; }
    }

    /// <summary>
    /// Holds one profile analyzer per CaptureInfo property, trained from captures or loaded from a
    /// CSV saved by SaveAnalyzerDataToCsv.
    /// </summary>
    public class DataProfileAnalyzers
    {
        /// <summary>
        /// A map from property name to its trained data profile analyzer.
        /// </summary>
        public Dictionary<string, UnimodalDataProfileAnalyzer> DataAnalyzers;

        /// <summary>
        /// Each name must match a public CaptureInfo property exactly, because values are read by
        /// reflection and an unknown name makes collection fail.
        /// </summary>
        private readonly string[] _capInfoPropertyNames = ["Pitch", "Roll", "Yaw", "FovWidthDegree", "FovHeightDegree", "FovDiagonalDegree", "ShutterSpeed", "VerticalSpeed", "GroundSpeed", "Aperture"];

        public DataProfileAnalyzers()
        {
            DataAnalyzers = [];
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that was never trained or loaded.
        /// </summary>
        public UnimodalDataProfileAnalyzer GetAnalyzer(string name)
        {
            return DataAnalyzers[name];
        }

        /// <summary>
        /// Builds and trains one analyzer per capture info property from a list of <see cref="CaptureInfo"/>.
        /// </summary>
        /// <param name="capInfos">The capture info objects containing the data to analyze.</param>
        public void CreateAndTrainAnalyzers(List<CaptureInfo> capInfos)
        {
            // Collect values for each property across all capture infos, then build analyzers keyed by property name
            var propertyValues = DataProfileMapUtils.CollectPropertyValues(capInfos, _capInfoPropertyNames);
            // Replaces any previously trained or loaded analyzers rather than merging with them.
            DataAnalyzers = DataProfileMapUtils.BuildDataAnalyzers(propertyValues);

            foreach (var key in propertyValues.Keys)
            {
                var values = propertyValues[key];
                // The analyzer's name is set from the key during Learn, which is what the CSV
                // export writes.
                DataAnalyzers[key].Learn(key, values.Cast<object>());
            }
        }

        /// <summary>
        /// Evaluates a set of capture infos against the trained per-property analyzers and
        /// returns a list of <see cref="DataEvaluationResult"/> objects.
        /// </summary>
        /// <param name="captureInfos">The capture info objects to evaluate.</param>
        /// <returns>
        /// A list of <see cref="DataEvaluationResult"/> objects, one for each property that
        /// has a trained analyzer. Each entry describes the property name, anomaly score,
        /// outlier/multimodal flags, fuzzy match classification and human-readable description.
        /// Returns an empty list if there are no analyzers.
        /// </returns>
        public List<DataEvaluationResult> EvaluatePropertyData(List<CaptureInfo> captureInfos)
        {
            // With no analyzers there is nothing to compare against, so an empty list is returned
            // instead of scoring.
            if (DataAnalyzers == null || !DataAnalyzers.Any())
                return new List<DataEvaluationResult>();

            var results = new List<DataEvaluationResult>();

            foreach (var kvp in DataAnalyzers)
            {
                var analyzer = kvp.Value;
                // Returns an empty list when captureInfos is empty or the property does not exist,
                // and that empty list is what gets evaluated.
                var values = DataProfileMapUtils.GetPropertyValues(captureInfos, kvp.Key);

                (double score, bool isOutlier, bool isMultimodal) = analyzer.Evaluate(values);

                // A new fuzzy evaluator is created per property, and the score, outlier flag and
                // match are combined into one result entry.
                var evaluator = new DataProfileFuzzyEvaluator();
                var match = evaluator.DetermineMatch(score);
                var membership = evaluator.GetMembership(match, score, isOutlier);
                var description = evaluator.GetMatchDescription(match);

                var result = new DataEvaluationResult
                {
                    Property = kvp.Key,
                    Score = score,
                    IsOutlier = isOutlier,
                    IsMultimodal = isMultimodal,
                    FuzzyMatch = match,
                    MatchDescription = description,
                    Membership = membership
                };

                results.Add(result);
            }

            return results;
        }

        public void SaveAnalyzerDataToCsv(string filePath)
        {
            StringBuilder csv = new StringBuilder();
            csv.AppendLine("Name,SampleCount,ModeCount,Min,Max,Mean,StdDev,Threshold");
            foreach (var kvp in DataAnalyzers)
            {
                var analyzer = kvp.Value;
                // Invariant formatting keeps '.' as the decimal separator so the file reloads
                // under any culture. The name is quoted but not escaped, so a name containing a
                // comma or quote breaks the row.
                csv.AppendLine(FormattableString.Invariant($"\"{analyzer.Name}\",{analyzer.SampleCount},{analyzer.ModeCount},{analyzer.Min},{analyzer.Max},{analyzer.Mean},{analyzer.StdDev},{analyzer.Threshold}"));
            }
            File.WriteAllText(filePath, csv.ToString());
        }

        /// <summary>
        /// Merges into the existing map. Rows update analyzers with the same name and add new ones,
        /// and nothing is removed.
        /// </summary>
        public void LoadAnalyzerDataFromCsv(string csvPath)
        {
            if (DataAnalyzers == null)
                DataAnalyzers = [];

            // An unusable path is ignored without error and the current analyzers stay as they
            // are.
            if (!IsValidCsvPath(csvPath))
                return;

            var lines = File.ReadAllLines(csvPath);
            // Row 0 is the header written by SaveAnalyzerDataToCsv.
            for (int i = 1; i < lines.Length; i++) // skip header
            {
                var line = lines[i].Trim();
                if (string.IsNullOrWhiteSpace(line)) continue;

                // A plain split on ',' matches the save format only while names contain no commas.
                // Rows with fewer than 8 fields are skipped, but a malformed number throws.
                var fields = line.Split(',');
                if (fields.Length >= 8)
                {
                    string name = fields[0].Trim('"');
                    long sampleCount = long.Parse(fields[1], CultureInfo.InvariantCulture);
                    int modeCount = int.Parse(fields[2], CultureInfo.InvariantCulture);
                    double min = double.Parse(fields[3], CultureInfo.InvariantCulture);
                    double max = double.Parse(fields[4], CultureInfo.InvariantCulture);
                    double mean = double.Parse(fields[5], CultureInfo.InvariantCulture);
                    double stdDev = double.Parse(fields[6], CultureInfo.InvariantCulture);
                    double threshold = double.Parse(fields[7], CultureInfo.InvariantCulture);
                    UnimodalDataProfileAnalyzer analyzer = null;
                    if (DataAnalyzers.ContainsKey(name))
                    {
                        analyzer = DataAnalyzers[name];
                    }
                    else
                    {
                        // The bucket count of 10 matches the one used by BuildDataAnalyzers, so
                        // loaded and trained analyzers are built alike.
                        analyzer = new UnimodalDataProfileAnalyzer(10);
                        DataAnalyzers[name] = analyzer;
                    }

                    analyzer.Name = name;
                    analyzer.SampleCount = sampleCount;
                    analyzer.ModeCount = modeCount;
                    analyzer.Min = min;
                    analyzer.Max = max;
                    analyzer.Mean = mean;
                    analyzer.StdDev = stdDev;
                    analyzer.Threshold = threshold;
                }
            }
        }

        /// <summary>
        /// Accepts only an existing file with a ".csv" extension (any case) that can be opened for
        /// reading.
        /// </summary>
        private static bool IsValidCsvPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            if (!File.Exists(path))
                return false;

            if (Path.GetExtension(path).ToLowerInvariant() != ".csv")
                return false;

            try
            {
                // Opening and disposing right away checks only that the file is readable right
                // now; it can still change before it is read.
                using var _ = File.OpenRead(path);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
