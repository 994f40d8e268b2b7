using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Interface for calls from the CommandLineProjectInitializer into the project.
    /// Allows tests to substitute a mock or fake project without the whole WPF application plumbing.
    /// </summary>
    internal interface ICommandLineProjectInitializerHelper
    {
        /// <summary>
        /// Whether there is a project open
        /// </summary>
        bool IsProjectActive { get; }

        /// <summary>
        /// Path to the VSProj of the project that is open, or null if no project is open
        /// </summary>
        string ActiveProjectPath { get; }

        /// <summary>
        /// Path to the legacy .vxm of the project that is open, or null if no project is open or the project isn't a legacy one.
        /// </summary>
        string ActiveProjectLegacyProjectPath { get; }

        /// <summary>
        /// Whether a project is CONNECTED or CONNECTING with the model.
        /// </summary>
        bool IsConnectedOrConnecting { get; }

        /// <summary>
        /// The UI screen mode - see ScreenInteractionChange definition for references
        /// </summary>
        ScreenInteractionChange OperateScreen { get; set; }

        /// <summary>
        /// Whether to disable the deploy keyboard shortcuts - see references to WPFKeyBindingDisabler for details
        /// </summary>
        bool AreDeployKeyboardShortcutsDisabled { get; set; }

        /// <summary>
        /// Whether a file exists. We could have added a service for file operations, but this single file check did not justify
        /// a whole new service; might add more here later.
        /// </summary>
        /// <param name="filePath">The path to check</param>
        /// <returns>True if the file is there, false otherwise; if the user doesn't have the permission to list the containing directory returns false too</returns>
        bool FileExists(string filePath);

        /// <summary>
        /// Opens the VeriStand project at the given path.
        /// </summary>
        /// <param name="projectPath">The path to a .vsproj project.</param>
        Task OpenProjectAsync(string projectPath);

        /// <summary>
        /// Creates a new project with the given project path and system definition.
        /// </summary>
        /// <param name="projectPath">The path to the new .vsproj project.</param>
        /// <param name="systemDefinitionPath">The path to an existing system definition to use for the new project.</param>
        Task CreateProjectAsync(string projectPath, string systemDefinitionPath);

        /// <summary>
        /// Closes the project.
        /// </summary>
        /// <returns>True if the project was actually closed, false if the user cancelled closing the project.</returns>
        Task<bool> CloseProjectAsync();

        /// <summary>
        /// Converts a legacy project to a .vsproj with a new .vsd system definition.
        /// </summary>
        /// <param name="legacyProjectPath">The path to a legacy .vxm project.</param>
        Task ConvertLegacyProjectAsync(string legacyProjectPath);

        /// <summary>
        /// Sets the active system definition for the project and loads its contents in the project.
        /// </summary>
        /// <param name="path">The path to the .vsd system definition in the project.</param>
        Task SetAndLoadActiveSystemDefinitionAsync(string path);

        /// <summary>
        /// Sets the active gateway name for the open project
        /// </summary>
        /// <param name="gateway">The gateway name</param>
        void SetGateway(string gateway);

        /// <summary>
        /// Connects to the project's gateway.
        /// </summary>
        Task ConnectAsync();

        /// <summary>
        /// Disconnects from the project's gateway.
        /// </summary>
        Task DisconnectAsync();

        /// <summary>
        /// Deploys the project.
        /// </summary>
        Task DeployAsync();

        /// <summary>
        /// Undeploys the project.
        /// </summary>
        Task UndeployAsync();
    }
}
