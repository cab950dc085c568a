/*
 * Turns design-time command-line arguments into the folder that holds a database file. The first
 * argument is taken as the folder path and the folder is created if missing, while an empty
 * argument list gives an empty path. Subclasses build the concrete context in CreateDbContext.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using DalveRix.Logging;
using Microsoft.EntityFrameworkCore.Design;

namespace iXProcess.Database
{
    abstract class BaseDesignTimeDbContextFactory<T> : IDesignTimeDbContextFactory<T> where T : DbContext
    {
        public abstract T CreateDbContext(string[] args);

        protected string GetFolderPath(string[] args)
        {
            string folderPath = "";
            // With no arguments the empty path is returned, so a file name built as path plus
            // "\Previews.db" becomes just "\Previews.db".
            if (args.Length == 0)
            {
                return folderPath;
            }
            folderPath = args[0];
            EnsureFolderCreated(folderPath);
            return folderPath;
        }

        /// <summary>
        /// A failure to create the folder is only logged, and GetFolderPath still returns the path.
        /// </summary>
        private void EnsureFolderCreated(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("BaseDesignTimeDbContextFactory: failed creating project folder at " + folderPath + ". " + ex.Message);
            }
        }
    }
}
