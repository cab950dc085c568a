/*
 * Sorts a set of file paths by the project each one names. Only ".txt" files are read, and the
 * project is the trimmed text after the first line that starts with "Project:", matched without
 * regard to case. Paths are grouped by project, also ignoring case. Files that name no project, or
 * are not ".txt", go into a separate list, while unreadable files are logged and left out of every
 * list. One method picks the largest group; the other orders all groups by size and name.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;
using DalveRix.Logging;

namespace ObvoNo.Model.Readers;

public static class IgiEoLogProjectValidator
{
    /// <summary>
    /// Returns the project with the most files, that project's files, the files of all other
    /// projects together, and the files with no project.
    /// </summary>
    public static (string majorityProject, List<string> filesForMajorityProject, List<string> filesForDifferingProjects, List<string> filesWithNoProject) ClassifyFilesForSingleProject(IEnumerable<string> filePaths)
    {
        var projectToPaths = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var filesWithNoProject = new List<string>();

        // Iterate through files to extract project and classify
        foreach (var path in filePaths)
        {
            string? foundProject = null;

            // Only read the first lines if it's a .txt (we look for “Project:” line)
            if (path.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                // Reading stops at the first "Project:" line, so later lines are never read;
                // "Project:  Alpha " gives "Alpha".
                try
                {
                    foreach (var line in File.ReadLines(path))
                    {
                        if (line.StartsWith("Project:", StringComparison.OrdinalIgnoreCase))
                        {
                            foundProject = line["Project:".Length..].Trim();
                            break;
                        }
                    }
                }

                catch (Exception ex)
                {
                    Logger.LogError($"Could not read '{path}': {ex.Message}");
                    // An unreadable file is skipped entirely, so it is counted neither as a
                    // project file nor as one without a project.
                    continue;
                }
            }

            // A "Project:" line with nothing after it counts as no project.
            if (!string.IsNullOrWhiteSpace(foundProject))
            {
                if (!projectToPaths.TryGetValue(foundProject, out var list))
                {
                    list = [];
                    projectToPaths[foundProject] = list;
                }
                list.Add(path);
            }
            else
            {
                filesWithNoProject.Add(path);
            }
        }

        // Majority by extracted project
        var majority = projectToPaths.OrderByDescending(kvp => kvp.Value.Count).FirstOrDefault();
        // When no file names a project, FirstOrDefault returns a default pair, so the project is
        // null, its file list is empty, and the differing list is empty too.
        var majorityProject = majority.Key;
        var filesForMajorityProject = majority.Value ?? [];

        var filesForDifferingProjects = projectToPaths
            .Where(kvp => !kvp.Key.Equals(majorityProject, StringComparison.OrdinalIgnoreCase))
            .SelectMany(kvp => kvp.Value)
            .ToList();

        return (majorityProject, filesForMajorityProject, filesForDifferingProjects, filesWithNoProject);
    }


    /// <summary>
    /// Returns every project ordered by group size and then name, all project files concatenated in
    /// that order so each project's files stay together, and the files with no project.
    /// </summary>
    public static (List<string> uniqueProjects, List<string> orderedFilePaths, List<string> filesWithoutProjects)
        ClassifyFilesForMultipleProjects(IEnumerable<string> filePaths)
    {
        // Dictionary: project string -> list of file paths
        var projectToPaths = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var uniqueProjects = new List<string>();
        var filesWithoutProjects = new List<string>();

        foreach (var path in filePaths)
        {
            string? foundProject = null;

            if (path.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    foreach (var line in File.ReadLines(path))
                    {
                        if (line.StartsWith("Project:", StringComparison.OrdinalIgnoreCase))
                        {
                            foundProject = line["Project:".Length..].Trim();
                            break;
                        }
                    }

                    // Filled in the same pass as the dictionary below, so every entry here has a
                    // dictionary group.
                    if (!string.IsNullOrWhiteSpace(foundProject))
                    {
                        // Keeps the spelling seen first; this list ignores case as the
                        // dictionary does, so other casings never add a second entry.
                        if (!uniqueProjects.Contains(foundProject, StringComparer.OrdinalIgnoreCase))
                            uniqueProjects.Add(foundProject);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError($"Could not read '{path}': {ex.Message}");
                    continue;
                }
            }

            if (!string.IsNullOrWhiteSpace(foundProject))
            {
                if (!projectToPaths.TryGetValue(foundProject, out var list))
                {
                    list = [];
                    projectToPaths[foundProject] = list;
                }
                list.Add(path);
            }
            else
            {
                filesWithoutProjects.Add(path);
            }
        }

        // Order the projects by their group size (descending), then by name,
        // and build the file paths in that project order
        var orderedProjects = uniqueProjects
            .OrderByDescending(kvp => projectToPaths[kvp].Count)
            .ThenBy(kvp => kvp)
            .ToList();

        var orderedFilePaths = new List<string>();
        foreach (var project in orderedProjects)
        {
            // Always finds the group, since each listed project was added to the dictionary in the
            // same pass.
            if (projectToPaths.TryGetValue(project, out var paths))
            {
                orderedFilePaths.AddRange(paths);
            }
        }

        return (orderedProjects, orderedFilePaths, filesWithoutProjects);
    }

    
}
