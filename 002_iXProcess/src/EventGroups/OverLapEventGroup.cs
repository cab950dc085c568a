/*
 * Groups the named data and trigger events behind the overlap and side-lap screens. It covers
 * tolerance values, show, hide and approve actions, and list filters. Each member is built with
 * its name and starting value when the group is created. Code elsewhere reads and sets these
 * objects instead of keeping its own copies of the state.
 */
using System.Collections.Generic;
using DalveRix.DataEvents;
using iXProcess.Project;

#nullable enable

namespace iXProcess.EventGroups
{
    internal class OverlapEventGroup
    {
        /// <summary>
        /// Nadir tolerances start at 60 and oblique ones at 40, for both overlap and side-lap.
        /// </summary>
        public TriggerEvent  ResetTolerances { get; set; } = new("ResetTolerances");
        public DataEvent<int> OverlapNadirTolerance { get; set; } = new("OverlapNadirTolerance", 60);
        public DataEvent<int> OverlapObliqueTolerance { get; set; } = new("OverlapObliqueTolerance", 40);
        public DataEvent<int> SidelapNadirTolerance { get; set; } = new("SidelapNadirTolerance", 60);
        public DataEvent<int> SidelapObliqueTolerance { get; set; } = new("SidelapObliqueTolerance", 40);

        /// <summary>
        /// This has no initializer, so it holds null until something assigns it.
        /// </summary>
        public DataEvent<bool> IsOverlapsLoaded { get; set; }
        public TriggerEvent UpdateSuspiciousOverlaps { get; set; } = new("UpdateSuspiciousOverlaps");
        public TriggerEvent ShowAllOverlapsFromList { get; set; } = new("ShowAllOverlapsFromList");
        public TriggerEvent HideAllOverlaps { get; set; } = new("HideAllOverlaps");
        public DataEvent<bool> ShowOnlyOverlapPolygon { get; set; } = new("ShowOnlyOverlapPolygon", false);

        /// <summary>
        /// The approve-all request and the in-progress flag are two separate events, and both start
        /// false.
        /// </summary>
        public DataEvent<bool> ApproveAllOverlapsInList { get; set; } = new("ApproveAllOverlapsInList", false);
        public DataEvent<bool> ApproveOverlapsInProgress { get; set; } = new("ApproveOverlapsInProgress", false);

        public TriggerEvent OverlapApprovedChanged { get; set; } = new("OverlapApprovedChanged");

        /// <summary>
        /// This is registered as "ApplyOverlapsSelection", not under the property's own name.
        /// </summary>
        public TriggerEvent ApplySelection { get; set; } = new ("ApplyOverlapsSelection");

        public DataEvent<bool> OverlapAllCamerasFilter { get; set; } = new("OverlapAllCamerasFilter", false);

        /// <summary>
        /// The filter starts at BelowTolerance and is built with NoOverlap, BelowTolerance and
        /// Approved passed as its list of values.
        /// </summary>
        public DataEvent<OverlapStatus> OverlapStatusFilter { get; set; } =
            new("OverlapStatusFilter",
               OverlapStatus.BelowTolerance,
               new List<OverlapStatus>{
                      OverlapStatus.NoOverlap, OverlapStatus.BelowTolerance, OverlapStatus.Approved});

        /// <summary>
        /// Like IsOverlapsLoaded, this has no initializer and holds null until assigned.
        /// </summary>
        public DataEvent<string> OverlapLineFilter { get; set; }

        /// <summary>
        /// Built with "Overlap" as its starting value and the three strings "Overlap", "Side-lap"
        /// and "Both" passed as its list.
        /// </summary>
        public DataEvent<string> OverlapTypeFilter { get; set; } =
            new("OverlapTypeFilter", "Overlap", new List<string>() { "Overlap", "Side-lap", "Both" });

        public DataEvent<bool> OverlapMarkedForExportFilter { get; set; } = new("OverlapMarkedForExportFilter", false);

        public DataEvent<bool> OverlapOnlyUnapprovedFilter { get; set; } = new("OverlapOnlyUnapprovedFilter", false);
        
    }
}
