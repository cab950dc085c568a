/*
 * Static file-system helpers for moving, copying, deleting and cleaning directories, checking free
 * space, getting a temp folder, updating application files and testing whether a folder is
 * writable. Several helpers log per-item failures through Logger and carry on, while others let
 * exceptions reach the caller. MoveDirectory tries a rename when both paths share a root and
 * otherwise falls back to CopyDirectoryContentStrict, then deletes the source.
 */
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace DalveRix.Utils
{
    public static class FileUtil
    {        
        /// <summary>
        /// Replaces destFolder with the content of sourceFolder. Any existing destFolder is deleted
        /// first, even if the move then fails.
        /// </summary>
        public static void MoveDirectory(string sourceFolder, string destFolder)
        {
            if (Directory.Exists(destFolder))
            {
                Directory.Delete(destFolder, true);
            }

            string sourcePathRoot = Path.GetPathRoot(sourceFolder);
            string destPathRoot = Path.GetPathRoot(destFolder);

            var moved = false;
            try
            {
                // Directory.Move works only within one volume, so a rename is tried only when both
                // roots are equal and non-empty. Relative paths have an empty root and go straight
                // to copying.
                if (sourcePathRoot == destPathRoot && sourcePathRoot.Length > 0)
                {
                    Directory.Move(sourceFolder, destFolder);
                    moved = true;
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug("Unable to move directory - will copy instead " + e.Message);
            }

            // Copy fallback: a partial copy is removed and the error rethrown, so a failed copy
            // leaves the source untouched and no destination behind.
            if (!moved)
            {
                try
                {
                    Directory.CreateDirectory(destFolder);
                    CopyDirectoryContentStrict(sourceFolder, destFolder);
                }
                catch (Exception)
                {
                    Directory.Delete(destFolder, true);
                    throw;
                }

                try
                {
                    Directory.Delete(sourceFolder, true);
                }
                catch (Exception e) //Do not stop on cleanup failures
                {
                    Logger.LogWarning("Unable to cleanup source directory: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Recursive copy that overwrites existing files and lets any failure propagate.
        /// </summary>
        private static void CopyDirectoryContentStrict(string sourceFolder, string destFolder)
        {
            // Each level is created before files are copied into it, and same-named files are
            // overwritten; the first failure aborts the whole copy.
            Directory.CreateDirectory(destFolder);
            foreach (string file in Directory.GetFiles(sourceFolder))
                File.Copy(file, Path.Combine(destFolder, Path.GetFileName(file)), true);
            foreach (string folder in Directory.GetDirectories(sourceFolder))
                CopyDirectoryContentStrict(folder, Path.Combine(destFolder, Path.GetFileName(folder)));
        }

        /// <summary>
        /// Empties folder but keeps it. Each file or subdirectory that cannot be deleted is logged
        /// and skipped, while errors listing the folder itself, such as a missing folder,
        /// propagate.
        /// </summary>
        public static void DeleteDirectoryContent(string folder)
        {
            string[] files = Directory.GetFiles(folder);

            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Logger.LogError("FileUtil: could not delete file " + file + ". " + e.Message);
                }
            }

            var subDirectories = Directory.GetDirectories(folder);

            foreach (string subdirectory in subDirectories)
            {
                try
                {
                    Directory.Delete(subdirectory, true);
                }
                catch (Exception e)
                {
                    Logger.LogError("FileUtil: could not delete directory " + subdirectory + ". " + e.Message);
                }
            }
        }

        /// <summary>
        /// Recursive delete that does nothing for a missing folder and lets other failures
        /// propagate.
        /// </summary>
        public static void DeleteDirectory(string folder)
        {
            if (Directory.Exists(folder))
            {               
                    Directory.Delete(folder, true);                               
            }
        }

        /// <summary>
        /// Permissions are added only to folders this call creates; failures are logged, not
        /// thrown.
        /// </summary>
        public static void CreateDirectoryIfNeeded(string folder)
        {
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    SetDirectoryPermission(folder);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed Creating directory " + folder + ". " + ex.Message);
                }
            }
        }

        private static void SetDirectoryPermission(string folder)
        {
            // WorldSid is the well-known Everyone group; translating it gives the account name
            // under which the rule is added.
            SecurityIdentifier idEveryone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            NTAccount account = (NTAccount)idEveryone.Translate(typeof(NTAccount));

            // Generate an ACL an add to directory
            FileSystemAccessRule Rule = new FileSystemAccessRule(account,
                        FileSystemRights.FullControl,
                        InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly,
                        AccessControlType.Allow);

            DirectoryInfo dInfo = new DirectoryInfo(folder);

            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(Rule);
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Lenient recursive copy: overwrites same-named files, skips entries whose bare name is in
        /// omit, and logs failures instead of throwing, so the result can be a partial copy.
        /// </summary>
        public static void CopyDirectoryContent(string sourceFolder, string destFolder, string[] omit = null)
        {
            try
            {
                string[] files = Directory.GetFiles(sourceFolder);
                Directory.CreateDirectory(destFolder);

                foreach (string file in files)
                {
                    string name = "";
                    try
                    {
                        name = Path.GetFileName(file);

                        if (omit != null && omit.Contains(name))
                            continue;

                        string dest = Path.Combine(destFolder, name);
                        File.Copy(file, dest, true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("FileUtil: Could not copy directory content for " + name + ". " + e.Message);
                    }
                }

                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = "";
                    try
                    {
                        name = Path.GetFileName(folder);

                        if (omit != null && omit.Contains(name))
                            continue;

                        string dest = Path.Combine(destFolder, name);
                        Directory.CreateDirectory(dest);
                        // omit is passed down, so omit {"logs"} skips a "logs" folder at any
                        // depth.
                        CopyDirectoryContent(folder, dest, omit);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("FileUtil: Could not copy directory content for " + name + ". " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when listing sourceFolder or creating destFolder fails; nothing is
                // copied in that case.
                Logger.LogError("FileUtil: " + e.Message);
            }
        }

        /// <summary>
        /// Finds the drive by the first three characters of the path, upper-cased, so "d:\data"
        /// gives "D:\" and only drive-letter paths match. Shifting right by 20 divides by
        /// 1,048,576, so 5,368,709,120 free bytes give 5120 MB. If no drive matches, mega is null
        /// and .Value throws InvalidOperationException; a path shorter than three characters makes
        /// Substring throw.
        /// </summary>
        public static int FreeSpaceInFolderMB(string folder)
        {
            string folderDrive = folder.Substring(0, 3).ToUpper();
            DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(d =>{return d.Name == folderDrive;});
            long? mega = drive?.AvailableFreeSpace >> 20;
            return (int)mega.Value;
        }

        public static int WindowsDriveFreeSpaceMB()
        {
            return FreeSpaceInFolderMB(@"C:\");
        }

        /// <summary>
        /// Returns a folder under the user's temp path and creates it if missing. With
        /// deleteContent, an existing folder is removed with everything in it and recreated empty.
        /// </summary>
        public static string GetTempFolder(string localDirectory = "IXFlight", bool deleteContent = false)
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), localDirectory);

            if (Directory.Exists(tempFolder) & deleteContent)
            {
                Directory.Delete(tempFolder, true);
            }

            Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        /// <summary>
        /// Deletes only files directly in folder, oldest creation time first, until the total is at
        /// most maxSizeMB. Example: with maxSizeMB 10 (10,485,760 bytes) and files of 6, 5 and 4 MB
        /// from oldest, the 15 MB total is over the limit. The 6 MB file is deleted, the remaining
        /// 9 MB fits, and the loop stops.
        /// </summary>
        public static void CleanDirectoryBySizeLimit(string folder, long maxSizeMB)
        {
            long folderSize = 0;
            DirectoryInfo di = new DirectoryInfo(folder);

            if (di.Exists)
            {
                // OrderBy is deferred, so each loop re-sorts the same FileInfo array and both see
                // the same order.
                var files = di.GetFiles().OrderBy(f => f.CreationTime);

                foreach (var file in files)
                {
                    folderSize += file.Length;
                }

                foreach (var file in files)
                {
                    if (folderSize > maxSizeMB * 1024 * 1024)
                    {
                        folderSize -= file.Length;
                        file.Delete();
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copies files matching searchPattern from a folder relative to the application base
        /// directory into destinationPath, which must already exist. With onlyUpdateIfNewer, a file
        /// that is already present is overwritten only if the source has a later UTC last-write
        /// time; new files are always copied. Returns false at the first exception and keeps any
        /// copies made before it.
        /// </summary>
        public static bool CopyApplicationFiles(string sourceFolder, string destinationPath, string searchPattern = "*.*", bool onlyUpdateIfNewer = true)
        {
            string src = "";

            try
            {
                src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory??".", sourceFolder);

                List<FileInfo> srcDirList = new DirectoryInfo(src).GetFiles(searchPattern).ToList();
                List<FileInfo> dstDirList = new DirectoryInfo(destinationPath).GetFiles(searchPattern).ToList();

                foreach (FileInfo srcFile in srcDirList)
                {
                    var fileName = srcFile.Name;

                    // The non-short-circuit & evaluates both sides; with onlyUpdateIfNewer false,
                    // every file goes to the overwrite branch.
                    if (dstDirList.Any(i => i.Name == fileName) & onlyUpdateIfNewer)
                    {
                        FileInfo? dstFile = dstDirList.FirstOrDefault(i => i.Name == fileName);
                        
                        if (dstFile != null)
                        {                            
                            if (srcFile.LastWriteTimeUtc.CompareTo(dstFile.LastWriteTimeUtc) > 0)
                            {
                                srcFile.CopyTo(Path.Combine(destinationPath, fileName), true);
                            }
                        }
                    }
                    else
                    {
                        srcFile.CopyTo(Path.Combine(destinationPath, fileName), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Could not copy files from {src} to {destinationPath}. {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if we can write to this folder or not
        /// Will create a temporary file and the remove it.
        /// </summary>
        public static bool IsFolderWritable(string folderPath, out string reason)
        {
            reason = string.Empty;

            if(!Directory.Exists(folderPath))
            {
                reason = "Folder does not exist";
                return false;
            }

            string tempFile = null;

            // Only UnauthorizedAccessException and IOException turn into false with a reason; any
            // other exception propagates.
            try
            {
                // The random name avoids existing files, and CreateNew fails rather than opening a
                // file that does exist.
                tempFile = Path.Combine(folderPath, Path.GetRandomFileName());

                // Create and make sure file is deleted on dispose.
                using (var fs = new FileStream(tempFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                    // No need to write nothing.
                }
            }
            catch (UnauthorizedAccessException)
            {
                reason = "Folder is not writable";
                return false;
            }
            catch (IOException)
            {
                reason = "Folder is not accessible";
                return false;
            }
            finally
            {
                // DeleteOnClose normally removes the file on dispose. This second delete covers a
                // file left behind, and its own errors are ignored.
                if (tempFile != null && File.Exists(tempFile))
                    try { File.Delete(tempFile); } catch { }
            }

            return true;
        }
    }
}
