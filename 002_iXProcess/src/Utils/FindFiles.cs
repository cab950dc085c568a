/*
 * Searches a directory tree in the background for files matching a name pattern, collecting each
 * path and a per-directory file count. StartSearch runs Search on a pool thread with a fresh
 * cancellation source that is also registered with Terminator, so either shutdown or Stop cancels
 * it. Search walks the tree through GetFiles, a lazy breadth-first enumerator, and checks for
 * cancellation before handling each file. Files and Directories are filled under _resultsLock
 * while the search runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DalveRix.Logging;

namespace iXProcess.Utils
{
    class FindFiles
    {
        private string _root;
        private string _fileNamePattern;
        private CancellationTokenSource _tokenSource;
        private Task _task;
        private readonly object _resultsLock = new object();

        /// <summary>
        /// Filled from the search task, so reading these before IsDone is true can show a partial
        /// result.
        /// </summary>
        public List<string> Files { get; private set; } = new List<string>();
        public Dictionary<string, int> Directories { get; private set; } = new Dictionary<string, int>();

        public FindFiles(string root, string fileNamePattern = "*.*")
        {
            _root = root;
            _fileNamePattern = fileNamePattern;
        }

        /// <summary>
        /// Returns null instead of a task while an earlier search is still running. The previous
        /// source is taken out of Terminator before the new one is registered; on the first call it
        /// is null and the removal finds nothing.
        /// </summary>
        public Task StartSearch()
        {
            if (_task != null && _task.Status == TaskStatus.Running)
            {
                Logger.LogInformation("Task is already running");
                return null;
            }
            
            Terminator.RemoveCancelJob(_tokenSource);

            _tokenSource = new CancellationTokenSource();
            var cancelToken = _tokenSource.Token;

            Terminator.AddCancelJob(_tokenSource);

            // Passing the token to Task.Run as well means a search cancelled before it starts
            // never enters Search.
            _task = Task.Run(() => Search(cancelToken), cancelToken);

            return _task;
        }

        public void Stop()
        {
            Logger.LogDebug("Stop searching for files");

            // Clearing _task makes IsDone false and lets StartSearch begin again without waiting
            // for the cancelled task.
            if (_tokenSource != null && !_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
                _task = null;
            }
        }

        public bool IsDone => _task != null && _task.IsCompleted;

        private void Search(CancellationToken cancellation)
        {
            var activity = new ScopedActivity("Searching for files " + _fileNamePattern + "...");

            try
            {
                // A missing root gives no results and no warning.
                if (Directory.Exists(_root))
                {
                    foreach (var path in GetFiles(_root, _fileNamePattern))
                    {
                        cancellation.ThrowIfCancellationRequested();

                        var name = GetFileNameFromPath(path);
                        var directory = GetDirectoryNameFromPath(path);

                        // Directory paths get an empty name from GetFileNameFromPath and are
                        // skipped. Example: C:\data\a.iiq followed by C:\data\b.iiq adds both
                        // paths and leaves the count for C:\data at 2.
                        if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(directory))
                        {
                            lock (_resultsLock)
                            {
                                Files.Add(path);

                                if (Directories.ContainsKey(directory))
                                {
                                    Directories[directory] += 1;
                                }
                                else
                                {
                                    Directories.Add(directory,1);
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // On cancellation the activity is reported as cancelled before it is disposed
                // below; results found so far are kept.
                activity?.Cancel();
                Logger.LogDebug("Search for IIQ files cancelled");
            }
            catch (Exception e)
            {
                // Any other failure is logged and ends the search, keeping what was already
                // collected.
                Logger.LogWarning("Exception during search for files: " + e.Message);
            }
            
            activity?.Dispose();
        }

        /// <summary>
        /// Walks directories level by level with a queue; a directory whose subfolders or files
        /// cannot be listed is logged and skipped while the walk goes on. Files are yielded one at
        /// a time, so the caller's cancellation check runs between them.
        /// </summary>
        private IEnumerable<string> GetFiles(string path, string pattern)
        {
            var queue = new Queue<string>();
            queue.Enqueue(path);
            while (queue.Count > 0)
            {
                path = queue.Dequeue();
                try
                {
                    foreach (string subDir in Directory.GetDirectories(path))
                    {
                        queue.Enqueue(subDir);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Exception during search for IIQ files: " + ex.Message);
                }
                string[] files = null;
                try
                {
                    files = Directory.GetFiles(path, pattern);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Exception during search for IIQ files: " + ex.Message);
                }

                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        yield return files[i];
                    }
                }
            }
        }

        string GetFileNameFromPath(string path)
        {
            if (Directory.Exists(path))
            {
                return "";
            }

            return Path.GetFileName(path);
        }

        string GetDirectoryNameFromPath(string path)
        {
            if (Directory.Exists(path))
            {
                return path;
            }

            return Path.GetDirectoryName(path);
        }
    }
}
