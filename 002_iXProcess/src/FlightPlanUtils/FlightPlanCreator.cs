/*
 * Rebuilds a flight plan from the mission executions logged in the project and writes it,
 * serialized, to a file. It makes three passes. The first makes one PlanLine per distinct logged
 * line number, the second adds a capture per logged image with its logged position, and the third
 * sorts each line's captures and fills numbering gaps with placeholder captures. GSD, speed and
 * altitude are all zero, and every line is segment 1. Any exception aborts the whole call.
 */
using iXProcess.Project;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelvaTo.FlightManagement.PostFlight;
using static VelvaTo.FlightManagement.PostFlight.MissionExecution;

namespace iXProcess.FlightPlanUtils
{
    internal class FlightPlanCreator 
    {
        private readonly ProjectManager _projectManager;

        public FlightPlanCreator( ProjectManager projectManager)
        {
            _projectManager = projectManager;
        }

        /// <summary>
        /// Returns true once the file is written, overwriting any existing file at path. It returns
        /// false if any step throws, after logging the exception as a warning.
        /// </summary>
        public bool CreateFlightPlanFromImageLog(string path)
        {
           
            try
            {
                // These stay zero, so every line and capture gets zero GSD, speed and altitude.
                double minGsd = 0.0;
                double maxGsd = 0.0;
                double targetGSD = 0.0;
                double maxSpeed = 0.0;
                double flightLevel = 0.0;
                var myPos = new Position();

                IXFlightPlan myPlan = new() { ExpectedCameraSystem="", PlanLines = new List<PlanLine>() };

                // Keyed by line number, so a line logged in several executions collapses into one
                // PlanLine.
                Dictionary<int, PlanLine> lines = new();
                // create the lines according to the logfile
                foreach (MissionExecution execution in _projectManager.MissionExecutions)
                {
                    foreach (MissionExecution.LoggedLine loggedLine in execution.LoggedLines)
                    {
                        int num = loggedLine.LineNumber;

                        if (!lines.ContainsKey(num))
                        {
                            lines[num] = new PlanLine
                            {
                                Id = num,
                                AltitudeMeters = flightLevel,
                                MaxSpeedKnots = maxSpeed,
                                Segment = 1
                            };
                        }
                    }
                }

                // add positions to each line
                foreach (MissionExecution execution in _projectManager.MissionExecutions)
                {
                    foreach (MissionExecution.LoggedLine loggedLine in execution.LoggedLines)
                    {
                        foreach (BasicLogLineParser.LoggedImage image in loggedLine.Images.Values)
                        {
                            int nInL = image.NumInLine;
                            PlanCapture cap = new PlanCapture
                            {
                                LineNumber = image.LineNum,
                                MaxGSDCm = maxGsd,
                                MinGSDCm = minGsd,
                                NumberInLine = nInL,
                                Position = image.Position,
                                TargetGSDCm = targetGSD,
                                DistanceToNextMeters = 0
                            };
                            // The lookup uses the image's own line number; if that number was not
                            // among the logged line numbers, the indexer throws and the whole call
                            // returns false. Of several images with the same number in a line,
                            // only the first is kept.
                            if (lines[image.LineNum].Captures.Count(c => c.NumberInLine == nInL) == 0)
                                lines[image.LineNum].Captures.Add(cap);
                        }
                    }
                }

                // for each line, fill in missing captures (the "planned"captures")
                foreach (PlanLine planLine in lines.Values)
                {
                    // Lines without captures are left empty but are still written.
                    if (planLine.Captures.Count > 0)
                    {
                        var caps = planLine.Captures
                            .OrderBy(c => c.NumberInLine)
                            .ToList();
                        int highestImageNumFlown = caps.Last().NumberInLine;
                        planLine.Captures.Clear();
                        int plannedCounter = 1;
                        // When the lowest flown number is above 5000, numbering starts there
                        // instead of at 1, so no placeholders are made for the range below it.
                        if (caps.Min(c => c.NumberInLine) > 5000)
                        {
                            plannedCounter = caps.Min(c => c.NumberInLine);
                            Logger.LogInformation($"Assuming that line {planLine.Id} should start with capture {plannedCounter}.");
                        }
                        // Walks the sorted captures and inserts a placeholder for each missing
                        // number before the next flown one. Example: flown 1, 2, 5 give 1, 2,
                        // placeholder 3, placeholder 4, 5. Nothing is added past the highest flown
                        // number.
                        while (caps.Any())
                        {
                            PlanCapture cap = caps.First();
                            caps.Remove(cap);

                            while (plannedCounter < cap.NumberInLine)
                            {
                                // Placeholders take the Position created at the start, not a
                                // logged position.
                                PlanCapture mpc = new PlanCapture
                                {
                                    DistanceToNextMeters = 0,
                                    LineNumber = planLine.Id,
                                    MaxGSDCm = maxGsd,
                                    MinGSDCm = minGsd,
                                    NumberInLine = plannedCounter,
                                    Position = myPos,
                                    TargetGSDCm = targetGSD
                                };
                                planLine.Captures.Add(mpc);
                                plannedCounter++;
                            }
                            planLine.Captures.Add(cap);
                            plannedCounter++;
                        }
                    }
                }

                // Lines enter the plan in ascending line-number order, whatever order the
                // executions logged them in.
                foreach (var item in lines.OrderBy(item => item.Key))
                {
                    myPlan.PlanLines.Add(item.Value);
                }
                string serialized = myPlan.Serialize();
                File.WriteAllText(path, serialized);
            }
            catch(Exception e)
            {
                Logger.LogWarning("Error creating FlightPlan. Exception: "
                    + e.Message);
                return false;
            }
            return true;
        }

    }
}
