/*
 * Drives a legacy project server on the local gateway ("localhost") through the ClientAPI IProject
 * interface, keeping one legacy project open there that matches the active source-model project.
 * Most public operations switch to a background activity, take ProjectServerSemaphore, and call
 * GetLegacyProjectAsync. That method resolves the .nivsproj path, closes any different project
 * open on the gateway, and returns an IProject. Interop commands go through
 * RunLabVIEWInteropCommandAsync into RunToolCommandAsync, which opens a VI tool and sends it a
 * string command with JSON data. A loop started in the constructor reassigns the owner of certain
 * visible legacy windows every 300 ms. Calls share _activeLegacyProjectPath, _activeProject and
 * _canConnectToIProject, and Shutdown ends the work by setting _shutdown after closing or quitting
 * the gateway project.
 */
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Serves as the legacy project service, a runtime service, a gateway service and a disposable
    /// object. Disposing passes quit=true to Shutdown only when the host manager holds no other
    /// live host.
    /// </summary>
    public class VeriStandLegacyProjectService :
        IVeriStandLegacyProjectService,
        NationalInstruments.Hmi.Core.Services.IRunTimeService,
        IGatewayService,
        System.IDisposable
    {
        /// <summary>
        /// Stores the host, resolves the shared host manager, then starts
        /// SetOwnerForLabVIEWWindowsAsync as a UI activity at WorkerNormal priority. The task is
        /// not awaited, so construction returns at once while the loop runs until cancellation or
        /// until _shutdown is set.
        /// </summary>
        internal VeriStandLegacyProjectService(NationalInstruments.Composition.ICompositionHost host)
        {
            var hostTemp1 = host;
            Host = hostTemp1;
            var hostTemp2 = Host;
            HostManager = hostTemp2.GetSharedExportedValue<NationalInstruments.Composition.ICompositionHostManager>();
            var hostTemp3 = Host.GetSharedExportedValue<NationalInstruments.Core.ScheduledActivityManager>();
            _setParentWindowsTask = NationalInstruments.Core.ScheduledActivityManagerExtensions.RunUIActivityAsync(
                hostTemp3,
                NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                "Parent Windows",
                SetOwnerForLabVIEWWindowsAsync);
            // Marks the loop as fire-and-forget; the task itself stays referenced in
            // _setParentWindowsTask.
            NationalInstruments.Core.AsyncHelpers.IgnoreAwait(_setParentWindowsTask);
        }

        /// <summary>
        /// Template project under the application directory. GetLegacyProjectAsync falls back to it
        /// when neither the source project nor the gateway supplies a path. IsEmptyProject compares
        /// against it by exact string equality, so the same file written another way does not count
        /// as the template.
        /// </summary>
        internal static string EmptyProjectPath =>
            NationalInstruments.Core.IO.LongPath.Combine(
                NationalInstruments.Core.AssemblyExtensions.ApplicationDirectory,
                "Addons\\Content\\Templates\\Core\\Empty Project\\Empty Project.nivsproj");

        /// <summary>
        /// Window that the background loop assigns as owner of matching legacy child windows.
        /// LaunchSystemExplorerAsync sets it to the System Explorer window and resets it to zero in
        /// its finally block; while it is zero the loop writes zero as the owner.
        /// </summary>
        internal System.IntPtr OwnerForLabVIEWWindows { get; set; }
        public NationalInstruments.Composition.ICompositionHost Host { get; }

        private NationalInstruments.Composition.ICompositionHostManager HostManager { get; }

        /// <summary>
        /// A fixed GUID that is parsed again on every read.
        /// </summary>
        public System.Guid UniqueId => System.Guid.Parse("{F4F8F56D-DB62-4E67-8069-60BC03E6F6C9}");

        /// <summary>
        /// Static, so all instances share it. SetBusyAsync writes it from the edit site's window
        /// and SetBusyAndRunLabVIEWInteropCommandAsync sends it. It keeps its previous value (null
        /// at first) when no window is found.
        /// </summary>
        private static string CurrentDialogData { get; set; }

        /// <summary>
        /// True only while the last connection attempt succeeded, the service has not shut down,
        /// and the open legacy path is not the empty template.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _canConnectToIProject && !_shutdown && !IsEmptyProject();
            }
        }

        /// <summary>
        /// An explicitly set project wins. Otherwise each read asks the host for its active
        /// project, so assigning null (as CloseProjectAsync does through the field) restores that
        /// fallback.
        /// </summary>
        private NationalInstruments.SourceModel.Envoys.Project ActiveProject
        {
            get
            {
                var localActiveProject = _activeProject;

                return localActiveProject ?? NationalInstruments.VeriStand.SourceModel.VeriStandSourceModelExtensions.GetActiveProject(Host);
            }
            set
            {
                _activeProject = value;
            }
        }

        public async System.Threading.Tasks.Task<bool> InitializeProjectAsync(NationalInstruments.SourceModel.Envoys.Project project)
        {
            // Leaves state untouched when the project's host has no valid gateway, when the
            // project is already active, or when a default project would replace a non-default
            // one. If nothing is set, _activeProject?.IsDefault is null, which is not equal to
            // false, so a default project is accepted.
            if (!VeriStandServiceExtensions.IsGatewayValid(project.Host) || (_activeProject == project) ||
                (project.IsDefault && (_activeProject?.IsDefault == false)))
            {
                return IsValid;
            }

            // Set optimistically here and narrowed after the path check below.
            _canConnectToIProject = true;

            // The assignment is made under the semaphore so it cannot change while another
            // operation is resolving the IProject.
            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                ActiveProject = project;
            }

            // Stays false when no .nivsproj can be found for the project. This only checks the
            // path; no gateway connection is made here.
            _canConnectToIProject &= !string.IsNullOrEmpty(GetLegacyProjectPath(project));

            return IsValid;
        }

        /// <summary>
        /// Runs in the background under the semaphore: resolves and validates the IProject, then
        /// deploys it. The returned error is passed to ThrowIfError.
        /// </summary>
        public async System.Threading.Tasks.Task DeployAsync()
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                    Host,
                    NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                    "DeployAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                var iProject = await GetLegacyProjectAsync();
                ThrowIfInvalidIProject(iProject);

                VeriStandExtensions.ThrowIfError(iProject.Deploy(false));
            }
        }

        /// <summary>
        /// A null project comes from GetLegacyProjectAsync when there is no active project or after
        /// shutdown. The empty template is refused even when connected, because it has no real
        /// legacy file.
        /// </summary>
        private void ThrowIfInvalidIProject(NationalInstruments.VeriStand.ClientAPI.IProject project)
        {
            if (project == null)
            {
                throw new System.InvalidOperationException("Unable to connect to the legacy project server.");
            }

            if (IsEmptyProject())
            {
                throw new System.InvalidOperationException(
                    "Cannot connect to legacy project server without legacy project file (nivsproj). Close this project and choose Open Legacy Project");
            }
        }

        /// <summary>
        /// A null or empty cached path returns false here, so a service that has not connected yet
        /// is not treated as using the empty template.
        /// </summary>
        private bool IsEmptyProject()
        {
            return _activeLegacyProjectPath == EmptyProjectPath;
        }

        /// <summary>
        /// Undeploys only when the workspace reports an active system. When the gateway holds a
        /// project other than the active one, that project is closed instead.
        /// </summary>
        public async System.Threading.Tasks.Task UndeployAsync()
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                Host,
                NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                "UndeployAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                // Set before any check and not reset by this method.
                VeriStandServiceExtensions.GetGatewayProvider(Host).HideDisconnectDialog = true;

                if (!IsActiveProject())
                {
                    // we are trying to undeploy a local project, so close whatever project currently exists on the gateway
                    CloseActiveProject(false);
                    return;
                }

                // If workspace is not open, don't connect to IProject for project and is irrelevant for deploy/undeploy
                var state = NationalInstruments.VeriStand.ClientAPI.SystemState.Inactive;
                // If no workspace object exists, the null-conditional leaves error null, and the
                // check below returns.
                var error = InterfaceUtilities.TheInstance.GetIWorkspace2("localhost")?.GetSystemState(out state, out _, out _);
                if ((error == null) || error.IsError || (state == NationalInstruments.VeriStand.ClientAPI.SystemState.Inactive))
                {
                    return;
                }

                var iProject = await GetLegacyProjectAsync();
                ThrowIfInvalidIProject(iProject);

                // Since the workspace window is open, we can call the actual undeploy method
                VeriStandExtensions.ThrowIfError(iProject.Undeploy());
            }
        }

        /// <summary>
        /// False only when both paths are known, neither is the empty template, and they differ.
        /// For example, the active project resolves to a.nivsproj while the cached path is
        /// b.nivsproj. An empty path on either side counts as a match.
        /// </summary>
        public bool IsActiveProject()
        {
            var legacyProjectPath = GetLegacyProjectPath(ActiveProject);
            return (_activeLegacyProjectPath == legacyProjectPath) || string.IsNullOrEmpty(legacyProjectPath) ||
                   string.IsNullOrEmpty(_activeLegacyProjectPath) || IsEmptyProject();
        }

        /// <summary>
        /// The window is brought to the front after the semaphore is released, so the UI step does
        /// not hold the lock.
        /// </summary>
        public async System.Threading.Tasks.Task LaunchLegacyToolAsync(string tool, string windowName)
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                    Host,
                    NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                    "LaunchLegacyToolAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                var iProject = await GetLegacyProjectAsync();
                ThrowIfInvalidIProject(iProject);

                VeriStandExtensions.ThrowIfError(iProject.OpenTool(tool));
            }

            await BringLabVIEWWindowToFrontAsync(windowName);
        }

        public System.Threading.Tasks.Task LaunchTDMSViewerAsync(string fileName)
        {
            // Without a file name the command is null, so RunToolCommandAsync only opens the
            // viewer VI and sends no message.
            var command = string.IsNullOrEmpty(fileName) ? null : "OPEN";
            return RunToolCommandAsync(
                "scr_TDMS Data Viewer.vi",
                NationalInstruments.VeriStand.Resources.LocalizedStrings.VeriStandToolCommands_TDMSDataViewerCommand_LabelTitle,
                command,
                fileName,
                SafeToRepeatCommandTimeoutMilliseconds);
        }

        /// <summary>
        /// Tells the interop VI which window should parent its dialogs. The serialized handle is
        /// cached in the static _parentWindowForDialogs, and an unchanged value skips the call.
        /// When the command fails, RunToolCommandAsync clears the cache so the next call sends it
        /// again.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateParentWindowForLabVIEWAsync(System.Windows.Window window)
        {
            try
            {
                await NationalInstruments.Core.ActivityHelpers.ContinueOnUI(Host, "UpdateParentWindowForLabVIEWAsync");
                var dataString = GetDialogData(window);
                // The cache is updated before sending. Only the failure path in
                // RunToolCommandAsync undoes this update.
                if (dataString == _parentWindowForDialogs)
                {
                    return;
                }

                _parentWindowForDialogs = dataString;

                await RunLabVIEWInteropCommandAsync(
                        VeriStandInteropCommands.SetParentWindowForDialogs,
                        dataString,
                        SafeToRepeatCommandTimeoutMilliseconds);
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
            }
        }

        public System.Threading.Tasks.Task ForceLabVIEWtoReloadPreferencesAsync()
        {
            // Sends no data and uses the 10-second timeout that is used for non-UI commands.
            return RunLabVIEWInteropCommandAsync(VeriStandInteropCommands.ReloadPreferences, null, NonUICommandTimeoutMilliseconds);
        }

        public System.Threading.Tasks.Task LaunchLabVIEWOptionsAsync(
            NationalInstruments.Shell.DocumentEditSite editSite)
        {
            // Runs inside the edit site's busy scope and sends CurrentDialogData with an unbounded
            // timeout.
            return SetBusyAndRunLabVIEWInteropCommandAsync(VeriStandInteropCommands.LaunchOptions, editSite);
        }

        public System.Threading.Tasks.Task LaunchLegacyWorkspaceToolsDialogAsync(
            NationalInstruments.Shell.DocumentEditSite editSite)
        {
            return SetBusyAndRunLabVIEWInteropCommandAsync(
                VeriStandInteropCommands.WorkspaceToolsDialog,
                editSite);
        }

        public System.Threading.Tasks.Task<string> ReplaceCalibrationInLegacyProjectAsync(
            NationalInstruments.Shell.DocumentEditSite editSite)
        {
            return SetBusyAndRunLabVIEWInteropCommandAsync(
                VeriStandInteropCommands.ReplaceCalibration,
                editSite);
        }

        public System.Threading.Tasks.Task<string> ReplaceWorkspaceInLegacyProjectAsync(
            NationalInstruments.Shell.DocumentEditSite editSite)
        {
            return SetBusyAndRunLabVIEWInteropCommandAsync(
                VeriStandInteropCommands.ReplaceWorkspace,
                editSite);
        }

        public System.Threading.Tasks.Task ReplaceSystemDefinitionInLegacyProjectAsync(string fullFilePath)
        {
            // Serializes the path as a JSON string literal, quoted and escaped, which is the form
            // the interop VI receives.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(fullFilePath);
            return RunLabVIEWInteropCommandAsync(VeriStandInteropCommands.ReplaceSystemDefinition, data, NonUICommandTimeoutMilliseconds);
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetLegacyActiveToolsAsync()
        {
            var output = await RunLabVIEWInteropCommandAsync(VeriStandInteropCommands.GetActiveTools, null, NonUICommandTimeoutMilliseconds);
            // The VI's output is expected to be a JSON array of tool names.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<string>>(output);
        }

        public async System.Threading.Tasks.Task AbortLegacyToolAsync(string toolName)
        {
            // The tool name is sent as a JSON string literal.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(toolName);
            await RunLabVIEWInteropCommandAsync(VeriStandInteropCommands.AbortTool, data, NonUICommandTimeoutMilliseconds);
        }

        /// <summary>
        /// Opens System Explorer through the interop VI and keeps it modal over the edit site until
        /// its window disappears. Returns true once the window is gone. Returns false when the
        /// empty template is active or the window cannot be found. While it runs,
        /// OwnerForLabVIEWWindows holds the explorer window, so the background loop parents legacy
        /// dialogs to it.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LaunchSystemExplorerAsync(
            bool canEditSystemDefinition,
            string initialNodePath,
            NationalInstruments.Shell.DocumentEditSite editSite)
        {
            try
            {
                using (await SetBusyAsync(editSite))
                using (VeriStandInterop.DisableRootWindow(editSite))
                {
                    var data = CreateSystemExplorerCommandData(canEditSystemDefinition, initialNodePath);
                    await RunLabVIEWInteropCommandAsync(
                            VeriStandInteropCommands.LaunchSystemExplorer,
                            data,
                            uint.MaxValue);
                    // RunToolCommandAsync sends nothing while the template is active, so this only
                    // reports the error and exits.
                    if (IsEmptyProject())
                    {
                        NationalInstruments.Core.Log.ReportErrorInternal(
                            265159583,
                            "LaunchSystemExplorerAsync called with Empty Project.");
                        return false;
                    }

                    // A fixed pause before the title lookup below.
                    await System.Threading.Tasks.Task.Delay(500);
                    var referenceFileService =
                        NationalInstruments.VeriStand.SourceModel.SystemDefinitionReferencedFileService.FromEnvoy(
                            Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinitionEnvoy);
                    // The null-conditional may yield null; a using statement with null skips
                    // disposal. While the scope is held, system definition refresh is turned off.
                    using (referenceFileService?.SystemDefinitionWrapper?.DisableRefresh())
                    {
                        var activeSystemDefinition = VeriStandServiceExtensions.GetActiveSystemDefinition(Host);
                        var systemDefinitionFilePath = activeSystemDefinition?.DocumentType.DocumentFilePath;
                        var systemDefinitionFileName = NationalInstruments.Core.IO.LongPath.GetFileName(systemDefinitionFilePath);
                        // The title is built from the active system definition's file name, for
                        // example "System Explorer - Demo.nivssdf". A title that does not match
                        // exactly leads to the not-found report.
                        var windowName = "System Explorer - " + systemDefinitionFileName;
                        OwnerForLabVIEWWindows = await BringLabVIEWWindowToFrontAsync(windowName);
                        VeriStandEventSource.Log.LaunchSystemExplorerWindowStart(OwnerForLabVIEWWindows, windowName);
                        if (OwnerForLabVIEWWindows == System.IntPtr.Zero)
                        {
                            VeriStandEventSource.Log.LaunchSystemExplorerWindowStop(System.IntPtr.Zero);
                            ReportCantFindWindowError(windowName);
                            return false;
                        }

                        // Each pass waits for the modal session, pauses 200 ms, then looks the
                        // title up again. The loop continues while any window with that title
                        // still exists, and ends once the lookup returns zero.
                        do
                        {
                            await VeriStandInterop.MakeWindowModalAndWaitForCompleteAsync(editSite, OwnerForLabVIEWWindows);
                            await System.Threading.Tasks.Task.Delay(200);
                            OwnerForLabVIEWWindows = VeriStandInterop.TryFindWindow(windowName);
                        } while (OwnerForLabVIEWWindows != System.IntPtr.Zero);

                        VeriStandEventSource.Log.LaunchSystemExplorerWindowStop(System.IntPtr.Zero);
                        return true;
                    }
                }
            }
            finally
            {
                // Reset on every exit path, including exceptions, so the background loop stops
                // using the explorer as owner.
                OwnerForLabVIEWWindows = System.IntPtr.Zero;
            }
        }

        private string CreateSystemExplorerCommandData(
            bool canEditSystemDefinition,
            string initialNodePath)
        {
            var settings = new Newtonsoft.Json.JsonSerializerSettings {StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeNonAscii};
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                new SystemExplorerData(!canEditSystemDefinition, initialNodePath),
                settings);
        }

        /// <summary>
        /// Lists the titles of all legacy VeriStand windows, skipping those with no text, so a
        /// title mismatch can be diagnosed from the log.
        /// </summary>
        private static void ReportCantFindWindowError(string windowName)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Could not find launched System Explorer window - " + windowName);
            var sysExplorerWindowTexts =
                VeriStandInterop.GetLegacyVeriStandWindows()
                    .Select(NationalInstruments.Core.NativeWindowMethods.GetWindowText)
                    .WhereNotNull();
            foreach (var windowText in sysExplorerWindowTexts)
            {
                sb.AppendLine(windowText);
            }

            NationalInstruments.Core.Log.ReportErrorInternal(3581558177, sb.ToString());
        }

        /// <summary>
        /// Closes (does not quit) the gateway project. Clearing the field then makes ActiveProject
        /// fall back to the host's project.
        /// </summary>
        public async System.Threading.Tasks.Task CloseProjectAsync()
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                Host,
                NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                "CloseProjectAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                CloseActiveProject(false);
                _activeProject = null;
            }
        }

        public System.Threading.Tasks.Task SetProjectPropertiesAsync(string gateway, int deployTimeout)
        {
            // Serialized from the struct's getters, for example
            // {"Gateway":"localhost","DeployTimeout":30000}.
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ProjectPropertiesData(gateway, deployTimeout));
            return RunLabVIEWInteropCommandAsync(VeriStandInteropCommands.SetProjectProperties, data, NonUICommandTimeoutMilliseconds);
        }

        public System.Threading.Tasks.Task SaveLegacyProjectAsync()
        {
            // Saves through the interop VI, so it is skipped like other commands while the empty
            // template is active.
            return RunLabVIEWInteropCommandAsync(VeriStandInteropCommands.SaveProject, null, NonUICommandTimeoutMilliseconds);
        }

        /// <summary>
        /// Opens the workspace under the lock, then returns the handle of the window titled
        /// "Workspace". The handle is zero when no such window is found or no main window exists.
        /// </summary>
        public async System.Threading.Tasks.Task<System.IntPtr> ShowWorkspaceAsync()
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                    Host,
                    NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                    "ShowWorkspaceAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                var iProject = await GetLegacyProjectAsync();
                ThrowIfInvalidIProject(iProject);

                iProject.OpenWorkspace();
            }

            return await BringLabVIEWWindowToFrontAsync(WorkspaceWindowTitle);
        }

        /// <summary>
        /// Performs no validity check; when no IProject is available, it does nothing.
        /// </summary>
        public async System.Threading.Tasks.Task CloseWorkspaceAsync()
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                Host,
                NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                "CloseWorkspaceAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                var iProject = await GetLegacyProjectAsync();
                iProject?.CloseWorkspace();
            }
        }

        /// <summary>
        /// Its only effect is resolving the IProject, which opens or switches the gateway project.
        /// It throws when the result is null or the empty template.
        /// </summary>
        public async System.Threading.Tasks.Task ConnectAsync()
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                Host,
                NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                "ConnectAsync");

            using (await ProjectServerSemaphore.WaitForTurnAsync())
            {
                var iProject = await GetLegacyProjectAsync();
                ThrowIfInvalidIProject(iProject);
            }
        }

        /// <summary>
        /// Needs the application's current window. Without one it logs and returns zero instead of
        /// searching for the title.
        /// </summary>
        private async System.Threading.Tasks.Task<System.IntPtr> BringLabVIEWWindowToFrontAsync(string windowName)
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnUI(Host, "BringLabVIEWWindowToFrontAsync");

            var handle = System.IntPtr.Zero;
            if (VeriStandInterop.GetApplicationCurrentWindow(Host) != null)
            {
                handle = await VeriStandInterop.TryBringToFrontAsync(windowName, true);
            }
            else
            {
                NationalInstruments.Core.Log.ReportErrorInternal(314546312, "Failed to bring window to the foreground because we have no MainWindow");
            }

            return handle;
        }

        /// <summary>
        /// SetBusyAsync runs first, so CurrentDialogData already holds this edit site's window
        /// handle when the command is sent.
        /// </summary>
        private async System.Threading.Tasks.Task<string> SetBusyAndRunLabVIEWInteropCommandAsync(string command, NationalInstruments.Shell.DocumentEditSite editSite)
        {
            using (await SetBusyAsync(editSite))
            {
                return await RunLabVIEWInteropCommandAsync(command, CurrentDialogData);
            }
        }

        /// <summary>
        /// Always targets the interop VI with an empty window name, so no window is brought
        /// forward. The default timeout is unbounded.
        /// </summary>
        private System.Threading.Tasks.Task<string> RunLabVIEWInteropCommandAsync(
            string command,
            string data = null,
            uint timeout = uint.MaxValue)
        {
            return RunToolCommandAsync(InteropToolPath, string.Empty, command, data, timeout);
        }

        /// <summary>
        /// Returns null after shutdown and an empty string when the gateway is invalid; otherwise
        /// it returns the VI's output. Caught exceptions are not rethrown. For the parent-window
        /// command they are logged and the cache is cleared. For other commands execution continues
        /// to the window step and returns whatever the output holds.
        /// </summary>
        private async System.Threading.Tasks.Task<string> RunToolCommandAsync(
            string toolPath,
            string windowName,
            string command,
            string data,
            uint timeout)
        {
            if (HasShutdown)
            {
                return null;
            }

            // Waits for gateway initialization to finish before judging whether the gateway is
            // valid.
            await VeriStandServiceExtensions.VeriStandRunTimeServiceProvider(Host)
                .InitializeGatewayTask;

            if (!VeriStandServiceExtensions.IsGatewayValid(Host))
            {
                return string.Empty;
            }

            await NationalInstruments.Core.ActivityHelpers.ContinueOnBackground(
                    Host,
                    NationalInstruments.Core.AsyncTaskPriorityToken.WorkerNormal,
                    "RunToolCommandAsync");

            var output = string.Empty;
            try
            {
                using (await ProjectServerSemaphore.WaitForTurnAsync())
                {
                    var iProject = await GetLegacyProjectAsync();
                    if (iProject != null)
                    {
                        // While the empty template is active, only the parent-window command
                        // proceeds. For example, LaunchOptions then sends nothing and returns an
                        // empty string.
                        if (!IsEmptyProject() || IsValidEmptyProjectCommand(command))
                        {
                            VeriStandExtensions.ThrowIfError(iProject.OpenTool(toolPath));
                            if (!string.IsNullOrEmpty(command))
                            {
                                // A null payload is sent as an empty string.
                                data = data ?? string.Empty;

                                Error error;
                                var startTime = System.DateTime.Now;
                                // Resends while the error code equals -307663 and less than 30000
                                // ms has passed since the first attempt. Any other code, including
                                // success, leaves at once. Each attempt can take up to its own
                                // timeout, so the total can run past 30 s by one attempt.
                                do
                                {
                                    error = iProject.SendToolMessage(toolPath, command, data, timeout, out output);
                                    if ((int) error.ErrorCode != -307663)
                                    {
                                        break;
                                    }
                                } while ((System.DateTime.Now - startTime).TotalMilliseconds <
                                         MaxNonUICommandTimeoutMilliseconds); // while the gods of LabVIEW tell us to keep trying...

                                // After the loop, the last error goes to ThrowIfError, including a
                                // -307663 that outlasted the retry window.
                                VeriStandExtensions.ThrowIfError(error);
                                // Reached with the template active only by the parent-window
                                // command. The template is then closed on the gateway so it does
                                // not stay open.
                                if (IsEmptyProject())
                                {
                                    CloseActiveProject(false);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                if (IsValidEmptyProjectCommand(command))
                {
                    NationalInstruments.Core.Log.LogError(1006581716, ex, "Error trying to set parent window for LabVIEW dialog.");
                    _parentWindowForDialogs = null;
                    return output;
                }
            }

            // Only LaunchTDMSViewerAsync passes a window name; interop commands pass an empty one.
            if (!string.IsNullOrEmpty(windowName))
            {
                await BringLabVIEWWindowToFrontAsync(windowName);
            }

            return output;
        }

        /// <summary>
        /// The only command allowed to run against the empty template. Its wire value differs from
        /// the constant's name.
        /// </summary>
        private static bool IsValidEmptyProjectCommand(string command)
        {
            return command == VeriStandInteropCommands.SetParentWindowForDialogs;
        }

        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Whether other live hosts exist is computed first. With other hosts present, Shutdown
        /// only closes the gateway project instead of quitting it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            var otherActiveHostsExist = HostManager.Hosts.Any(h => (h != Host) && !h.IsDisposed);
            if (disposing)
            {
                Shutdown(!otherActiveHostsExist);
            }
        }

        /// <summary>
        /// Runs on the UI thread after the gateway connects. It opens each classic VI service of
        /// the active project as a tool. A failure for one service is logged as a critical user
        /// message, and the loop moves on to the next service.
        /// </summary>
        public async System.Threading.Tasks.Task GatewayConnectionCompletedAsync()
        {
            try
            {
                await NationalInstruments.Core.ActivityHelpers.ContinueOnUI(Host, "GatewayConnectionCompletedAsync");

                var project = await GetLegacyProjectAsync();
                if (project == null || IsEmptyProject())
                {
                    return;
                }

                foreach (var service in ActiveProject.GetClassicVIServices())
                {
                    string servicePath = service.GetFilePath();
                    var error = project.OpenTool(servicePath);
                    if (error.IsError)
                    {
                        string message = "Could not start service: " + servicePath + "\nError: " + error.Message;
                        LogHelper.LogUserMessage(
                            Host,
                            new NationalInstruments.Core.DebugMessage(
                                "Gateway",
                                NationalInstruments.Core.DebugMessageSeverity.Critical,
                                message));
                    }
                }
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
            }
        }

        /// <summary>
        /// Returns null when shut down or without an active project, and throws when the gateway is
        /// invalid. It opens the resolved path, closing a different gateway project first. On any
        /// caught failure it clears the connection state and closes the gateway project before
        /// rethrowing.
        /// </summary>
        private async System.Threading.Tasks.Task<NationalInstruments.VeriStand.ClientAPI.IProject> GetLegacyProjectAsync()
        {
            try
            {
                if (HasShutdown || (null == ActiveProject))
                {
                    return null;
                }

                await VeriStandServiceExtensions.VeriStandRunTimeServiceProvider(Host)
                    .InitializeGatewayTask;

                if (!VeriStandServiceExtensions.IsGatewayValid(Host))
                {
                    throw new System.InvalidOperationException("Cannot connect to gateway.");
                }

                var legacyProjectPath = GetLegacyProjectPath(ActiveProject);
                // Uses the first project the gateway reports as open, or null when there is none.
                var gatewayProjectPath = GetActiveProject("localhost");
                // Fallback order: the source project's .nivsproj, then the project already open on
                // the gateway, then the empty template.
                if (string.IsNullOrEmpty(legacyProjectPath))
                {
                    legacyProjectPath = gatewayProjectPath;
                    if (string.IsNullOrEmpty(legacyProjectPath))
                    {
                        legacyProjectPath = EmptyProjectPath;
                    }
                }

                // When nothing has changed, a new IProject for the same path is returned without
                // closing anything.
                if ((gatewayProjectPath == _activeLegacyProjectPath) &&
                    (_activeLegacyProjectPath == legacyProjectPath))
                {
                    return GetIProject("localhost", _activeLegacyProjectPath);
                }

                // Gateway project path is set: we don't want to connect to irrelevant path
                // Gateway project path is not set: we should close the project that is currently running on the gateway
                if ((!string.IsNullOrEmpty(gatewayProjectPath) && (gatewayProjectPath != legacyProjectPath))
                    && !CloseActiveProject(false))
                {
                    throw new System.InvalidOperationException(
                        "Could not close IProject currently open on gateway.");
                }

                _activeLegacyProjectPath = legacyProjectPath;
                var iProject = GetIProject("localhost", _activeLegacyProjectPath);
                // The window of the empty template is never shown, whatever the preference says.
                iProject.Visible = NationalInstruments.VeriStand.Application.VeriStandPreferences.ShowLegacyProjectWindow && !IsEmptyProject();
                _canConnectToIProject = true;
                return iProject;
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                // The catch resets state so the next call starts from a clean path, then rethrows
                // to the caller.
                _canConnectToIProject = false;
                CloseActiveProject(false);

                _activeLegacyProjectPath = string.Empty;
                throw;
            }
        }

        /// <summary>
        /// Falls back to a guessed edit site when none is given. The returned busy token can be
        /// null, which a using statement accepts.
        /// </summary>
        private async System.Threading.Tasks.Task<System.IDisposable> SetBusyAsync(NationalInstruments.Shell.DocumentEditSite editSite)
        {
            await NationalInstruments.Core.ActivityHelpers.ContinueOnUI(Host, "SetBusyAsync");
            if (editSite == null)
            {
                editSite = NationalInstruments.Shell.DocumentEditSite.GuessEditSite(Host);
            }

            var window = editSite?.RootVisual.AsType<System.Windows.Window>();
            if (window != null)
            {
                CurrentDialogData = GetDialogData(window);
            }

            return editSite?.SetBusy();
        }

        /// <summary>
        /// Returns false without acting after shutdown. The cached path is cleared first, even when
        /// quitting is refused, so the next GetLegacyProjectAsync reopens the project. Returns true
        /// when no project is open or the close or quit succeeds, and false when an exception is
        /// caught.
        /// </summary>
        private bool CloseActiveProject(bool quit)
        {
            if (_shutdown)
            {
                return false;
            }

            _activeLegacyProjectPath = string.Empty;
            if (quit && !InterfaceUtilities.TheInstance.StartedServer)
            {
                // If LabVIEW didn't start the gateway executable, we can't shut it down - special case of closing standalone manager.
                return false;
            }

            try
            {
                var activeProject = GetActiveProject("localhost");
                if (!string.IsNullOrEmpty(activeProject))
                {
                    var iProject = GetIProject("localhost", activeProject);
                    var state = NationalInstruments.VeriStand.ClientAPI.SystemState.Inactive;
                    // If no workspace object exists, state stays Inactive, so no disconnect is
                    // made.
                    InterfaceUtilities.TheInstance.GetIWorkspace2("localhost")?.GetSystemState(
                        out state,
                        out _,
                        out _);
                    if (state == NationalInstruments.VeriStand.ClientAPI.SystemState.Active)
                    {
                        // Disconnects only from an active system before closing or quitting.
                        iProject.Disconnect();
                    }

                    if (quit)
                    {
                        VeriStandExtensions.ThrowIfError(iProject.Quit());
                    }
                    else
                    {
                        VeriStandExtensions.ThrowIfError(iProject.Close());
                    }
                }
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                return false;
            }

            return true;
        }

        private string GetDialogData(System.Windows.Window window)
        {
            // Produces {"Handle":n}, with 0 when the window is null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new DialogData(window));
        }

        /// <summary>
        /// Returns null for an empty address. The factory is created lazily on first use.
        /// </summary>
        private NationalInstruments.VeriStand.ClientAPI.IProject GetIProject(string gatewayIpAddress, string projectPath, string username = "", string password = "")
        {
            return string.IsNullOrEmpty(gatewayIpAddress)
                ? null
                : _factory.Value.GetIProject(gatewayIpAddress, projectPath, username, password);
        }

        private string GetActiveProject(string gatewayIpAddress)
        {
            return string.IsNullOrEmpty(gatewayIpAddress)
                ? null
                : _factory.Value.GetActiveProjects(gatewayIpAddress).FirstOrDefault();
        }

        /// <summary>
        /// Every 300 ms it takes a snapshot of the visible legacy windows. It keeps those whose
        /// class starts with "LVDChild", whose owner is titled "VeriStand Project Explorer", and
        /// whose title does not start with "Context Help" or "System Explorer". It sets the owner
        /// of each to OwnerForLabVIEWWindows. A caught exception skips that pass's delay and the
        /// loop continues.
        /// </summary>
        private async System.Threading.Tasks.Task SetOwnerForLabVIEWWindowsAsync(
            System.Threading.CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested && !_shutdown)
            {
                try
                {
                    // ToList fixes the window set before filtering, so a change to the windows
                    // during the pass does not affect this enumeration.
                    foreach (var windowHandle in VeriStandInterop.GetLegacyVeriStandWindows().ToList().Where(
                        NationalInstruments.Core.NativeWindowMethods.IsWindowVisible))
                    {
                        var ownerWindow = NationalInstruments.Core.NativeWindowMethods.GetWindowLongPtr(windowHandle,
                            NationalInstruments.Core.GetWindowLongType.GWLP_HWNDPARENT);
                        // Windows with no owner are left alone.
                        if (ownerWindow == System.IntPtr.Zero)
                        {
                            continue;
                        }

                        var ownerWindowText = NationalInstruments.Core.NativeWindowMethods.GetWindowText(ownerWindow);
                        var windowText = NationalInstruments.Core.NativeWindowMethods.GetWindowText(windowHandle);

                        if (!NationalInstruments.Core.NativeWindowMethods.GetClassName(windowHandle).StartsWith("LVDChild") || (ownerWindowText != "VeriStand Project Explorer") || (windowText?.StartsWith("Context Help") == true) || (windowText?.StartsWith("System Explorer") == true))
                        {
                            continue;
                        }

                        NationalInstruments.Core.NativeWindowMethods.SetWindowLongPtr(
                            windowHandle,
                            NationalInstruments.Core.GetWindowLongType.GWLP_HWNDPARENT,
                            OwnerForLabVIEWWindows);
                    }

                    await System.Threading.Tasks.Task.Delay(300, cancellationToken);
                }
                catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
                {
                }
            }
        }

        /// <summary>
        /// The project is closed or quit before _shutdown is set, because CloseActiveProject does
        /// nothing once _shutdown is true. The flag is set even when closing throws.
        /// </summary>
        internal void Shutdown(bool quit)
        {
            try
            {
                CloseActiveProject(quit);
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
            }

            _shutdown = true;
        }

        /// <summary>
        /// A disposed host counts as shut down, even before Shutdown has run.
        /// </summary>
        private bool HasShutdown => _shutdown || Host.IsDisposed;

        /// <summary>
        /// Looks up the project's legacy file while holding the project's read lock. It prefers the
        /// legacy envoy's file if that file exists, then the storage path with its extension
        /// changed to .nivsproj if that exists. Otherwise it returns empty. For example, a project
        /// stored at dir\Demo.x resolves to dir\Demo.nivsproj.
        /// </summary>
        public static string GetLegacyProjectPath(NationalInstruments.SourceModel.Envoys.Project project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            var path = string.Empty;
            try
            {
                using (project.AcquireReadLock())
                {
                    path = project.GetLegacyProjectEnvoy()?.GetFilePath();
                    if (string.IsNullOrEmpty(path) || !NationalInstruments.Core.IO.LongPathFile.Exists(path))
                    {
                        path = NationalInstruments.Core.IO.LongPath.ChangeExtension(
                            project.StoragePath,
                            ".nivsproj");

                        if (!NationalInstruments.Core.IO.LongPathFile.Exists(path))
                        {
                            path = string.Empty;
                        }
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                NationalInstruments.Core.Log.ReportErrorInternal(
                    4101660755,
                    ex,
                    "Unexpected error.");
            }

            return path;
        }

        /// <summary>
        /// Serialized to JSON to tell the interop VI which window handle to parent dialogs to.
        /// </summary>
        private struct DialogData
        {
            public DialogData(System.Windows.Window window)
            {
                Handle = 0;
                if (window != null)
                {
                    var interopHelper = new System.Windows.Interop.WindowInteropHelper(window);
                    Handle = interopHelper.Handle.ToInt32();
                }
            }

            public int Handle { get; }
        }

        /// <summary>
        /// Serialized through its getters as the SetProjectProperties payload.
        /// </summary>
        private struct ProjectPropertiesData
        {
            public ProjectPropertiesData(string gateway, int deployTimeout)
            {
                Gateway = gateway;
                DeployTimeout = deployTimeout;
            }

            public string Gateway { get; }
            public int DeployTimeout { get; }
        }

        /// <summary>
        /// Serialized with non-ASCII escaping as the LaunchSystemExplorer payload.
        /// </summary>
        private struct SystemExplorerData
        {
            public SystemExplorerData(bool readOnly, string nodePath)
            {
                ReadOnly = readOnly;
                NodePath = nodePath;
            }

            public bool ReadOnly { get; }

            public string NodePath { get; }
        }

        /// <summary>
        /// These values are the exact strings sent to the interop VI. Two of them differ from their
        /// field names.
        /// </summary>
        private static class VeriStandInteropCommands
        {
            public const string ReloadPreferences = "ReloadPreferences";
            public const string LaunchOptions = "LaunchOptions";
            public const string SaveProject = "SaveProject";
            public const string WorkspaceToolsDialog = "WorkspaceToolsDialog";
            public const string ReplaceCalibration = "ReplaceCalibration";
            public const string ReplaceWorkspace = "ReplaceWorkspace";
            public const string ReplaceSystemDefinition = "ReplaceSystemDefinition";
            public const string AbortTool = "AbortTool";
            public const string GetActiveTools = "GetActiveTools";
            public const string SetParentWindowForDialogs = "InitializeAsNXGSlave";
            public const string LaunchSystemExplorer = "LaunchSystemExplorerUpdated";
            public const string SetProjectProperties = "SetProjectProperties";
        }

        /// <summary>
        /// Path this service last opened on the gateway. It is null before the first connection and
        /// empty after a close or failure.
        /// </summary>
        private string _activeLegacyProjectPath;

        private const string WorkspaceWindowTitle = "Workspace";

        /// <summary>
        /// Static, so all instances share the last parent-window payload sent.
        /// </summary>
        private static string _parentWindowForDialogs;

        /// <summary>
        /// A relative path that is passed to OpenTool and SendToolMessage.
        /// </summary>
        private const string InteropToolPath = @"VeriStandInterop\VeriStand Interop Tool.vi";

        //When a time is provided, use a short timeout so that we don't block the workspace
        private const uint SafeToRepeatCommandTimeoutMilliseconds = 200;

        //Since the VeriStandInterop.vi is non-critical, we can give it more time for longer running commands.
        private const uint NonUICommandTimeoutMilliseconds = 10000;
        /// <summary>
        /// Caps the time RunToolCommandAsync spends resending a command that returns the retry
        /// error code.
        /// </summary>
        private const uint MaxNonUICommandTimeoutMilliseconds = 30000;

        private System.Threading.Tasks.Task _setParentWindowsTask;

        private bool _shutdown;
        /// <summary>
        /// Set by InitializeProjectAsync and GetLegacyProjectAsync, and read only through IsValid.
        /// </summary>
        private bool _canConnectToIProject;

        /// <summary>
        /// Serializes gateway and IProject access across all operations. Each holder takes it with
        /// await and a using block.
        /// </summary>
        private NationalInstruments.Core.PriorityCriticalSection ProjectServerSemaphore { get; } =
            new NationalInstruments.Core.PriorityCriticalSection();

        private NationalInstruments.SourceModel.Envoys.Project _activeProject;

        /// <summary>
        /// Created on first use by GetIProject or GetActiveProject.
        /// </summary>
        private readonly System.Lazy<NationalInstruments.VeriStand.ClientAPI.Factory> _factory = new System.Lazy<NationalInstruments.VeriStand.ClientAPI.Factory>();
    }
}
