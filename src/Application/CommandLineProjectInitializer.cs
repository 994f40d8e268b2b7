/*
 * Applies command-line arguments to the running application and its project. Each call to
 * ApplyCommandLineAsync takes a turn on a priority critical section, parses the arguments once
 * into an Implementation, and then works in order. It sets screen mode and the deploy-shortcut
 * flag, opens, creates or converts a project, and finally applies gateway, system definition and
 * connect or deploy actions to whichever project is then active. All environment access goes
 * through ICommandLineProjectInitializerHelper: composition supplies HelperImplementation, while
 * CreateForTesting takes any helper. HelperImplementation keeps screen mode and the shortcut flag
 * in static fields and replaces its host after a successful project close.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Hanldes command-line calls into VeriStand.NET
    /// </summary>
    [Export(typeof(CommandLineProjectInitializer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CommandLineProjectInitializer
    {
        /// <summary>
        /// Composition builds the one shared instance through this constructor
        /// (CreationPolicy.Shared), wrapping the host in the real helper.
        /// </summary>
        [ImportingConstructor]
        private CommandLineProjectInitializer([Import]ICompositionHost host)
            : this(new HelperImplementation(host))
        {
        }

        /// <summary>
        /// Serializes project handling: ApplyCommandLineAsync holds a turn for its whole run, and
        /// other code can queue behind it through WaitForTurnAsync.
        /// </summary>
        private PriorityCriticalSection ProjectHandlingSemaphore { get; }
            = new PriorityCriticalSection();

        private CommandLineProjectInitializer(ICommandLineProjectInitializerHelper helper)
        {
            Helper = helper;
        }

        /// <summary>
        /// Returns the container's shared export, so every caller uses the same critical section.
        /// </summary>
        internal static CommandLineProjectInitializer GetFrom(ICompositionHost host)
        {
            return host.GetSharedExportedValue<CommandLineProjectInitializer>();
        }

        /// <summary>
        /// Skips composition so a test can pass its own helper; such an instance has its own
        /// critical section, separate from the shared one.
        /// </summary>
        internal static CommandLineProjectInitializer CreateForTesting(ICommandLineProjectInitializerHelper helper)
        {
            return new CommandLineProjectInitializer(helper);
        }

        /// <summary>
        /// The proxy through which this class can interact with the real or mock VeriStand environment as needed.
        /// </summary>
        internal ICommandLineProjectInitializerHelper Helper { get; }

        /// <summary>
        /// Reads IsHeld on the critical section, so it is also true while a caller of
        /// WaitForTurnAsync holds a turn for other work.
        /// </summary>
        internal bool IsProjectLoading => ProjectHandlingSemaphore.IsHeld;

        /// <summary>
        /// The returned object releases the turn when disposed, so callers must dispose it or later
        /// command lines wait indefinitely.
        /// </summary>
        internal async Task<IDisposable> WaitForTurnAsync()
        {
            return await ProjectHandlingSemaphore.WaitForTurnAsync();
        }

        /// <summary>
        /// Handle all command line actions received since the last call of this method. 
        /// </summary>
        /// <param name="arguments">The command line arguments from, in practice, Environment.GetCommandLineArgs().</param>
        internal async Task ApplyCommandLineAsync(CommandLineArguments arguments)
        {
            // A command line that arrives while another is still being applied waits here until
            // the first call releases its turn.
            using (await WaitForTurnAsync())
            {
                // A new Implementation per call captures this call's arguments, so no parsed state
                // carries over to the next call.
                Implementation implementation = new Implementation(Helper, arguments);
                await implementation.ApplyCommandLineAsync();
            }
        }


        private class Implementation
        {
            internal Implementation(ICommandLineProjectInitializerHelper helper, CommandLineArguments arguments)
            {
                Helper = helper;



                // The null fallback lets ?? fall through to the second name, because the default
                // fallback is the empty string. With only "openProject" given, its value is used.
                // With neither name given, ProjectPath is empty.
                ProjectPath = GetStringArgument(arguments, "nivsprj", null) ?? GetStringArgument(arguments, "openProject");
                Gateway = GetStringArgument(arguments, "gateway");
                SystemDefinitionPath = GetStringArgument(arguments, "sysDef");
                Connect = arguments.ContainsArgument("connect");
                Disconnect = arguments.ContainsArgument("disconnect");
                Deploy = arguments.ContainsArgument("deploy");
                Undeploy = arguments.ContainsArgument("undeploy");
                DisableDeployKeyboardShortcuts = arguments.ContainsArgument("nodeploykeys");

                // Absent or empty gives the empty string, so the EndsWith call below never sees
                // null.
                string openDocumentPath = GetStringArgument(arguments, "openDocument");

                // If operate and edit flags are both present, operate wins. With neither present,
                // OperateScreen keeps the enum's default value.
                if (arguments.ContainsArgument("operateScreen") || arguments.ContainsArgument("operateOnly"))
                {
                    OperateScreen = ScreenInteractionChange.Operate;
                }
                else if (arguments.ContainsArgument("editScreen"))
                {
                    OperateScreen = ScreenInteractionChange.Edit;
                }

                // Only a path ending in .nivsproj, in any letter case, counts as a legacy project.
                // For example "a.NIVSPROJ" is kept, while "a.nivsprj" gives an empty string.
                LegacyProjectPath = openDocumentPath.EndsWith(".nivsproj", StringComparison.OrdinalIgnoreCase) ? openDocumentPath : string.Empty;
            }

            private ICommandLineProjectInitializerHelper Helper { get; }

            private string ProjectPath { get; }
            private string LegacyProjectPath { get; }
            private string Gateway { get; }
            private string SystemDefinitionPath { get; }
            private bool Connect { get; }
            private bool Disconnect { get; }
            private bool Deploy { get; }
            private bool Undeploy { get; }
            private bool DisableDeployKeyboardShortcuts { get; }
            private ScreenInteractionChange OperateScreen { get; }

            /// <summary>
            /// The TryGetArgument result is ignored, so a missing argument and an empty value both
            /// return the fallback.
            /// </summary>
            private static string GetStringArgument(CommandLineArguments arguments, string argumentName, string fallback = "")
            {
                arguments.TryGetArgument(argumentName, out string value);
                return string.IsNullOrEmpty(value) ? fallback : value;
            }

            internal async Task ApplyCommandLineAsync()
            {
                // Assigns only when a mode was requested and differs from the current one, so the
                // setter's side effect on edit mode runs only on a real change.
                if (OperateScreen != ScreenInteractionChange.NoChange && Helper.OperateScreen != OperateScreen)
                {
                    Helper.OperateScreen = OperateScreen;
                }

                // This step only ever turns the flag on. Omitting the argument later does not
                // clear it, and the real helper keeps it in a static field.
                if (DisableDeployKeyboardShortcuts)
                {
                    Helper.AreDeployKeyboardShortcutsDisabled = true;
                }

                // A new-format project path takes precedence; the legacy path is considered only
                // when no unopened new-format path was given.
                if (HasUnopenedProject)
                {
                    // An existing file is opened. A missing one is created at that path from the
                    // default template, seeded with the sysDef path.
                    if (Helper.FileExists(ProjectPath))
                    {
                        await Helper.OpenProjectAsync(ProjectPath);
                    }
                    else
                    {
                        await Helper.CreateProjectAsync(ProjectPath, SystemDefinitionPath);
                    }
                }
                else if (HasUnopenedLegacyProject && Helper.FileExists(LegacyProjectPath))
                {
                    // With no active project, nothing needs closing. If the close returns false,
                    // the conversion is skipped and the current project stays open.
                    bool close = !Helper.IsProjectActive || await Helper.CloseProjectAsync();
                    if (close)
                    {
                        await Helper.ConvertLegacyProjectAsync(LegacyProjectPath);
                    }
                }

                // Checked after any open, create or convert, so the remaining arguments apply to
                // whatever project is now active, including one that was already open.
                if (Helper.IsProjectActive)
                {
                    await ApplyCommandLineArgumentsToActiveProjectAsync();
                }
            }

            /// <summary>
            /// Uses path-name equality against the legacy path recorded for the active project, so
            /// passing the same legacy file again does not convert it a second time.
            /// </summary>
            private bool HasUnopenedLegacyProject => !string.IsNullOrEmpty(LegacyProjectPath) && !LongPath.PathNameEquals(LegacyProjectPath, Helper.ActiveProjectLegacyProjectPath);

            /// <summary>
            /// Passing the path of the project that is already active skips reopening, but the
            /// arguments are still applied through the active-project step.
            /// </summary>
            private bool HasUnopenedProject => !string.IsNullOrEmpty(ProjectPath) && !LongPath.PathNameEquals(ProjectPath, Helper.ActiveProjectPath);

            private async Task ApplyCommandLineArgumentsToActiveProjectAsync()
            {
                // Gateway and system definition are changed only when not connected or connecting;
                // otherwise those arguments are silently ignored.
                if (!Helper.IsConnectedOrConnecting)
                {
                    if (!string.IsNullOrEmpty(Gateway))
                    {
                        Helper.SetGateway(Gateway);
                    }
                    if (!string.IsNullOrEmpty(SystemDefinitionPath))
                    {
                        // Awaited so the system definition is loaded before any connect or deploy
                        // below is started.
                        await Helper.SetAndLoadActiveSystemDefinitionAsync(SystemDefinitionPath);
                    }
                }

                // Undeploy beats disconnect, and deploy beats connect, but the two pairs are
                // checked separately. These tasks are started without awaiting, so the critical
                // section is released before they finish.
                if (Undeploy)
                {
                    Helper.UndeployAsync().IgnoreAwait(nameof(ApplyCommandLineArgumentsToActiveProjectAsync));
                }
                else if (Disconnect)
                {
                    Helper.DisconnectAsync().IgnoreAwait(nameof(ApplyCommandLineArgumentsToActiveProjectAsync));
                }

                if (Deploy)
                {
                    Helper.DeployAsync().IgnoreAwait(nameof(ApplyCommandLineArgumentsToActiveProjectAsync));
                }
                else if (Connect)
                {
                    Helper.ConnectAsync().IgnoreAwait(nameof(ApplyCommandLineArgumentsToActiveProjectAsync));
                }
            }
        }

        /// <summary>
        /// Real helper that resolves every service from the current composition host.
        /// </summary>
        private class HelperImplementation : ICommandLineProjectInitializerHelper
        {
            /// <summary>
            /// Static, so these values are shared by all helper instances and persist across
            /// command-line calls.
            /// </summary>
            private static ScreenInteractionChange _operateScreen;
            private static bool _areDeployKeyboardShortcutsDisabled;

            public HelperImplementation(ICompositionHost host)
            {
                Host = host;
            }

            private IDocumentManager DocumentManager => Host.GetSharedExportedValue<IDocumentManager>();

            private Project OpenProject => Host.GetActiveProject();

            /// <summary>
            /// With no project, null == false is false; only a non-default project counts as
            /// active.
            /// </summary>
            public bool IsProjectActive => OpenProject?.IsDefault == false;

            public string ActiveProjectPath => OpenProject?.StoragePath;
            public string ActiveProjectLegacyProjectPath => VeriStandLegacyProjectService.GetLegacyProjectPath(OpenProject);

            public ScreenInteractionChange OperateScreen
            {
                get { return _operateScreen; }
                set
                {
                    _operateScreen = value;
                    // NoChange leaves AllowEditMode as it was; Edit sets it true and Operate sets
                    // it false.
                    if (_operateScreen != ScreenInteractionChange.NoChange)
                    {
                        EditOperateHelper.AllowEditMode = _operateScreen == ScreenInteractionChange.Edit;
                    }
                }
            }

            public bool IsConnectedOrConnecting
            {
                get
                {
                    RunTimeProviderStatus status = Host.ActiveRunTimeServiceProvider().Status;
                    // Only Connecting and Connected count; every other status reports false.
                    return status == RunTimeProviderStatus.Connecting || status == RunTimeProviderStatus.Connected;
                }
            }

            /// <summary>
            /// The host is reassigned when the open project is closed.
            /// </summary>
            private ICompositionHost Host { get; set; }

            /// <summary>
            /// These are resolved from Host on every access, so after CloseProjectAsync swaps the
            /// host they come from the new one.
            /// </summary>
            private VeriStandHelper VeriStandHelper => Host.GetSharedExportedValue<VeriStandHelper>();

            private EditOperateHelper EditOperateHelper => Host.GetSharedExportedValue<EditOperateHelper>();

            bool ICommandLineProjectInitializerHelper.AreDeployKeyboardShortcutsDisabled
            {
                get { return _areDeployKeyboardShortcutsDisabled; }
                set { _areDeployKeyboardShortcutsDisabled = value; }
            }

            public async Task SetAndLoadActiveSystemDefinitionAsync(string path)
            {
                await VeriStandHelper.SetAndLoadActiveSystemDefinitionAsync(path);
            }


            public void SetGateway(string gateway)
            {
                VeriStandHelper.Gateway = gateway;
            }

            public Task ConnectAsync()
            {
                return Host.ConnectFromCommandLineAsync();
            }

            public Task DeployAsync()
            {
                return VeriStandCommands.DeployWithLicenseCheckFromCommandLineAsync(Host);
            }

            public Task DisconnectAsync()
            {
                return Host.GatewayDisconnectAsync();
            }

            public Task UndeployAsync()
            {
                return VeriStandCommands.UndeployFromCommandLineAsync(Host);
            }

            public bool FileExists(string filePath)
            {
                return LongPathFile.Exists(filePath);
            }

            public async Task OpenProjectAsync(string projectPath)
            {
                await DocumentManager.OpenProjectAsync(IsProjectActive, null, projectPath);
            }

            public async Task CreateProjectAsync(string projectPath, string systemDefinitionPath)
            {
                // If no template is found, nothing is created and no error is raised. The caller
                // then continues only if some project happens to be active.
                if (TryGetDefaultProjectTemplatePath(out string templatePath))
                {
                    await Host.CreateProjectAsync(templatePath, projectPath, systemDefinitionPath);
                }
            }

            private static bool TryGetDefaultProjectTemplatePath(out string templatePath)
            {
                // We assume the template to be located in the same directory as assemblies for both -dev and installed modes. Simply navigate to one of them.
                string[] projectTemplatePaths = LongPathDirectory.GetFiles(LongPath.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "*.nivsprj", System.IO.SearchOption.AllDirectories);

                // Picks the first file, among all .nivsprj files in the assembly's directory tree,
                // whose name without extension is exactly "Default Project" (case-sensitive). It
                // is null when none matches.
                templatePath = projectTemplatePaths?.FirstOrDefault(p => LongPath.GetFileNameWithoutExtension(p) == "Default Project");

                return templatePath != null;
            }

            public async Task<bool> CloseProjectAsync()
            {
                // The manager is fetched while the current host is still the one in use, before
                // closing the project.
                ICompositionHostManager manager = Host.GetSharedExportedValue<ICompositionHostManager>();
                bool closed = await DocumentManager.CloseProjectAsync(true);
                if (closed)
                {
                    // On a successful close, the last host in the manager's list serves all later
                    // calls; a failed close keeps the old host.
                    Host = manager.Hosts.Last();
                }
                
                return closed;
            }

            public async Task ConvertLegacyProjectAsync(string legacyProjectPath)
            {
                // Runs on Host, which after a successful CloseProjectAsync is the reassigned host.
                await VeriStandProjectConverter.ConvertAsync(Host, legacyProjectPath);
            }
        }
    }
}
