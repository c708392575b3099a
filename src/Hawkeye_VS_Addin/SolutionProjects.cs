/*
 * Collects the on-disk files of every project in the open solution and reduces each project's
 * files to a few root folders with their extensions. GatherProjectInfo walks the solution's
 * projects, and AddProject follows solution folders down to nested projects. AddFiles gathers
 * files through each project's item tree, and GetLocations, with IsInFolder, builds the locations
 * from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// Reads the projects of the open solution for ProjectSelectionWindow.
    /// </summary>
    public static class SolutionProjects
    {
        /// <summary>
        /// Adds a ProjectInfo for each project of the solution, also those inside solution folders.
        /// </summary>
        public static void GatherProjectInfo(ref List<ProjectInfo> projInfos)
        {
            // EnvDTE must be used on the UI thread, so each method here checks it first.
            ThreadHelper.ThrowIfNotOnUIThread();
            DTE dte = Package.GetGlobalService(typeof(SDTE)) as DTE;
            // Without a DTE or a solution, the list stays as the caller passed it; projects are
            // only ever appended to it.
            if (dte == null || dte.Solution == null)
            {
                return;
            }

            foreach (Project project in dte.Solution.Projects)
            {
                AddProject(project, projInfos);
            }
        }

        private static void AddProject(Project project, List<ProjectInfo> projInfos)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // A solution folder has no files of its own; only its items that wrap a nested project
            // are followed.
            if (project.Kind == ProjectKinds.vsProjectKindSolutionFolder)
            {
                foreach (ProjectItem item in project.ProjectItems)
                {
                    if (item.SubProject != null)
                    {
                        AddProject(item.SubProject, projInfos);
                    }
                }
                return;
            }

            List<string> files = new List<string>();
            AddFiles(project.ProjectItems, files);
            ProjectInfo projInfo = new ProjectInfo();
            projInfo.m_groupName = project.Name;
            projInfo.m_locations = GetLocations(files);
            projInfos.Add(projInfo);
        }

        private static void AddFiles(ProjectItems items, List<string> files)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (items == null)
            {
                return;
            }

            foreach (ProjectItem item in items)
            {
                // FileNames is indexed from 1 up to FileCount. File.Exists is false for
                // directories, so folder items add no file themselves, but their children are
                // still visited below.
                for (short i = 1; i <= item.FileCount; i++)
                {
                    string file = item.FileNames[i];
                    if (File.Exists(file))
                    {
                        files.Add(file);
                    }
                }
                AddFiles(item.ProjectItems, files);
            }
        }

        /// <summary>
        /// The root folders that hold the files, each with the extensions of the files below it.
        /// </summary>
        internal static List<LocationInfo> GetLocations(List<string> files)
        {
            List<LocationInfo> locations = new List<LocationInfo>();
            // Shortest folders come first, so a parent is seen before its subfolders: of src, src2
            // and src\deep, the first two become locations and src\deep is skipped because it lies
            // under src.
            foreach (string folder in files.Select(Path.GetDirectoryName).Distinct().OrderBy(folder => folder.Length))
            {
                if (!locations.Any(location => IsInFolder(folder, location.m_path)))
                {
                    locations.Add(new LocationInfo(folder));
                }
            }

            foreach (string file in files)
            {
                // A location is always found, since each file's folder is either a location or
                // lies under one. Extensions are lowercased and kept once each, in the order the
                // files are met; a file without an extension adds none.
                LocationInfo location = locations.First(root => IsInFolder(Path.GetDirectoryName(file), root.m_path));
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension.Length > 0 && !location.m_extensions.Contains(extension))
                {
                    location.m_extensions.Add(extension);
                }
            }
            return locations;
        }

        private static bool IsInFolder(string folder, string root)
        {
            // The trailing separator keeps src2 from counting as inside src. Trimming first avoids
            // a doubled separator when the root already ends in one.
            string rootWithSeparator = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return folder.Equals(root, StringComparison.OrdinalIgnoreCase) || folder.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase);
        }
    }
}
