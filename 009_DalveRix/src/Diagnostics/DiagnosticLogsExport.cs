/*
 * Gathers diagnostics into one zip archive on a background task. First, wevtutil exports recent
 * Windows Application and System event logs into the logs folder. Then every top-level file of the
 * logs folder, the config folder and any extra folders is copied into the archive under a
 * folder-named prefix, and Explorer opens on the diagnostics folder. A static flag makes a call
 * return at once while an earlier export has not finished, and errors are only logged at debug
 * level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace DalveRix.Diagnostics
{
    public static class DiagnosticLogsExport
    {
        /// <summary>
        /// Set before the task starts and cleared in its finally block, so it is reset even when
        /// the export fails.
        /// </summary>
        private static bool _isRunning;

#region Log Export
        public static void ExportLogs(string logsPath, string configPath, string diagnosticsPath, Dictionary<string, string> optionalFolders = null)
        {
            if (_isRunning)
                return;

            _isRunning = true;
            // ExportLogs returns at once; the task is discarded and never awaited, so callers get
            // no completion or error signal.
            _ = Task.Run(() =>
            {
                try
                {
                    Logging.Logger.LogDebug($"DiagnosticsLogsExport: start creating zip file");

                    
                    // The name holds day, month, hour, minute and second, but no year.
                    // OpenOrCreate with Update mode opens an existing archive of the same name
                    // instead of failing.
                    string id = DateTime.Now.ToString("dd-MM_HH-mm-ss");
                    using (FileStream fileStream = new FileStream(diagnosticsPath + "\\" + "Diagnostics_" +  id + ".zip", FileMode.OpenOrCreate))
                    {
                        using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Update))
                        {
                            string[] eventPaths = new[] { "Application", "System" };
                            foreach (var eventFilename in eventPaths)
                            {
                                // The export is written into the logs folder, so the later folder
                                // copy puts it in the archive under Logs/; an earlier copy is
                                // deleted first so a fresh file is written.
                                string logPath = Path.Combine(logsPath, eventFilename + "Log.evtx");
                                if (File.Exists(logPath))
                                    File.Delete(logPath);

                                using (Process proc = new())
                                {
                                    // The XPath query keeps event levels 1 to 3 (critical, error,
                                    // warning) created within 604800000 ms, which is seven days.
                                    ProcessStartInfo si = new("wevtutil ", $"epl {eventFilename} \"{logPath}\" /q:\" *[System[(Level = 1  or Level = 2 or Level = 3) and TimeCreated[timediff(@SystemTime) <= 604800000]]]\"");
                                    proc.StartInfo = si;
                                    proc.Start();
                                    // On timeout the process is killed, the failure is logged and
                                    // the loop moves on; whatever file exists afterwards is what
                                    // gets zipped.
                                    if (!proc.WaitForExit(60000))
                                    {
                                        // give it 1 minute
                                        if (!proc.HasExited)
                                            proc.Kill();

                                        Logging.Logger.LogDebug($"DiagnosticsLogsExport: failed exporting EventViewer logs. waited for {60000}ms");
                                    }
                                }
                            }

                            if (Directory.Exists(logsPath))
                            {
                                // GetFiles lists only top-level files, and entry names keep just
                                // the file name, so subfolders are not archived.
                                string[] logFiles = Directory.GetFiles(logsPath);

                                if (logFiles != null)
                                {
                                    foreach (var file in logFiles)
                                    {
                                        ZipArchiveEntry entry = archive.CreateEntry("Logs/" + Path.GetFileName(file));
                                        WriteFileToArchive(file, entry);
                                    }
                                }
                            }

                            if (Directory.Exists(configPath))
                            {
                                string[] configFiles = Directory.GetFiles(configPath);

                                foreach (var file in configFiles)
                                {
                                    ZipArchiveEntry entry = archive.CreateEntry("Config/" + Path.GetFileName(file));
                                    WriteFileToArchive(file, entry);
                                }
                            }

                            // Each key becomes the folder prefix inside the archive, and each
                            // value is the folder read from disk.
                            if (optionalFolders != null)
                            {
                                foreach (var folder in optionalFolders)
                                {
                                    if (Directory.Exists(folder.Value))
                                    {
                                        string[] files = Directory.GetFiles(folder.Value);
                                        foreach (var file in files)
                                        {
                                            ZipArchiveEntry entry = archive.CreateEntry(folder.Key + "/" + Path.GetFileName(file));
                                            WriteFileToArchive(file, entry);
                                        }
                                    }
                                }
                            }

                            // open explorer with the diagnostics path
                            Process.Start("explorer.exe", diagnosticsPath);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure outside WriteFileToArchive, such as the archive file being locked,
                    // ends the whole export.
                    Logging.Logger.LogDebug($"DiagnosticsLogsExport: failed creating zip file. " + ex.Message);
                }
                finally
                {
                    _isRunning = false;
                }
            });
        }

        /// <summary>
        /// Copies the whole file before returning, so the next entry is opened only after it;
        /// exceptions surface only through the catch below.
        /// </summary>
        private static void WriteFileToArchive(string file, ZipArchiveEntry entry)
        {
            // A failure on one file is logged and skipped so the remaining files are still
            // archived. Files are opened with FileShare.ReadWrite, so one still held open for
            // writing, such as a live log file, can be read.
            try
            {
                // Zip files are never copied, which keeps earlier diagnostics archives from being
                // nested when the diagnostics folder is among the copied folders.
                if (Path.GetExtension(file) == ".zip")
                    return;

                using FileStream fs = new(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using Stream outStream = entry.Open();
                fs.CopyTo(outStream);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogDebug(ex.Message);
            }
        }

        #endregion

    }
}
