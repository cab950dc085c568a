/*
 * Looks through the immediate subfolders of a project directory for mission data folders. Inside
 * any subfolder whose path contains "Missions", each non-empty folder whose name contains
 * "Mission" counts as a mission. The first method returns the paths of these folders, and the
 * second wraps each one in a MissionExecution. The second also accepts a non-empty subfolder whose
 * path contains "Logs" as one execution. Both log when nothing is found, and neither lets an
 * exception escape.
 */
using VelvaTo.FlightManagement.PostFlight;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static VelvaTo.FlightManagement.PostFlight.MissionExecution;

namespace iXProcess.FlightPlanUtils
{
    internal static class FlightPlanReader
    {

        /// <summary>
        /// Returns folder paths only. Errors are logged at debug level, and the folders found
        /// before the error are returned.
        /// </summary>
        public static List<string> FindMissionFoldersForFlightPlan(string projectDir)
        {
            List<string> retMList = new();

            try
            {
                List<string> subdirectoryEntries = new(Directory.GetDirectories(projectDir));
                foreach (string subdirectory in subdirectoryEntries)
                {
                    // The match is on the whole path, not just the folder name, so a project
                    // directory whose own path contains the word makes every subfolder qualify.
                    if (subdirectory.Contains("Missions"))
                    {
                        //go into this dir
                        List<string> missionFolders = new(Directory.GetDirectories(subdirectory));
                        foreach (string folder in missionFolders)
                        {
                            // A folder counts only if it has at least one file directly inside it;
                            // a folder holding only subfolders is skipped.
                            if (Path.GetFileName(folder).Contains("Mission")
                                && Directory.GetFiles(folder).Count() > 0)
                            {
                                retMList.Add(folder);
                            }
                        }
                    }
                }

                if (retMList.Count == 0)
                {
                    Logger.LogInformation("No missions found in plan. They should reside in a Missions folder.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Mission Report Manager: error in find available missions: " + ex.Message);
            }

            return retMList;

        }

        public static List<MissionExecution> FindMissionsForFlightPlan(string projectDir)
        {
            List<MissionExecution> retMList = new();

            try
            {
                List<string> subdirectoryEntries =new(Directory.GetDirectories(projectDir));
                foreach (string subdirectory in subdirectoryEntries)
                {
                    if (subdirectory.Contains("Missions"))
                    {
                        //go into this dir
                        List<string> missionFolders = new(Directory.GetDirectories(subdirectory));
                        foreach (string folder in missionFolders) 
                        {
                            if (Path.GetFileName(folder).Contains("Mission") 
                                && Directory.GetFiles(folder).Count() > 0)
                            {
                                // CreateDirectory on an existing folder returns its DirectoryInfo
                                // without changing it, and that Name is the folder name the
                                // execution is given.
                                retMList.Add(new MissionExecution(
                                    Directory.CreateDirectory(folder).Name, 
                                    new List<string>() { folder }));
                            }
                        }
                    }
                    else if (subdirectory.Contains("Logs") && Directory.GetFiles(subdirectory).Count() > 0)
                    {
                        // A non-empty Logs folder becomes a single execution and ends the scan.
                        // Later subfolders are not examined, but missions found earlier are kept.
                        retMList.Add(new MissionExecution(
                            Directory.CreateDirectory(subdirectory).Name, 
                            new List<string>() { subdirectory }));
                        break;
                    }
                }

                if (retMList.Count == 0)
                {
                    Logger.LogInformation("No missions found in plan. They should reside in a Missions folder.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Mission Report Manager: error in find available missions: " + ex.Message);
            }

            return retMList;
        }
    }
}
