using System;
using System.Globalization;
using NationalInstruments.Core.IO;
using NationalInstruments.Composition;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Helper methods for shadow files
    /// </summary>
    public static class FilePathHelper
    {
        /// <summary>
        /// Gets a unique file path given the input file path and a timestamp, and creates its parent directory
        /// </summary>
        /// <param name="filePath">The path of the file to alter</param>
        /// <param name="directoryPath">True if the path represents a directory</param>
        /// <returns>A unique file path</returns>
        public static string GenerateAndCreateUniquePath(string filePath, bool directoryPath)
        {
            string uniquePath = GenerateUniquePath(filePath, DateTime.Now, directoryPath);
            // Only the parent is created. When directoryPath is true, the unique directory itself
            // is not created. A path with no parent gives null and nothing is created.
            string pathToCreate = LongPath.GetDirectoryName(uniquePath);
            if (pathToCreate != null)
            {
                LongPathDirectory.CreateDirectory(pathToCreate);
            }
            return uniquePath;
        }

        /// <summary>
        /// Gets a unique name
        /// </summary>
        public static string GenerateUniquePath(string filePath, bool directoryPath)
        {
            return GenerateUniquePath(filePath, DateTime.Now, directoryPath);
        }

        /// <summary>
        /// Gets a unique file path given the input file path whose name is also unique
        /// in the currently active project.
        /// </summary>
        /// <param name="filePath">The path of the file to alter</param>
        /// <param name="host">A CompositionHost.</param>
        /// <returns>A unique file path</returns>
        public static string GenerateUniquePathToProject(string filePath, ICompositionHost host)
        {
            return GenerateUniquePathCore(filePath, DateTime.Now, false, host, true);
        }

        /// <summary>
        /// Gets a unique file path given the input file path and a timestamp
        /// </summary>
        /// <param name="filePath">The path of the file to alter</param>
        /// <param name="time">The timestamp</param>
        /// <param name="directoryPath">True if the path represents a directory</param>
        /// <returns>A unique file path</returns>
        public static string GenerateUniquePath(string filePath, DateTime time, bool directoryPath)
        {
            return GenerateUniquePathCore(filePath, time, directoryPath, null, false);
        }

        /// <summary>
        /// Placeholders get unpadded numbers, so month 3 and day 5 become "3" and "5", not "03" and
        /// "05".
        /// </summary>
        private static string GenerateUniquePathCore(string filePath, DateTime time, bool directoryPath, ICompositionHost host, bool makeUniqueToProject)
        {
            filePath = filePath.Replace("{Year}", time.Year.ToString(CultureInfo.InvariantCulture));
            filePath = filePath.Replace("{Month}", time.Month.ToString(CultureInfo.InvariantCulture));
            filePath = filePath.Replace("{Day}", time.Day.ToString(CultureInfo.InvariantCulture));
            filePath = filePath.Replace("{Hour}", time.Hour.ToString(CultureInfo.InvariantCulture));
            filePath = filePath.Replace("{Minute}", time.Minute.ToString(CultureInfo.InvariantCulture));
            filePath = filePath.Replace("{Second}", time.Second.ToString(CultureInfo.InvariantCulture));

            Project project = null;
            if (host != null)
            {
                // A project is looked up only when a host is given. Without one, project
                // uniqueness is treated as satisfied.
                host.InvokeIfNecessary(() => project = host.GetSharedExportedValue<IDocumentManager>().ActiveProject, "GenerateUniquePathCore");
            }

            bool found = false;
            string extension = LongPath.GetExtension(filePath);
            // The suffix goes before the extension, so "run.tdms" tries "run.tdms", then
            // "run_1.tdms", then "run_2.tdms". This also applies to a directory named "data.v2".
            string tempFilePath = filePath.Substring(0, filePath.Length - extension.Length);
            int count = 1;
            while (!found)
            {
                bool uniqueInProject = true;
                if (project != null)
                {
                    host.InvokeIfNecessary(() => uniqueInProject = project.IsNameUniqueInProject(LongPath.GetFileName(tempFilePath + extension)), "GenerateUniquePathCore");
                }
                // A file must be absent on disk and, if makeUniqueToProject, unique in the
                // project. A directory only has to be absent as a directory; the project is not
                // consulted.
                if ((!LongPathFile.Exists(tempFilePath + extension) && !directoryPath && (!makeUniqueToProject || uniqueInProject)) || (directoryPath && !LongPathDirectory.Exists(tempFilePath + extension)))
                {
                    found = true;
                    filePath = tempFilePath;
                }
                else
                {
                    // Each candidate is rebuilt from the original stem, so suffixes never pile up
                    // like "_1_2". The loop has no upper bound.
                    tempFilePath = filePath.Substring(0, filePath.Length - extension.Length) + "_" + count;
                    count++;
                }
            }
            return filePath + extension;
        }
        
    }
}
