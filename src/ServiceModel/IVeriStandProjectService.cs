/*
 * Declares an asynchronous runtime service over a legacy VeriStand project. It covers setting the
 * project up from a Project, deploying and undeploying, and showing and closing its workspace. It
 * also launches legacy tools, a TDMS viewer, System Explorer and LabVIEW dialogs, and replaces,
 * saves and closes project content.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.ServiceModel
{
    public interface IVeriStandLegacyProjectService : IRunTimeService
    {
        bool IsValid { get; }

        Task<bool> InitializeProjectAsync(Project project);

        Task DeployAsync();

        Task UndeployAsync();

        bool IsActiveProject();

        /// <summary>
        /// The result is returned as a System.IntPtr rather than a managed object.
        /// </summary>
        Task<System.IntPtr> ShowWorkspaceAsync();

        Task CloseWorkspaceAsync();

        Task LaunchLegacyToolAsync(string tool, string windowName);

        Task LaunchTDMSViewerAsync(string fileName);

        Task UpdateParentWindowForLabVIEWAsync(Window window);

        Task LaunchLabVIEWOptionsAsync(DocumentEditSite editSite);

        Task ForceLabVIEWtoReloadPreferencesAsync();

        Task LaunchLegacyWorkspaceToolsDialogAsync(DocumentEditSite editSite);

        /// <summary>
        /// This and the workspace replacement below take an edit site and return a string.
        /// </summary>
        Task<string> ReplaceCalibrationInLegacyProjectAsync(DocumentEditSite editSite);

        Task<string> ReplaceWorkspaceInLegacyProjectAsync(DocumentEditSite editSite);

        /// <summary>
        /// Unlike the two replacements above, takes a full file path and returns no value.
        /// </summary>
        Task ReplaceSystemDefinitionInLegacyProjectAsync(string fullFilePath);

        Task SaveLegacyProjectAsync();

        Task<IEnumerable<string>> GetLegacyActiveToolsAsync();

        Task AbortLegacyToolAsync(string toolName);

        /// <summary>
        /// The bool argument says whether the system definition may be edited, and the initial node
        /// path is passed along with it.
        /// </summary>
        Task<bool> LaunchSystemExplorerAsync(bool canEditSystemDefinition, string initialNodePath, DocumentEditSite editSite);

        Task CloseProjectAsync();

        Task SetProjectPropertiesAsync(string gateway, int deployTimeout);

        Task ConnectAsync();
    }
}
