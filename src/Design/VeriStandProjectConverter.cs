using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core.IO;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Converts a legacy VeriStand project (.nivsproj, VeriStand 2018 and prior) to a project of this editor.
    /// The new project is made from the default project template beside the legacy project, with the same name;
    /// its active system definition is the one the legacy project names. The legacy project stays where it is: the
    /// new project finds it by name (see <see cref="ServiceModel.VeriStandLegacyProjectService.GetLegacyProjectPath"/>).
    /// A legacy project that was converted before is opened instead.
    /// </summary>
    internal static class VeriStandProjectConverter
    {
        /// <summary>
        /// The name of the project template new projects are made from.
        /// </summary>
        internal const string DefaultProjectTemplateName = "Default Project";

        /// <summary>
        /// The type GUID of the system definition item of a legacy project.
        /// </summary>
        private const string SystemDefinitionItemTypeGuid = "3a41ca74-36ec-4aff-9219-9d05c8f91208";

        /// <summary>
        /// Converts the legacy project, or opens the project converted from it before.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="legacyProjectPath">The full path to the legacy .nivsproj project.</param>
        /// <returns>A task, encapsulating the opened project (null when the project could not be made).</returns>
        public static async Task<Project> ConvertAsync(ICompositionHost host, string legacyProjectPath)
        {
            // A null or empty path is rejected the same way as a missing file, before any path is
            // derived from it.
            if (string.IsNullOrEmpty(legacyProjectPath) || !LongPathFile.Exists(legacyProjectPath))
            {
                throw new FileNotFoundException("The legacy project was not found.", legacyProjectPath);
            }

            string projectPath = GetConvertedProjectPath(legacyProjectPath);
            // A project converted before is reopened rather than recreated, so converting again
            // never overwrites changes made to it since.
            if (LongPathFile.Exists(projectPath))
            {
                IDocumentManager documentManager = host.GetSharedExportedValue<IDocumentManager>();
                // The first argument is true only when a project is active and is not the default
                // one; with no active project the null result is unequal to false, so it is false.
                return await documentManager.OpenProjectAsync(documentManager.ActiveProject?.IsDefault == false, null, projectPath);
            }

            if (!TryGetDefaultProjectTemplatePath(out string templatePath))
            {
                // The file name in the exception is the expected template name, not a searched
                // path.
                throw new FileNotFoundException("The default project template was not found.", DefaultProjectTemplateName + VeriStandApplicationFeatureSet.FileExtension);
            }

            // When no system definition is found, an empty path is passed and the new project is
            // still created.
            return await host.CreateProjectAsync(templatePath, projectPath, GetSystemDefinitionPath(legacyProjectPath));
        }

        /// <summary>
        /// The path of the project converted from the legacy project: beside it, with the same name.
        /// </summary>
        /// <param name="legacyProjectPath">The full path to the legacy .nivsproj project.</param>
        /// <returns>The full path of the .nivsprj project.</returns>
        internal static string GetConvertedProjectPath(string legacyProjectPath)
        {
            // For example, C:\Rigs\Bench.nivsproj becomes C:\Rigs\Bench.nivsprj, in the same
            // folder.
            return LongPath.ChangeExtension(legacyProjectPath, VeriStandApplicationFeatureSet.FileExtension);
        }

        /// <summary>
        /// The system definition the legacy project names; else a system definition of the same name beside it; else none.
        /// </summary>
        /// <param name="legacyProjectPath">The full path to the legacy .nivsproj project.</param>
        /// <returns>The full path of the system definition, or <see cref="string.Empty"/>.</returns>
        internal static string GetSystemDefinitionPath(string legacyProjectPath)
        {
            // A null directory becomes empty so that relative paths can still be resolved below.
            string legacyProjectDirectory = LongPath.GetDirectoryName(legacyProjectPath) ?? string.Empty;
            var legacyProject = new DocumentType();
            // A legacy project that fails to load is not an error here; the error message is
            // dropped and the same-named fallback is tried.
            if (legacyProject.LoadSystemStorageFile(legacyProjectPath, string.Empty, out string errorMessage))
            {
                // The search is recursive, and only the first matching item is used.
                var systemDefinitionItem = legacyProject.Item.FindNodeMatchGUID(SystemDefinitionItemTypeGuid, true).FirstOrDefault();
                if (systemDefinitionItem != null
                    && systemDefinitionItem.GetDependentFileValue("Path", out string path, out DependentFilePropertyType type, out string relativeTo, out bool isSymbolicPath, out string symbolicPath, out string name, out string absolutePath)
                    && !string.IsNullOrEmpty(path))
                {
                    // Relative paths are resolved against the legacy project's folder, not the
                    // working directory.
                    string systemDefinitionPath = Utilities.PathTypePairToAbsolutePath(path, type, legacyProjectDirectory);
                    // A system definition that is named but no longer exists falls through to the
                    // fallback.
                    if (LongPathFile.Exists(systemDefinitionPath))
                    {
                        return systemDefinitionPath;
                    }
                }
            }

            // For example, C:\Rigs\Bench.nivsproj looks for C:\Rigs\Bench.nivssdf.
            string sameNamedSystemDefinitionPath = LongPath.ChangeExtension(legacyProjectPath, ".nivssdf");
            return LongPathFile.Exists(sameNamedSystemDefinitionPath) ? sameNamedSystemDefinitionPath : string.Empty;
        }

        /// <summary>
        /// Finds the default project template, which ships in a folder below the assemblies (both -dev and installed modes).
        /// </summary>
        /// <param name="templatePath">The full path of the template's .nivsprj, or null.</param>
        /// <returns>True if the template was found.</returns>
        private static bool TryGetDefaultProjectTemplatePath(out string templatePath)
        {
            string assemblyDirectory = LongPath.GetDirectoryName(typeof(VeriStandProjectConverter).Assembly.Location);
            // All subfolders are searched, so any project file below the assembly folder is a
            // candidate.
            string[] projectTemplatePaths = LongPathDirectory.GetFiles(assemblyDirectory, "*" + VeriStandApplicationFeatureSet.FileExtension, SearchOption.AllDirectories);
            // The match is on the file name alone, compared case-sensitively; if several match,
            // whichever the listing returns first wins.
            templatePath = projectTemplatePaths?.FirstOrDefault(p => LongPath.GetFileNameWithoutExtension(p) == DefaultProjectTemplateName);
            return templatePath != null;
        }
    }
}
