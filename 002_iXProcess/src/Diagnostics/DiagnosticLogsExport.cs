/*
 * Builds one diagnostics zip on a background task. It first exports the last week of critical,
 * error and warning events from the Windows Application and System event logs into the debug log
 * folder with wevtutil. It then zips the files of that folder under Logs/ and the files of the
 * config folder under Config/, and opens the diagnostics folder in Explorer. The folder paths come
 * from the running App, and a static flag keeps a second export from starting while one is under
 * way.
 */
using System.Windows;
using DalveRix.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace iXProcess.Diagnostics
{
    class DiagnosticLogsExport
    {
        private static readonly string _logsPath;
        private static readonly string _configPath;
        private static readonly string _diagnosticsPath;
        /// <summary>
        /// Set before the background task starts and cleared in its finally block, so a failed
        /// export still allows the next one.
        /// </summary>
        private static bool _isRunning = false;
        private static int _monitorID;

        /// <summary>
        /// Runs on first use of the class and reads the three folders once from the App instance,
        /// so later changes to those App properties are not seen here.
        /// </summary>
        static DiagnosticLogsExport()
        {
            _logsPath = ((App)Application.Current).DebugLogFolder;
            _configPath = ((App)Application.Current).ConfigFolder;
            _diagnosticsPath = ((App)Application.Current).Diagnostics;
        }

        public static void ExportLogs()
        {
            if (!_isRunning)
            {
                _isRunning = true;
                // The activity monitor id is released in the task's finally block, so the
                // indicator ends on success and on failure.
                _monitorID = iXProcess.Utils.ActivityMonitor.Start("Exporting Diagnostic Logs...");
                Task.Run(() => {
                    try
                    {
                        Logger.LogDebug("DiagnosticsLogsExport: start creating zip file");
                        // The name holds the day, month and time to the second but no year.
                        var date = DateTime.Now.ToString("dd-MM_HH-mm-ss");
                        var zipPath = _diagnosticsPath + "\\Diagnostics_" + date + ".zip";
                        var logsCategory = new[] { "Application", "System" };
                       
                        foreach (var log in logsCategory)
                        {
                            var exportPath = System.IO.Path.Combine(_logsPath, $"{log}Log.evtx");
                            // Any earlier export of this log is removed first, so a stale file
                            // from an earlier run is not zipped if this export does not produce
                            // one.
                            if (File.Exists(exportPath))
                                File.Delete(exportPath);
                            using (var myProcess = new Process())
                            {
                                // Exports events of level 1 to 3 (critical, error, warning)
                                // created within 604800000 ms, which is 7 × 24 × 3600 × 1000, that
                                // is 7 days, into an .evtx file that is zipped below with the
                                // other log files.
                                var myProcessStartInfo = new ProcessStartInfo("wevtutil ",
                                    $"epl {log} \"{exportPath}\" /q:\" *[System[(Level = 1  or Level = 2 or Level = 3) and TimeCreated[timediff(@SystemTime) <= 604800000]]]\"");
                                myProcess.StartInfo = myProcessStartInfo;
                                myProcess.Start();
                                const int timeout = 60 * 1000;
                                // After 60 s the export process is killed and the loop moves on to
                                // the next log.
                                if (!myProcess.WaitForExit(timeout))
                                {
                                    if (!myProcess.HasExited)
                                    {
                                        myProcess.Kill();
                                    }

                                    Logger.LogDebug($"DiagnosticsLogsExport: failed exporting EventViewer logs. waited for {timeout}ms");
                                }
                            }
                        }

                        string[] files = null;
                        // If the log folder is missing, files stays null and only the config files
                        // are archived.
                        if (Directory.Exists(_logsPath))
                            files = Directory.GetFiles(_logsPath);

                        // With OpenOrCreate and Update mode, an existing zip of the same name is
                        // opened and the new entries are added to it rather than replacing it.
                        using (FileStream zipToOpen = new FileStream(zipPath, FileMode.OpenOrCreate))
                        {
                            using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                            {
                                if (files != null)
                                {
                                    foreach (var file in files)
                                    {
                                        var readmeEntry = archive.CreateEntry("Logs/" + Path.GetFileName(file));
                                        WriteFileToArchive(file, readmeEntry);
                                    }
                                }

                                if (Directory.Exists(_configPath))
                                {
                                    foreach (var config in Directory.GetFiles(_configPath))
                                    {
                                        var readmeEntry = archive.CreateEntry("Config/" + Path.GetFileName(config));
                                        WriteFileToArchive(config, readmeEntry);
                                    }
                                }

                                // Shows the folder holding the zip to the user.
                                Process.Start("explorer.exe", _diagnosticsPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged at debug level only.
                        Logger.LogDebug("DiagnosticsLogsExport: failed creating zip file. " + ex.Message);
                    }
                    finally
                    {
                        _isRunning = false;
                        iXProcess.Utils.ActivityMonitor.Done(_monitorID);
                    }
                });
            }
        }

        /// <summary>
        /// The copy runs synchronously, so it is complete before the archive is closed. Its errors
        /// are only logged.
        /// </summary>
        private static void WriteFileToArchive(string file, ZipArchiveEntry entry)
        {
            try
            {
                // A .zip file is not copied, but its entry was created by the caller, so it
                // appears in the archive as an empty entry.
                if (Path.GetExtension(file) == ".zip")
                    return;

                // FileShare.ReadWrite lets files that are still open for writing elsewhere, such
                // as active log files, be read.
                using (FileStream fs = new FileStream(file, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                using (Stream outStream = entry.Open())
                {
                    fs.CopyTo(outStream);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex.Message);
            }
        }
    }
}
