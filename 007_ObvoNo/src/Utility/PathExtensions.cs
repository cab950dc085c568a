using System;
using System.Linq;

namespace ObvoNo.Utility
{
    public static class PathExtensions
    {
        /// <summary>
        /// Returns the folder path from the given full path.
        /// Asssumes a backslash as the delimiter of the folder path.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public static string GetFolderPath(this string fullPath)
        {
            // Null and empty input are rejected here, before any searching.
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentException("Full path cannot be null or empty.", nameof(fullPath));
            }

            int query = fullPath.LastIndexOf('\\');
            // With no backslash present, the whole input is returned as the folder path.
            if (query == -1)
            {
                return fullPath;
            }

            // Drops the trailing backslash and the file name, so "a\\b\\c.txt" gives "a\\b".
            return fullPath.Substring(0, query);
        }
    }
}
