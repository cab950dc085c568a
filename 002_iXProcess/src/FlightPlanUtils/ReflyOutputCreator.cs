/*
 * Saves a refly request, a JSON file listing capture numbers per flight line, next to the flight
 * plan, then reveals the file in Explorer. CreateReflyJson tries a timestamped file in the flight
 * plan folder. If opening or writing fails, a popup offers SaveFile, which asks the user for a
 * location through a save dialog. Both paths end in CreateFile, which writes the JSON, closes the
 * stream and shows a success popup. The static project manager is shared state set by
 * CreateReflyJson.
 */
using iXProcess.Project;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace iXProcess.FlightPlanUtils
{
    internal class ReflyOutputCreator
    {
        /// <summary>
        /// Set on each CreateReflyJson call and read by SaveFile and CreateFile, so both rely on
        /// CreateReflyJson having run first.
        /// </summary>
        private static ProjectManager _projectManager;

        public static void CreateReflyJson(ProjectManager projectManager, Dictionary<int, List<int>> reflyItems)
        {
            Logger.LogDebug("ReflyOutputCreator: start creating refly json");

            _projectManager = projectManager;

            DateTime now = DateTime.Now;
            // Day-month_hour-minute-second stamp; two calls within the same second produce the
            // same file name.
            string timestamp = now.ToString("dd-MM_HH-mm-ss");

            string outputFolder = projectManager.FlightPlanFolder;
            string filename = $"Refly_{timestamp}.json";
            string fullPath = Path.Combine(outputFolder, filename);

            try
            {
                // OpenOrCreate opens an existing file without truncating it. CreateFile takes over
                // the stream and closes it.
                FileStream fs = File.Open(fullPath, FileMode.OpenOrCreate);

                CreateFile(fs, reflyItems, fullPath);
            }
            catch (UnauthorizedAccessException authEx)
            {
                // Access denial is caught before the general case. Both handlers offer the save
                // dialog through the popup callback.
                Logger.LogWarning($"CreateReflyJson - no access. {authEx.Message}");
                PopupMessage.ShowOK(-1, "Permissions", "You do not have permission to save in the mission folder.\nPlease choose another location", () =>
                {
                    SaveFile(reflyItems, filename);
                });
            }
            catch (Exception e)
            {
                PopupMessage.ShowOK(-1, "Error", "Couldn't generate refly plan.\nPlease choose another location", () =>
                {
                    SaveFile(reflyItems, filename);
                });
                Logger.LogWarning("Could not open file.\n" + e.Message);
            }
        }

        /// <summary>
        /// Lets the user pick the target file, starting in the project folder when that folder can
        /// be resolved. Cancelling the dialog writes nothing.
        /// </summary>
        private static void SaveFile(Dictionary<int, List<int>> reflyItems, string filename)
        {
            using SaveFileDialog sfd = new SaveFileDialog
            {
                FileName = filename,
                DefaultExt = "json",
                Filter = "json file (.json)|*.json",
            };

            try
            {
                string initDir = Path.GetFullPath(_projectManager.CreateProjectFolder());
                if (initDir != "")
                {
                    sfd.InitialDirectory = initDir;
                }
            }
            catch (Exception e)
            {
                // If resolving the folder fails, the dialog simply opens without an initial
                // directory.
                Logger.LogWarning($"Could not set initial directory {e.Message}");
            }

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                string fullPath = sfd.FileName;

                try
                {
                    // Create truncates an existing file picked in the dialog.
                    FileStream fs = File.Open(fullPath, FileMode.Create);

                    CreateFile(fs, reflyItems, fullPath);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Failed to save file: {e}");
                    PopupMessage.Show(-1, "Error", "Couldn't generate refly plan.\n" + e.Message);
                }
            }
        }

        

        private static void CreateFile(Stream stream, Dictionary<int, List<int>> reflyItems, string filename)
        {

            JsonWriterOptions options = new JsonWriterOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                Indented = true
            };

            Utf8JsonWriter utf8JsonWriter = new Utf8JsonWriter(stream, options);

            try
            {
                utf8JsonWriter.WriteStartObject();

                string flightPlanFileName = new DirectoryInfo(_projectManager.FlightPlanFolder).Name;

                utf8JsonWriter.WriteString("FlightPlan", flightPlanFileName);

                utf8JsonWriter.WritePropertyName("ReflyItems");
                utf8JsonWriter.WriteStartArray();

                foreach (KeyValuePair<int, List<int>> reflyItem in reflyItems)
                {
                    utf8JsonWriter.WriteStartObject();

                    utf8JsonWriter.WriteNumber("Line", reflyItem.Key);
                    utf8JsonWriter.WritePropertyName("Points");
                    utf8JsonWriter.WriteStartArray();
                    foreach (int point in reflyItem.Value)
                    {
                        utf8JsonWriter.WriteNumberValue(point);
                    }
                    utf8JsonWriter.WriteEndArray();
                    utf8JsonWriter.WriteEndObject();
                }

                utf8JsonWriter.WriteEndArray();
                utf8JsonWriter.WriteEndObject();

            }
            catch (Exception e)
            {
                Logger.LogError($"ReflyOutputCreator: failed creating json {e.Message}");
                throw;
            }
            finally
            {
                utf8JsonWriter.Flush();
                utf8JsonWriter.Dispose();
                stream.Close();
                stream.Dispose();
            }

            Logger.LogDebug($"ReflyOutputCreator: finished refly json creation");
            PopupMessage.Show(-1, "Refly", "Refly plan generated successfully");

            Thread.Sleep(500);

            // Combine the arguments together
            // It doesn't matter if there is a space after ','
            string argument = "/select, \"" + filename + "\"";

            // /select makes Explorer open the containing folder with the file highlighted. The
            // quotes keep a path with spaces together as one argument.
            Process.Start("explorer.exe", argument);
        }
    }
}
