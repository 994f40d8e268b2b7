using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Service for renaming (opening, save, close, re-open) project elements for Veristand project.
    /// </summary>
    public class VeriStandRootProjectItemInfoService : ProjectRootItemInfoService
    {
        /// <summary>
        /// Identifies the project node inside the legacy project file. The lookup below searches
        /// for it recursively.
        /// </summary>
        private const string ProjectSectionGuid = "53735ba2-ebbf-4751-b2f2-531478d45887";

        /// <summary>
        /// Specifies whether item supports rename operation.
        /// </summary>
        /// <remarks>
        /// Will return true only when a connection to the legacy project service
        /// can be made which ensures rename is blocked in runtime mode.
        /// </remarks>
        public override bool CanRename
        {
            get
            {
                // Ties rename to the legacy service being reachable, which is how rename is
                // blocked in runtime mode.
                return VeriStandInterop.CanConnectToLegacyProjectService(Host);
            }
        }

        /// <inheritdoc />
        public override async Task RenameAsync(ProjectItemViewModel projectItemViewModel, string name)
        {
            // The base rename runs first, so Project.ProjectFileName already holds the new name
            // when the legacy side is updated.
            await base.RenameAsync(projectItemViewModel, name).ConfigureAwait(true);
            await RenameLegacyProjectAsync(Project);
        }

        private static async Task RenameLegacyProjectAsync(Project project)
        {
            try
            {
                // Projects without a legacy project envoy are renamed only on the next-gen side.
                var legacyProjectEnvoy = project.GetLegacyProjectEnvoy();
                if (legacyProjectEnvoy != null)
                {
                    var legacyProjectService = VeriStandInterop.GetLegacyProjectService(project.Host);

                    // Save the legacy system definition and project files and then close the project and rename the project file
                    await legacyProjectService.SaveLegacyProjectAsync().ConfigureAwait(true);
                    // The legacy file takes the new next-gen file name with its extension swapped
                    // to .nivsproj, e.g. MyRig.<ext> becomes MyRig.nivsproj.
                    var newName = LongPath.ChangeExtension(project.ProjectFileName, ".nivsproj");
                    // The project is closed before the file rename and reopened at the end. An
                    // exception between the two leaves it closed.
                    await legacyProjectService.CloseProjectAsync().ConfigureAwait(true);
                    await ProjectItemFileHelpers.RenameAsync(legacyProjectEnvoy, newName).ConfigureAwait(true);

                    // Update the system definition path in the legacy project because renaming from next-gen will change the file path of the
                    // next-gen project but not the one in the legacy project
                    RenameNextGenProjectInLegacyFile(legacyProjectEnvoy.GetFilePath(), project.ProjectFileName);

                    // Re-open the system definition drill-down
                    await legacyProjectService.InitializeProjectAsync(project);
                }
            }
            // Treat any exception like a cancel (just do not rename the project) and show the exception.
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // Only exceptions accepted by ShouldExceptionBeCaught are shown here. The next-gen
                // rename done by the base call is not undone.
                Core.NIMessageBox.Show(ex.ToString(), "Error renaming project");
            }
        }

        private static void RenameNextGenProjectInLegacyFile(string legacyProjectFilePath, string nextGenProjectFileName)
        {
            using (var documentType = new DocumentType())
            {
                // A load failure aborts the update with the loader's message. Nothing in the file
                // has changed at that point.
                if (!documentType.LoadProjectXMLFile(legacyProjectFilePath, out string message, out _))
                {
                    throw new OperationCanceledException("Failed to load legacy project. Details: " + message);
                }

                // Only the first matching node is updated, even if the GUID appears more than
                // once.
                var projectSection = documentType.Item.FindNodeMatchGUID(ProjectSectionGuid, true).FirstOrDefault();

                if (projectSection == null)
                {
                    // Without a project node nothing is changed and the file is not saved.
                    return;
                }

                projectSection.Name = nextGenProjectFileName;

                // Keeps the directory part of the stored path and joins the new name to it. All
                // other dependent-file values are written back unchanged.
                if (projectSection.GetDependentFileValue("Path", out var path, out var type, out var sdfPartDir, out var isSearchable, out var extraValue1, out var extraValue2, out var extraValue3))
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        string newPath = LongPath.Combine(LongPath.GetDirectoryName(path), nextGenProjectFileName);
                        projectSection.SetDependentFileValue("Path", newPath, type, sdfPartDir, isSearchable, extraValue1, extraValue2, extraValue3);
                        // Saving happens only when the path was rewritten. A renamed node with an
                        // empty path is not saved.
                        if (!documentType.SaveSystemStorageFile(out message))
                        {
                            throw new OperationCanceledException("Failed to save updated legacy project. Details: " + message);
                        }
                    }
                }
            }
        }
    }
}
