using iXProcess.Project;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.UiInfo.UiLineInfo
{
    /// <summary>
    /// Reduces data points based on pixel width constraints using dynamic point grouping.
    /// Example: If 40px is available and each point needs 5px, then 8 points (40/5) are shown.
    /// This ensures points remain visually distinguishable rather than cramming too many into the pixel space.
    /// </summary>
    internal class LinePointReducer
    {
        private List<ImageData>? _originalPoints;      // All original points (stored once for efficiency)
        private List<ImageData>? _groupedPoints;       // Represents one point per group
        private List<ImageData>? _filteredPoints;      // Represents points after range filtering
        private List<PointGroupInfo> _groupInfos;      // Maps reduced indexes to original point ranges
        private List<string>? _pointNames;             // Names for reduced points (single or ranges)
        private List<string>? _originalPointNames;     // Names for original points before reduction
        private double _plotPixelWidth;                // Plot width in pixels (scalable visualization space)
        private double _plotPointWidth;                // Width available per data point (default: 1 point per pixel)

        public int FilterRangeStartIndex = -1; // Start index of point filter (inclusive)
        public int FilterRangeEndIndex = -1;   // End index of point filter (inclusive)

        /// <summary>
        /// Initializes the reducer with original data points, pixel width, and default point width per data point
        /// </summary>
        /// <param name="originalPoints">Original data points list</param>
        /// <param name="pixelWidth">Available horizontal space in pixels</param>
        /// <param name="pointWidth">Pixels required per data point (default: 1 pixel per point)</param>
        public LinePointReducer(List<ImageData> originalPoints, double pixelWidth, double pointWidth = 1)
        {
            _plotPointWidth = pointWidth;
            Update(originalPoints, pixelWidth);
        }

        #region Accessors

        /// <summary>
        /// Gets original unreduced data list
        /// </summary>
        public List<ImageData>? OriginalPoints => _originalPoints; // Returns original data list which can be used to update the reducer

        /// <summary>
        /// Gets grouped data for chart display (reduced points)
        /// </summary>
        public List<ImageData>? GroupedPoints => _groupedPoints;

        /// <summary>
        /// Gets information about which original points are grouped into each reduced point
        /// </summary>
        public List<PointGroupInfo> PointGroupInfos => _groupInfos;

        /// <summary>
        /// Gets names/labels for original unreduced points
        /// </summary>
        public List<string>? OriginalPointNames => _originalPointNames;

        /// <summary>
        /// Gets names/labels for reduced points (single names or ranges like "Points 1-5")
        /// </summary>
        public List<string>? PointNames => (_groupedPoints!.Count < _originalPoints!.Count || FilterRangeStartIndex >= 0) ? _pointNames : _originalPointNames;

        /// <summary>
        /// Gets points after applying range filter (null if no filter is applied)
        /// </summary>
        public List<ImageData>? FilteredPoints => _filteredPoints;

        /// <summary>
        /// Gets current plot pixel width constraint
        /// </summary>
        public double PlotPixelWidth => _plotPixelWidth;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets original data points for a specific point group
        /// </summary>
        /// <param name="reducedIndex">Reduced group index (0 to GroupInfos.Count-1)</param>
        /// <returns>List of original ImageData points in this group</returns>
        public List<ImageData>? GetOriginalDataForGroup(int reducedIndex)
        {
            if (reducedIndex < 0 || reducedIndex >= _groupInfos?.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(reducedIndex));
            }

            var group = _groupInfos[reducedIndex];
            // Group start and end are indexes into the list the groups were built from, which is
            // the filtered list while a filter is active, so they are shifted by the filter start
            // before the range is taken from the unfiltered list.
            return _originalPoints?.GetRange(group.StartIndex + GetSourceOffset(), group.EndIndex - group.StartIndex + 1);
        }

        /// <summary>
        /// Gets point group information for a specific point (reduced or original)
        /// </summary>
        /// <param name="index">Point index (reduced or original depending on indexIsOriginal flag)</param>
        /// <param name="indexIsOriginal">True if index is an original point index, false if reduced index</param>
        /// <returns>PointGroupInfo containing mapping and selection status, null if out of range</returns>
        public PointGroupInfo GetPointGroupInfo(int index, bool indexIsOriginal)
        {
            if (indexIsOriginal)
            {
                // An original index outside the list throws here rather than returning null.
                index = GetReducedIndex(index);
            }

            if (index < 0 || index >= _groupInfos?.Count)
            {
                return null;
            }

            return _groupInfos[index];
        }

        /// <summary>
        /// Gets all currently selected point groups
        /// </summary>
        /// <returns>List of PointGroupInfo objects that are selected</returns>
        public List<PointGroupInfo> GetSelectedPointGroupInfos()
        {
            // The result is a new list, but its items are the same group objects held by the
            // reducer.
            return _groupInfos.Where(obj => obj.IsSelected).ToList();
        }

        /// <summary>
        /// Gets the display name for a specific point group
        /// </summary>
        /// <param name="reducedIndex">Reduced group index</param>
        /// <returns>Display name like "Points 1-5" or single point name</returns>
        public string GetPointGroupName(int reducedIndex)
        {
            if (reducedIndex < 0 || reducedIndex >= _groupInfos?.Count)
            {
                // Returns an empty name for an out-of-range index instead of throwing, unlike
                // GetOriginalDataForGroup.
                return "";
            }

            return GetPointGroupInfo(reducedIndex, false).Name;
        }

        /// <summary>
        /// Converts original point index to reduced group index
        /// </summary>
        /// <param name="originalIndex">Original point index</param>
        /// <returns>Reduced group index that contains this original point</returns>
        public int GetReducedIndex(int originalIndex)
        {
            if (originalIndex < 0 || originalIndex >= _originalPoints!.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(originalIndex), $"originalIndex must be between 0 and {_originalPoints.Count - 1}");
            }

            // Linear scan over the groups. Groups are contiguous and in order, so the first match
            // is the only one.
            for (int i = 0; i < _groupInfos!.Count; i++)
            {
                var group = _groupInfos[i];
                if (originalIndex >= group.StartIndex && originalIndex <= group.EndIndex)
                {
                    return i;
                }
            }

            // Should not happen in normal usage
            Logger.LogWarning($"GetReducedIndex: Original index {originalIndex} does not belong to any reduced group.");
            // Falls back to the first group instead of throwing, so callers always get a valid
            // index while any group exists.
            return 0;
        }

        /// <summary>
        /// Updates the reducer with new original data and pixel width, then rebuilds grouping
        /// </summary>
        /// <param name="originalPoints">New original data points list</param>
        /// <param name="pixelWidth">New available pixel width</param>
        public bool Update(List<ImageData>? originalPoints, double pixelWidth)
        {
            if (originalPoints == null)
            {
                // Null data leaves the previous state unchanged, including any active filter.
                return false;
            }

            _originalPoints = originalPoints;
            // An active filter keeps its range and takes its points from the new data.
            if (_filteredPoints != null && _filteredPoints.Any())
            {
                _filteredPoints = _originalPoints
                .Skip(FilterRangeStartIndex)
                .Take(FilterRangeEndIndex - FilterRangeStartIndex + 1)
                .ToList();
            }
            // New lists replace the old ones, so lists handed out earlier keep their previous
            // contents, and point names are rebuilt for the new data.
            _groupedPoints = new();
            _groupInfos = new();
            _pointNames = new();
            _originalPointNames = new();

            Rebuild(pixelWidth);
            return true;
        }

        /// <summary>
        /// Updates pixel width and rebuilds point groups without changing original data
        /// </summary>
        /// <param name="pixelWidth">New available pixel width</param>
        public void UpdatePixelWidth(double pixelWidth, double pointWidth = 1)
        {
            // Only the width is applied; the pointWidth argument is ignored and the width from the
            // constructor stays in force.
            Rebuild(pixelWidth);
        }

        /// <summary>
        /// Updates selection states of all point groups based on original data selection flags
        /// Called after reduction to recompute which groups contain selected original points
        /// </summary>
        public void UpdateSelectionStates()
        {
            int offset = GetSourceOffset();
            foreach (var group in _groupInfos!)
            {
                // Check if any original point in this group is selected
                group.IsSelected = _originalPoints!
                    .Skip(group.StartIndex + offset)
                    .Take(group.EndIndex - group.StartIndex + 1)
                    .Any(img => img.IsSelected);
            }
        }

        /// <summary>
        /// Filters visible points to a specific range within the original data before reducing
        /// Useful for zooming into specific data regions after reduction
        /// </summary>
        /// <param name="startIndex">Start index of point filter (inclusive)</param>
        /// <param name="endIndex">End index of point filter (inclusive)</param>
        public void SetPointRangeFilter(int startIndex, int endIndex)
        {
            FilterRangeStartIndex = startIndex;
            FilterRangeEndIndex = endIndex;

            // The filter indexes are stored before they are checked, so a rejected range still
            // changes FilterRangeStartIndex and the PointNames choice, although nothing is
            // rebuilt.
            if (startIndex < 0 || endIndex >= _originalPoints!.Count || startIndex > endIndex)
            {
                Logger.LogDebug($"LinePointReducer: Invalid start or end index!");
                return;
            }

            // A range that covers every point is stored as an empty filtered list rather than a
            // copy.
            if (endIndex - startIndex + 1 >= _originalPoints.Count)
            {
                _filteredPoints?.Clear();
            }
            else
            {
                _filteredPoints = _originalPoints
                .Skip(startIndex)
                .Take(endIndex - startIndex + 1)
                .ToList();
            }

            // Rebuilds with the last accepted width, so the filter must be set after a successful
            // rebuild has stored a positive width.
            Rebuild(_plotPixelWidth);
        }

        /// <summary>
        /// Clears any applied point range filter, restoring full original data
        /// </summary>
        public void ClearPointRangeFilter()
        {
            FilterRangeStartIndex = -1;
            FilterRangeEndIndex = -1;

            if (_filteredPoints != null && _filteredPoints.Any())
            {
                _filteredPoints!.Clear();
            }

            Rebuild(_plotPixelWidth);
        }

        /// <summary>
        /// Gets list of selection states for all point groups
        /// </summary>
        /// <returns>Array of boolean values representing selected status for each point</returns>
        public bool[] GetGroupSelectionStates()
        {
            int count = _groupInfos!.Count;
            var selectedInfos = new bool[count];

            for (int i = 0; i < count; i++)
            {
                selectedInfos[i] = _groupInfos[i].IsSelected;
            }

            return selectedInfos;
        }

        public bool HasReducedPoints { get; private set; }

        #endregion

        #region Private Grouping Logic

        /// <summary>
        /// Gets the position of the active source list within the original data
        /// </summary>
        private int GetSourceOffset()
        {
            return _filteredPoints != null && _filteredPoints.Any() ? FilterRangeStartIndex : 0;
        }

        /// <summary>
        /// Rebuilds point groups based on current plot width and original/filtered data
        /// Main reduction algorithm that represents each group of adjacent points by its first point
        /// </summary>
        /// <param name="pixelWidth">Current available pixel width for plotting</param>
        private void Rebuild(double pixelWidth)
        {
            // A width or point width of zero or less leaves every list and the stored width as
            // they were.
            if (pixelWidth <= 0 || _plotPointWidth <= 0)
            {
                return;
            }

            _plotPixelWidth = pixelWidth;

            // Preserve original point names if not already stored BEFORE any processing
            if (!_originalPointNames.Any())
            {
                for (int i = 0; i < _originalPoints!.Count; i++)
                {
                    var name = $"Point {i + 1}";
                    _originalPointNames.Add(name);
                }
            }

            // Calculate maximum points that fit within pixel width (ensuring at least 1 point shown)
            int maxPointsInGroup = (int)Math.Floor(pixelWidth / _plotPointWidth);

            // Keeps at least one slot, so a width narrower than one point gives a single group
            // holding everything.
            maxPointsInGroup = Math.Max(1, maxPointsInGroup);

            // Determine active data source (filtered or original)
            var sourceData = _filteredPoints != null && _filteredPoints.Any() ? _filteredPoints : _originalPoints;

            // Calculate offset for point names when filtering is active
            int nameOffset = FilterRangeStartIndex != -1 ? FilterRangeStartIndex : 0;

            // Calculate if reduction is needed (source data exceeds available width)
            int originalCount = sourceData!.Count;

            if (originalCount <= maxPointsInGroup)
            {
                // No reduction needed - use the source points as they are
                _groupedPoints!.Clear();
                _pointNames!.Clear();
                _groupInfos!.Clear();

                for (int i = 0; i < originalCount; i++)
                {
                    _groupedPoints!.Add(sourceData[i]);
                    var name = $"Point {i + 1 + nameOffset}";
                    _pointNames!.Add(name);
                    // With no reduction every group holds exactly one point, so its start and end
                    // are the same index.
                    _groupInfos!.Add(new PointGroupInfo(i, i, i, name));
                }

                HasReducedPoints = false;
                UpdateSelectionStates();
                return;
            }

            // Calculate group size based on available width vs point width ratio (accounts for multiple points per pixel)
            int pointsPerGroup = (int)Math.Ceiling(originalCount / (double)maxPointsInGroup);

            _groupedPoints!.Clear();
            _pointNames!.Clear();
            _groupInfos!.Clear();

            // Represent each group by its first point and record the group's range
            for (int startIndex = 0; startIndex < originalCount; startIndex += pointsPerGroup)
            {
                int actualStart = startIndex;
                // The last group may be shorter than the others; clamping keeps its end on the
                // final point.
                int actualEnd = Math.Min(startIndex + pointsPerGroup - 1, originalCount - 1);

                // The group is drawn as its first point only; the other points in it are not
                // averaged or merged in.
                var groupedImage = sourceData![actualStart];
                _groupedPoints!.Add(groupedImage);

                // Labels are 1-based and shifted by the filter start, so a zoomed view still shows
                // positions in the full line. Example: with the filter starting at 100, local
                // index 0 becomes "Point 101".
                string pointRangeName = $"Points {actualStart + 1 + nameOffset} – {actualEnd + 1 + nameOffset}";
                _pointNames!.Add(pointRangeName);

                _groupInfos!.Add(new PointGroupInfo(actualStart, actualStart, actualEnd, pointRangeName));
            }

            HasReducedPoints = true;

            // Update group states to reflect underlying original data selections
            UpdateSelectionStates();
        }

        #endregion
    }
}
