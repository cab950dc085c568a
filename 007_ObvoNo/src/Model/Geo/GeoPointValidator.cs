/*
 * Checks a list of GeoPoints for consistency and returns true when any problem is found. The
 * checks run one after another: unique event ids, image ids and indices; indices without gaps;
 * positive timestamps; timestamps that never decrease in index order; and no equal timestamps on
 * neighbours with different event ids. Every check runs even after a failure, and messages collect
 * in a static list that is shared across calls and cleared at each start.
 */
using DalveRix.Logging;
using ObvoNo.Model.Readers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoNo.Model.Geo {
    public static class GeoPointValidator {
        /// <summary>
        /// Messages are written to the logger only when this is true.
        /// </summary>
        private static bool _debugLoggingEnabled = false;
        private static List<string> _logMessages = new List<string>();
        private static bool _issuesFound = false;

        // true if issues discovered
        public static bool CheckValidity(List<GeoPoint> list) {
            // Both shared fields are reset first, so results from an earlier call do not carry
            // into this one.
            _issuesFound = false;
            _logMessages.Clear();

            // A null or empty list counts as an issue and returns before any other check.
            if (list == null || list.Count == 0) {
                AddLogMessage("GeoPoint list is empty!");
                _issuesFound = true;
                return _issuesFound;
            }

            // EventId must be unique
            var eventIds = new HashSet<int>();
            foreach (var geoPoint in list) {
                // HashSet.Add returns false for a value already seen, so each repeat after the
                // first occurrence adds one message.
                if (!eventIds.Add(geoPoint.EventId)) {
                    AddLogMessage(
                        $"GeoPoint ImageID {geoPoint.ImageID} has EventId " +
                        $"{geoPoint.EventId} that is not unique!");
                    _issuesFound = true;
                }
            }
            eventIds = new HashSet<int>();

            // ImageID must be unique
            var imageIds = new HashSet<int>();
            foreach (var geoPoint in list) {
                if (!imageIds.Add(geoPoint.ImageID)) {
                    AddLogMessage(
                        $"GeoPoint ImageID {geoPoint.ImageID} is not unique!");
                    _issuesFound = true;
                }
            }
            imageIds = new HashSet<int>();

            // Index must be unique
            var indices = new HashSet<int>();
            foreach (var geoPoint in list) {
                if (!indices.Add(geoPoint.Index)) {
                    AddLogMessage(
                        $"GeoPoint ImageID {geoPoint.ImageID} has Index " +
                        $"{geoPoint.Index} that is not unique!");
                    _issuesFound = true;
                }
            }
            indices = new HashSet<int>();

            // Index must be incrementally contiguous
            var orderedIndices = list.OrderBy(x => x.Index).ToList();
            // After sorting by Index, each value must be the previous one plus one: 3, 4, 6 flags
            // 6, and a duplicate such as 4, 4 is flagged here as well.
            for (int i = 1; i < orderedIndices.Count; i++) {
                var currGeoPoint = orderedIndices[i];
                if (currGeoPoint.Index != orderedIndices[i - 1].Index + 1) {
                    AddLogMessage(
                        $"GeoPoint ImageID {currGeoPoint.ImageID} " +
                        $"is not incrementally contiguous!");
                    _issuesFound = true;
                }
            }

            // Timestamp must be set
            foreach (var geoPoint in list) {
                // Zero also fails, since the test is <= 0.
                if (geoPoint.Timestamp <= 0) {
                    AddLogMessage(
                        $"GeoPoint ImageID {geoPoint.ImageID} has a negative timestamp!");
                    _issuesFound = true;
                }
            }
            // Events must occur with time asc
            var orderedByIndices = list.OrderBy(x => x.Index).ToList();
            // Starting with the first element means the first comparison is against itself and
            // never flags.
            var prevGeoPoint = orderedByIndices[0];
            int backers = 0;
            var backersIdx = new List<int>();
            foreach (var currGeoPoint in orderedByIndices) {
                // Timestamps are read as DateTime ticks for the message. Each decrease in index
                // order is counted, and its index is kept for the summary below.
                if (currGeoPoint.Timestamp < prevGeoPoint.Timestamp) {
                    var prevDateTime = new DateTime(prevGeoPoint.Timestamp);
                    var currDateTime = new DateTime(currGeoPoint.Timestamp);
                    var diff = prevDateTime.Subtract(currDateTime);
                    AddLogMessage(
                        $"Time goes backwards! PrevPoint {prevGeoPoint.Index} = {prevDateTime} " +
                        $"CurrPoint {currGeoPoint.Index} = {currDateTime}  diff = {diff}");
                    backersIdx.Add(currGeoPoint.Index);
                    ++backers;
                }
                prevGeoPoint = currGeoPoint;
            }
            // If there is any decrease, a full listing of every point in index order is appended,
            // marking the ones that went backwards.
            if(backers > 0) {
                AddLogMessage($"Time goes backwards {backers} times:");
                foreach (GeoPoint geoPoint in orderedByIndices) {
                    DateTime geoTime = new DateTime(geoPoint.Timestamp);
                    string backersMsg = backersIdx.Contains(geoPoint.Index) ? " BACKWARDS!" : "";
                    AddLogMessage(
                        $"Point {geoPoint.Index} => EventId: {geoPoint.EventId} " +
                        $"ImageID: {geoPoint.ImageID} @ {geoTime} {backersMsg}");
                }
                _issuesFound= true;
            }

            var orderedByTimeDesc = list.OrderBy(x => x.Timestamp).ToList();
            var timeIndices = new List<int>();
            int timeDup = 0;

            for (int i = 1; i < orderedByIndices.Count; i++) {
                var currGeoPoint = orderedByIndices[i];
                var prevGeo = orderedByIndices[i - 1];

                if (currGeoPoint.Timestamp == prevGeo.Timestamp)
                    timeDup++;
                else if (timeDup > 0) {
                    timeIndices.Add(timeDup);
                    timeDup = 0;
                }

                // Equal timestamps on index neighbours are an issue only when their event ids
                // differ; the same event id at the same time passes.
                if (currGeoPoint.Timestamp == prevGeo.Timestamp &&
                     currGeoPoint.EventId != prevGeo.EventId) {
                    AddLogMessage(
                        $"currGeoPoint with later EventId {currGeoPoint.EventId} has the same " +
                        $"timestamp as prevGeoPoint {prevGeo.EventId}");
                    _issuesFound = true;
                }
            }

          // Runs once at the end, so messages are logged in the order the checks produced them.
          TraceLogMessages();
            return _issuesFound;
        }

        private static void AddLogMessage(string message) {
            _logMessages.Add(message);
        }
        private static void TraceLogMessages() {
            if(_debugLoggingEnabled && _logMessages.Any()) {
                Logger.LogInformation("GeoPointValidator - Issue Report:");
                foreach (var message in _logMessages) {
                    Logger.LogInformation(message);
                }
            }
        }
    }
}
