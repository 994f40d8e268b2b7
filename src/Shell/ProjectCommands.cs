/*
 * Provides the shell commands and helpers for a VeriStand project: its version numbers, its
 * privilege level, connecting to and disconnecting from the Gateway, and creating a new project
 * from a template. Each command field is a ShellRelayCommand. Its can-execute handler also pushes
 * current state (label text, version part, chosen mode) into the command parameter. Its execute
 * handler writes the user's change back to the active project. CreateProjectAsync does its steps
 * in a fixed order: copy the template folder, rename files, open the project, add documents, load
 * a system definition, then save. Gateway and deployment failures become error dialogs that are
 * queued on the UI thread, with an optional second dialog that holds the full error text.
 */
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using VeriStandException = NationalInstruments.VeriStand.DataTypes.VeriStandException;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Commands for VeriStand projects: versions, operation mode and Gateway connection.
    /// </summary>
    public static class ProjectCommands
    {
        /// <summary>
        /// Parameter values for the four version commands. CanExecuteVersion and OnVersion switch
        /// on these exact strings, and CanExecuteVersionLabel shows them as label text.
        /// </summary>
        private const string Major = "Major";
        private const string Minor = "Minor";
        private const string Build = "Build";
        private const string Revision = "Revision";

        /// <summary>
        /// Gets the set of version label commands.
        /// </summary>
        public static IEnumerable<ICommandEx> VersionLabelCommands
        {
            // Each enumeration creates four new ShellCommandInstance wrappers around the one
            // shared _versionLabelCommand, in Major, Minor, Build, Revision order. Only the
            // parameter string differs between them.
            get
            {
                yield return new ShellCommandInstance(_versionLabelCommand).SetParameter(Major);
                yield return new ShellCommandInstance(_versionLabelCommand).SetParameter(Minor);
                yield return new ShellCommandInstance(_versionLabelCommand).SetParameter(Build);
                yield return new ShellCommandInstance(_versionLabelCommand).SetParameter(Revision);
            }
        }

        /// <summary>
        /// Gets the set of version commands.
        /// </summary>
        public static IEnumerable<ICommandEx> VersionCommands
        {
            // Yields four fresh wrappers around the shared _versionCommand, one per version part,
            // in the same order as VersionLabelCommands. Because the orders match, a label and its
            // value pair up by position.
            get
            {
                yield return new ShellCommandInstance(_versionCommand).SetParameter(Major);
                yield return new ShellCommandInstance(_versionCommand).SetParameter(Minor);
                yield return new ShellCommandInstance(_versionCommand).SetParameter(Build);
                yield return new ShellCommandInstance(_versionCommand).SetParameter(Revision);
            }
        }

        /// <summary>
        /// Text for the custom button of the three-argument ShowErrorFromAnyThread dialog. Clicking
        /// it yields NIMessageBoxResult.OK and opens the full error text.
        /// </summary>
        internal const string ErrorDialogShowMoreInfoButtonText = "Show more information";

        /// <summary>
        /// Text for the button that dismisses the error dialog without showing more information.
        /// </summary>
        internal const string ErrorDialogCloseButtonText = "Close";

        /// <summary>
        /// Count of version commands.
        /// </summary>
        public static int CountOfVersionCommands { get; } = 4;

        /// <summary>
        /// Method which will prompt the user with a file dialog to select an .nivssdf System Definition
        /// file and set it as the active system definition of the project.
        /// </summary>
        /// <param name="project">A VeriStand project.</param>
        /// <param name="title">The title of the file dialog</param>
        /// <returns>An awaitable task.</returns>
        public static async Task ShowFileDialogAndUpdateSystemDefinitionOnProjectAsync(Project project, string title)
        {
            // ShortPathOpenFileDialog is limited to .nivssdf files by its filter.
            var openDialog = new ShortPathOpenFileDialog
            {
                Title = title,
                Filter = "VeriStand System Definition(.nivssdf)|*.nivssdf"
            };
            // ShowDialog returns a nullable bool. Only true starts the load, so both false and
            // null are treated as a cancel and the project is left as it was.
            if (openDialog.ShowDialog() == true)
            {
                // The selected file is passed together with the given project, so the helper loads
                // the definition for that project rather than for whichever project is active.
                await project.Host.GetSharedExportedValue<VeriStandHelper>().SetAndLoadActiveSystemDefinitionAsync(openDialog.FileName, project);
            }
        }

        /// <summary>
        /// Sets the gateway address on the active project.
        /// </summary>
        internal static void UpdateGatewayAddressOnProject(string address, ICompositionHost host)
        {
            // Ignores any specific project and always writes the address to the document manager's
            // active project at the time of the call.
            host.GetSharedExportedValue<IDocumentManager>().ActiveProject.SetGatewayAddress(address);
        }

        /// <summary>
        /// Gets a value indicating whether an exported project template is being used to create a new project.
        /// </summary>
        internal static bool CreatingProjectFromTemplate { get; private set; }

        /// <summary>
        /// Creates a new project and initializes the content folder with the files copied from a project template.  Prior to calling
        /// this method, an .nivsproj will have been selected from the project template folder.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="templatePath">The full path to the project template file.</param>
        /// <param name="projectPath">The full path for the project file.</param>
        /// <param name="systemDefinition">The full path to an existing system definition, or <see cref="string.Empty"/>.</param>
        /// <param name="gateway">The name or IP address of the gateway.</param>
        /// <returns>A task, encapsulating an opened project.</returns>
        public static async Task<Project> CreateProjectAsync(this ICompositionHost host, string templatePath, string projectPath, string systemDefinition, string gateway = "")
        {
            Project newProject;
            try
            {
                // Set first so that code running during the copy, open and load steps can see that
                // a template-based creation is in progress. It is cleared later, after the system
                // definition has been loaded.
                CreatingProjectFromTemplate = true;

                IDocumentManager documentManager = host.GetSharedExportedValue<IDocumentManager>();

                string projectFileName = LongPath.GetFileName(projectPath);

                // Case-insensitive check that the new file name ends in the host's project file
                // extension.
                bool fileNameExtensionIsProjectFileExt = StringUtilities.GetFileNameExtension(projectFileName).Equals(Project.GetProjectFileExtension(host), StringComparison.OrdinalIgnoreCase);
                // Example: with a matching extension, "Rig" plus that extension gives the name
                // "Rig". A name with any other extension, such as "Rig.v2", is kept whole as
                // "Rig.v2". This name is used when renaming files below.
                string newProjectName = fileNameExtensionIsProjectFileExt ? LongPath.GetFileNameWithoutExtension(projectFileName) : projectFileName;

                // If GetDirectoryName returns null, the empty string is used so the existence
                // check and the copy still receive a string.
                string destinationProjectDirectory = LongPath.GetDirectoryName(projectPath) ?? string.Empty;
                string sourceProjectName = LongPath.GetFileName(templatePath);
                string sourceProjectNameWithoutExtension = LongPath.GetFileNameWithoutExtension(sourceProjectName);
                string templateProjectDirectory = LongPath.GetDirectoryName(templatePath);

                // A system definition counts as specified only if the path is non-empty and the
                // file exists. A path to a missing file is treated the same as none, and the
                // template's own .nivssdf is used instead.
                bool specifiesSystemDefinition = !string.IsNullOrEmpty(systemDefinition) && LongPathFile.Exists(systemDefinition);
                string deleteSystemDefinition = string.Empty;

                // Copy files to the destination folder.
                if (!LongPathDirectory.Exists(destinationProjectDirectory))
                {
                    // A failure to create the folder is reported in a message box and null is
                    // returned. Nothing has been copied at that point, and the usage log at the
                    // end of the method is skipped.
                    try
                    {
                        LongPathDirectory.CreateDirectory(destinationProjectDirectory);
                    }
                    catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
                    {
                        NIMessageBox.Show(ex.Message, LocalizedStrings.CreateNewProjectFailure, NIMessageBoxButton.OK, MessageBoxImage.Hand);
                        return null;
                    }
                }

                // Copies the whole template folder into the destination. The template's project
                // file is then moved to the requested project path, so it takes the caller's file
                // name.
                FileUtilities.CopyDirectory(templateProjectDirectory, destinationProjectDirectory, new CopyDirectoryOptions { ErrorPolicy = CopyDirectoryErrorPolicy.SupercedeAndCoalesce });
                LongPathFile.Move(LongPath.Combine(destinationProjectDirectory, sourceProjectName), projectPath);

                // Acquire, or create, the cache directory.
                var cacheDestinationDirectory = LongPath.Combine(destinationProjectDirectory, ".cache");
                // The project cache file lives in the ".cache" subfolder, so the folder must exist
                // before a cache file can be moved into it.
                if (!LongPathDirectory.Exists(cacheDestinationDirectory))
                {
                    LongPathDirectory.CreateDirectory(cacheDestinationDirectory);
                }

                // Move the project cache file and rename it to match the new project name, if the source project cache file is found.
                var sourceProjectCacheFileName = LongPath.ChangeExtension(sourceProjectName, ".nivsprjcache");
                // The template's cache file is looked for first beside the project file and then
                // in ".cache". Example: template "Demo" gives "Demo.nivsprjcache".
                var sourceProjectCacheFilePath = LongPath.Combine(destinationProjectDirectory, sourceProjectCacheFileName);
                if (!LongPathFile.Exists(sourceProjectCacheFilePath))
                {
                    sourceProjectCacheFilePath = LongPath.Combine(cacheDestinationDirectory, sourceProjectCacheFileName);
                }

                if (LongPathFile.Exists(sourceProjectCacheFilePath))
                {
                    // If a project cache with the new name already exists, ignore this file.
                    var renamedProjectCacheFilePath = LongPath.Combine(cacheDestinationDirectory, LongPath.ChangeExtension(projectFileName, ".nivsprjcache"));
                    // Moves the cache into ".cache" under the new project's name, for example
                    // "Rig.nivsprjcache". If a file with that name is already there, the
                    // template's cache file is left where it is.
                    if (!LongPathFile.Exists(renamedProjectCacheFilePath))
                    {
                        LongPathFile.Move(sourceProjectCacheFilePath, renamedProjectCacheFilePath);
                    }
                }

                // Remove read-only attributes from the copied files.
                var newProjectFiles = LongPathDirectory.GetFiles(destinationProjectDirectory, "*", System.IO.SearchOption.AllDirectories);
                // Clears the read-only flag on every copied file in all subfolders. The later
                // moves, the in-place XML rewrite of the legacy project and the final save all
                // need to write to these files.
                foreach (var file in newProjectFiles)
                {
                    LongPathFile.SetReadOnly(file, false);
                }

                // Renaming of template-named files happens only when the project file name differs
                // from the template's file name.
                var shouldRename = projectFileName != sourceProjectName;

                // The new project is opened before the loop so that its own host and document
                // manager can check name uniqueness and receive the added documents. The first
                // argument is whether the currently active project is not the default one.
                newProject = await documentManager.OpenProjectAsync(!documentManager.ActiveProject.IsDefault, null, projectPath);
                var newHost = newProject.Host;
                var newDocumentManager = newHost.GetSharedExportedValue<IDocumentManager>();          

                string legacyProjectFile = null;
                // Maps old file names to new file names. It starts with the template project file
                // name mapped to the new project file name, and it is used to rewrite references
                // in a legacy project file.
                Dictionary<string, string> nameChanges = new Dictionary<string, string> { [sourceProjectName] = LongPath.GetFileName(projectPath) };

                // ToArray takes a snapshot of the folder before the loop starts. The loop moves
                // files inside the same folder, so enumerating lazily could skip renamed files or
                // visit them twice.
                foreach (var fullFilePath in LongPathDirectory.EnumerateFiles(destinationProjectDirectory).ToArray())
                {
                    var fileExtension = LongPath.GetExtension(fullFilePath);

                    // Skip the source project file.
                    if (fileExtension == ".nivsprj")
                    {
                        continue;
                    }

                    // Both variables start as the original name. newFileName changes only if the
                    // file is renamed.
                    var fileName = LongPath.GetFileName(fullFilePath);
                    var newFileName = LongPath.GetFileName(fullFilePath);
                    var newFilePath = fullFilePath;
                    // Rename files as necessary
                    if (shouldRename && LongPath.GetFileNameWithoutExtension(newFileName) == sourceProjectNameWithoutExtension
                        && newHost.GetSharedExportedValue<IDocumentManager>().ActiveProject.IsNameUniqueInProject(newFileName))
                    {
                        newFileName = newProjectName + fileExtension;
                        newFilePath = LongPath.Combine(destinationProjectDirectory, newFileName);
                        LongPathFile.Move(fullFilePath, newFilePath);
                        nameChanges[fileName] = newFileName;
                    }

                    // Add the other documents, except for the project cache file.
                    if (fileExtension == ".nivsprjcache")
                    {
                        // The cache file is still renamed above when its base name matches, but it
                        // is never added as a project document.
                        continue;
                    }

                    if (fileExtension == ".nivssdf")
                    {
                        // With no system definition from the caller, the copied .nivssdf is used.
                        // If several exist, the last one enumerated is the one used.
                        if (!specifiesSystemDefinition)
                        {
                            // We'll use the system definition from the project if one was not specified.
                            systemDefinition = newFilePath;
                        }
                        else
                        {
                            // The caller's system definition takes precedence. The template's copy
                            // is only remembered here and is deleted after the project has been
                            // saved.
                            deleteSystemDefinition = newFilePath;
                        }
                    }
                    else if (fileExtension == ".nivsproj")
                    {
                        // The legacy project file is not added in the loop. It is rewritten with
                        // nameChanges first and added afterwards; if several exist, only the last
                        // one is processed.
                        legacyProjectFile = newFilePath;
                    }
                    else if (newDocumentManager.ActiveProject.IsNameUniqueInProject(newFileName))
                    {
                        // Every other file is added as a document only if its name is still unique
                        // within the new project.
                        await newDocumentManager.AddDocumentAsync(newFilePath);
                    }
                }

                if (!string.IsNullOrEmpty(legacyProjectFile))
                {
                    // The rewrite runs before the file is added, so the project loads references
                    // that already point at the renamed files.
                    UpdateLegacyProject(legacyProjectFile, nameChanges);
                    await newDocumentManager.AddDocumentAsync(legacyProjectFile);
                }

                // Setup the new project's system definition now that all files within the project folder are set.
                var indeedFirstProj = newHost.GetSharedExportedValue<VeriStandHelper>();
                // The gateway is set on the new host's helper before the system definition is
                // loaded. An empty string is passed through unchanged.
                indeedFirstProj.Gateway = gateway;
                await indeedFirstProj.SetAndLoadActiveSystemDefinitionAsync(systemDefinition);

                // Cleared only on this success path, after loading and before project
                // initialization.
                CreatingProjectFromTemplate = false;

                // Initialize the project.
                await VeriStandProjectInitialization.GetFrom(newHost).InitializeVeriStandProjectAsync(newProject, true, gateway);

                // Save all documents.
                await newDocumentManager.SaveAllAsync(true);

                // Update the legacy project with the specified system definition.
                if (specifiesSystemDefinition)
                {
                    // Updates the legacy project with the caller's system definition. Only then is
                    // the unused template copy removed from disk.
                    await VeriStandInterop.UpdateSystemDefinitionInLegacyProjectAsync(newHost);
                    if (!string.IsNullOrEmpty(deleteSystemDefinition))
                    {
                        LongPathFile.Delete(deleteSystemDefinition);
                    }
                }
                else if (!newHost.IsProductInOperatorMode())
                {
                    // Refresh the file path stored in the system definition, but only in editor mode.
                    RefreshPathInSystemDefinition(newProject.GetActiveSystemDefinitionEnvoy());
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // The error is logged with a fixed numeric identifier. If the feature set's
                // DisplayLoadError returns false, a generic failure message box with the exception
                // text is shown instead.
                Log.ReportErrorInternal(2843474369, ex, "Failed to create a new project");
                if (!host.GetSharedExportedValue<IApplicationFeatureSet>().DisplayLoadError(ex, string.Empty, false))
                {
                    NIMessageBox.Show(NationalInstruments.VeriStand.Resources.LocalizedStrings.CreateNewProjectFailure + Environment.NewLine + Environment.NewLine + ex.Message);
                }

                newProject = null;
            }

            // Creation is logged both after success and after a caught failure. The early return
            // at directory creation skips it.
            ProjectUsageDataLoggingHelper.LogCreateProject();
            return newProject;
        }

        /// <summary>
        /// Method which refreshes the file path stored in the system definition.
        /// </summary>
        /// <param name="systemDefinitionEnvoy">Envoy corresponding to the project's system definition</param>
        private static void RefreshPathInSystemDefinition(Envoy systemDefinitionEnvoy)
        {
            // The stored path is updated only when the root node type's name differs from the file
            // name without extension. Example: "Rig.nivssdf" with a root named "Demo" is updated.
            // Marking the envoy dirty lets a later save write the change.
            var systemDefinitionPath = systemDefinitionEnvoy.GetFilePath();
            var systemDefinition = SystemDefinitionReferencedFileService.FromEnvoy(systemDefinitionEnvoy).SystemDefinitionWrapper.SystemDefinition;
            if (systemDefinition.Root.BaseNodeType.Name != LongPath.GetFileNameWithoutExtension(systemDefinitionPath))
            {
                systemDefinition.UpdateFilePath(systemDefinitionPath);
                systemDefinitionEnvoy.SetDirty(true);
            }
        }

        /// <summary>
        /// Rename the file references in the legacy project file, if applicable.
        /// </summary>
        private static void UpdateLegacyProject(string legacyProjectFile, Dictionary<string, string> nameChanges)
        {
            // Returns without touching the disk for a null or empty path.
            if (string.IsNullOrEmpty(legacyProjectFile))
            {
                return;
            }

            // The file is opened for both reading and writing, so the same stream can be loaded,
            // rewritten and saved without reopening it.
            using (var stream = LongPathFile.Open(legacyProjectFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite))
            {
                var document = XDocument.Load(stream);
                // Every attribute of every element is checked. Only a value equal to a whole key
                // in nameChanges is replaced. Example: "Demo.nivssdf" becomes "Rig.nivssdf", but a
                // longer path that merely contains that name is left unchanged.
                foreach (var element in document.Descendants())
                {
                    foreach (var attribute in element.Attributes().WhereNotNull())
                    {
                        if (nameChanges.TryGetValue(attribute.Value, out var updatedValue))
                        {
                            attribute.Value = updatedValue;
                        }
                    }
                }

                // Rewinding and truncating before saving makes the new XML replace the old content
                // fully. Without truncation, shorter output would leave trailing bytes of the old
                // file behind.
                stream.Position = 0;
                stream.SetLength(0);
                document.Save(stream);
            }
        }

        /// <summary>
        /// Asynchronously connects to the VeriStand Gateway when starting an operator project from the command line.
        /// </summary>
        /// <param name="host">The Composition Host.</param>
        /// <returns>A Task that encapulates connecting to the VeriStand Gateway.</returns>
        internal static Task ConnectFromCommandLineAsync(this ICompositionHost host)
        {
            // The disconnect dialog is hidden before the connect check, so it stays hidden even
            // when no connection is attempted.
            host.GetGatewayProvider().HideDisconnectDialog = true;
            if (!CanExecuteGatewayConnect(host))
            {
                // When the connect command would be disabled, this returns a completed task, so
                // callers can always await the result.
                return Task.CompletedTask;
            }

            return GatewayConnectAsync(host);
        }

        /// <summary>
        /// Fire-and-forget handlers for the menu commands. The async work continues after the
        /// handler returns.
        /// </summary>
        private static void OnGatewayConnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            GatewayConnectAsync(host).IgnoreAwait();

        private static void OnGatewayDisconnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            GatewayDisconnectAsync(host).IgnoreAwait();

        internal static async Task GatewayConnectAsync(ICompositionHost host)
        {
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            // Waits for any system definition update in progress before checking its validity, so
            // a connect issued during a load runs against the final state.
            await helper.UpdatingSystemDefinitionTask;
            if (!helper.IsSystemDefinitionValid)
            {
                LogHelper.LogDeploySystemDefinitionUnavailable(LogHelper.DeployCommand.Connect);
                return;
            }

            // An existing connection to a running Gateway is logged as not ready, and no second
            // connect is attempted.
            if (host.IsConnectedToRunningGateway())
            {
                LogHelper.LogDeploySystemStateNotReady(LogHelper.DeployCommand.Connect);
                return;
            }

            // Errors from the connect attempt are reported inside this call, not thrown to the
            // caller.
            await host.ConnectActiveRunTimeServiceProviderAndReportErrorsAsync();
        }

        internal static async Task GatewayDisconnectAsync(this ICompositionHost host)
        {
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            // Unlike connect, disconnect does not wait for a running update. It logs the
            // definition as unavailable and returns.
            if (!helper.IsSystemDefinitionValid || helper.UpdatingSystemDefinition)
            {
                LogHelper.LogDeploySystemDefinitionUnavailable(LogHelper.DeployCommand.Disconnect);
                return;
            }

            // With no connection to a running Gateway there is nothing to disconnect, so the state
            // is logged and the method returns.
            if (!host.IsConnectedToRunningGateway())
            {
                LogHelper.LogDeploySystemStateNotReady(LogHelper.DeployCommand.Disconnect);
                return;
            }

            await host.DisconnectActiveRunTimeServiceProviderAndReportErrorsAsync();
        }

        internal static void ShowConnectionError(Exception exception, ICompositionHost host)
        {
            host.ShowErrorFromAnyThread(exception, "Connection Error");
        }

        internal static void ShowDeploymentError(Exception exception, ICompositionHost host)
        {
            host.ShowErrorFromAnyThread(exception, "Deployment Error");
            // The log entry is written after the dialog is queued, and the dialog itself is shown
            // later on the UI thread.
            LogHelper.LogDeployFailedWithGatewayError(exception, LogHelper.DeployCommand.Deploy);
        }

        /// <summary>
        /// Picks the most useful text to show for an exception. This method can be called from any
        /// thread because the dialogs it uses are queued on the UI thread.
        /// </summary>
        internal static void ShowErrorFromAnyThread(this ICompositionHost host, Exception exception, string title)
        {
            var fullErrorMessage = exception.CovertErrorToMessage();
            if (exception is VeriStandException veriStandException)
            {
                // If the code resolves to a message, that message is shown first. It is followed
                // by detail entries from the full text, leaving out engine or Gateway call-chain
                // entries. The full text is offered behind the "Show more information" button.
                Error error = new Error(veriStandException.Code);
                if (!string.IsNullOrEmpty(error.ResolvedErrorMessage))
                {
                    // Try to get the error details first.
                    var errorUserMessage = new VeriStandException(error).CovertErrorToMessage().Trim();
                    string errorExceptionsText = string.Empty;
                    var errorDetails = GatewayErrorTextParser.GetVeriStandErrorDetailsFromFullError(fullErrorMessage);
                    errorDetails = errorDetails.Where(entry => !GatewayErrorTextParser.IsEngineOrGatewayCallChainError(entry));
                    if (!errorDetails.IsEmpty())
                    {
                        // Example: details "A" and "B" give the message, a blank line, "A", a
                        // blank line, then "B".
                        errorExceptionsText = Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine + Environment.NewLine, errorDetails);
                    }

                    // Note that the details are shown after the error message.
                    var errorUserMessageWithDetails = errorUserMessage + errorExceptionsText;
                    host.ShowErrorFromAnyThread(errorUserMessageWithDetails, title, fullErrorMessage);
                    return;
                }

                // Without a resolved message, parsed possible reasons are shown, separated by
                // blank lines, with the full text behind the more-information button.
                var possibleReasons = GatewayErrorTextParser.GetPossibleReasonsTextFromFullError(fullErrorMessage);
                possibleReasons = possibleReasons.Where(reason => !GatewayErrorTextParser.IsEngineOrGatewayCallChainError(reason));
                if (!possibleReasons.IsEmpty())
                {
                    var possibleReasonsText = string.Join(Environment.NewLine + Environment.NewLine, possibleReasons);
                    host.ShowErrorFromAnyThread(possibleReasonsText, title, fullErrorMessage);
                    return;
                }

                // If no reasons are found, the full message is shown in a plain dialog.
                host.ShowErrorFromAnyThread(fullErrorMessage, title);
            }
            else
            {
                host.ShowErrorFromAnyThread(fullErrorMessage, title);
            }
        }

        /// <summary>
        /// Show the message in an error dialog on the main UI thread.  This call is asynchronous in that
        /// it does not block until the dialog is closed.
        /// </summary>
        /// <param name="host">The current composition host</param>
        /// <param name="message">Error message text.</param>
        internal static void ShowErrorFromAnyThread(this ICompositionHost host, string message, string title)
        {
            // In suppressed mode no dialog is shown. The message and a hit count are recorded so
            // the call can be checked without UI.
            if (NIMessageBox.Mode == NIMessageBoxModes.SupressMessageBox)
            {
                // To capture the message from a test.
                NIMessageBox.LastMessage = message;
                NIMessageBox.TestNoOpHitCount++;
                return;
            }

            // BeginInvoke queues the dialog at dialog-box priority and returns at once. The dialog
            // therefore appears after the caller has moved on.
            host.BeginInvoke(PriorityGroups.DialogBoxPriority, () =>
            {
                NIMessageBox.Show(message, title, NIMessageBoxButton.OK, MessageBoxImage.Hand);
            });
        }

        /// <summary>
        /// Show the message in a dialog with a show error button on the main UI thread.
        /// This call is asynchronous in that it does not block until the dialog is closed.
        /// </summary>
        /// <param name="host">The current composition host</param>
        /// <param name="message">Error message text.</param>
        /// <param name="moreInfoMessage">More information messasge text.</param>
        /// <param name="title">Title text.</param>
        private static void ShowErrorFromAnyThread(this ICompositionHost host, string message, string title, string moreInfoMessage)
        {
            // Records the short message, not the more-information text, when dialogs are
            // suppressed.
            if (NIMessageBox.Mode == NIMessageBoxModes.SupressMessageBox)
            {
                // To capture the message from a test.
                NIMessageBox.LastMessage = message;
                NIMessageBox.TestNoOpHitCount++;
                return;
            }

            host.BeginInvoke(PriorityGroups.DialogBoxPriority, () =>
            {
                var errorDialog = new NIMessageBoxWindow(null, message, title, NIMessageBoxButton.OKCustom, closeButtonText: ErrorDialogCloseButtonText, okCustomButtonText: ErrorDialogShowMoreInfoButtonText, image: NIMessageBoxImage.Error);
                errorDialog.ShowModal();
                // OK means the "Show more information" button was clicked. The full text is shown,
                // and then the same error dialog is queued again, so the user can go back and
                // forth until Close is clicked.
                if (errorDialog.Result == NIMessageBoxResult.OK)
                {
                    NIMessageBox.Show(moreInfoMessage, title, NIMessageBoxButton.OK, MessageBoxImage.Hand);
                    ShowErrorFromAnyThread(host, message, title, moreInfoMessage);
                }
            });
        }

        private static bool CanExecuteGatewayConnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            CanExecuteGatewayConnect(host);

        private static bool CanExecuteGatewayConnect(ICompositionHost host)
        {
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            // Connect is enabled only when no definition update is running, the definition is
            // valid, the gateway is valid and no running Gateway is connected.
            return !helper.UpdatingSystemDefinition && helper.IsSystemDefinitionValid && host.IsGatewayValid() && !host.IsConnectedToRunningGateway();
        }

        /// <summary>
        /// Disconnect depends only on a live connection. GatewayDisconnectAsync checks the
        /// definition state itself when it runs.
        /// </summary>
        private static bool CanExecuteGatewayDisconnect(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            host.IsConnectedToRunningGateway();

        /// <summary>
        /// This field must stay above OperationModeCommand because static field initializers run in
        /// textual order. Declared below it, OperationModeCommand would receive null.
        /// </summary>
        private static readonly ICommandParameter _operationModeCommandParameter = new ChoiceCommandParameter
        {
            Choices = new[]
            {
                new ChoiceCommandParameterChoice(ProjectOperationMode.Administrator, (ImageSource)null, "Administrator"),
                new ChoiceCommandParameterChoice(ProjectOperationMode.Operator, (ImageSource)null, "Operator")
            }
        };

        /// <summary>
        /// The command to show the VeriStand version group.
        /// </summary>
        public static readonly ICommandEx VersionGroupCommand = new ShellRelayCommand
        {
            UniqueId = "NI.ProjectCommands:VersionGroup",
            LabelTitle = "Version"
        };

        /// <summary>
        /// The command to show the VeriStand operation mode.
        /// </summary>
        public static readonly ICommandEx OperationModeCommand = new ShellCommandInstance(
            new ShellRelayCommand(ExecuteOperationMode, CanExecuteOperationMode)
            {
                UniqueId = "NI.ProjectCommands:OperationMode",
                LabelTitle = "Privilege level"
            },
            _operationModeCommandParameter);

        /// <summary>
        /// The command to show the Output tool window.
        /// </summary>
        public static readonly ToolWindowCommand OutputToolWindowCommand =
            new ToolWindowCommand(
                "{F847A3C9-11C3-48da-8524-AF86770691C5}",
                0.495)
            {
                LabelTitle = "_Output",
                MenuParent = MenuPathCommands.ViewMenu
            };

        /// <summary>
        /// The command to connect to the VeriStand Gateway.
        /// </summary>
        public static readonly ICommandEx GatewayConnectCommand = new ShellRelayCommand(OnGatewayConnect, CanExecuteGatewayConnect)
        {
            UniqueId = "NI.ProjectCommands:GatewayConnect",
            LabelTitle = "_Connect",
            MenuParent = VeriStandCommands.OperateMenu,
            Shortcut = new ShellKeyGesture(Key.F8)
        };

        /// <summary>
        /// The command to disconnect from the VeriStand Gateway.
        /// </summary>
        public static readonly ICommandEx GatewayDisconnectCommand = new ShellRelayCommand(OnGatewayDisconnect, CanExecuteGatewayDisconnect)
        {
            UniqueId = "NI.ProjectCommands:GatewayDisconnect",
            LabelTitle = "Di_sconnect",
            MenuParent = VeriStandCommands.OperateMenu,
            Shortcut = new ShellKeyGesture(Key.F9)
        };

        /// <summary>
        /// The execute handler is null, so this command only shows a label. Its can-execute handler
        /// sets the label text.
        /// </summary>
        private static readonly ICommandEx _versionLabelCommand = new ShellRelayCommand(null, CanExecuteVersionLabel)
        {
            UniqueId = "NI.ProjectCommands:VersionLabel"
        };

        /// <summary>
        /// Shared by all four version value instances. The parameter string decides which part of
        /// the version is read or written.
        /// </summary>
        private static readonly ICommandEx _versionCommand = new ShellRelayCommand(OnVersion, CanExecuteVersion)
        {
            UniqueId = "NI.ProjectCommands:Version"
        };

        private static bool CanExecuteVersionLabel(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Uses the parameter string itself, for example "Minor", as the label text, and always
            // enables the label.
            TextCommandParameter.SetText(parameter, (string)parameter.Parameter);
            return true;
        }

        private static bool CanExecuteVersion(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The version is read from the active project each time the command state is queried,
            // so the shown value follows project changes.
            var version = host.GetSharedExportedValue<IDocumentManager>().ActiveProject.GetVersion();
            int value = 0;
            // An unrecognized parameter leaves the value at 0. If the project version lacks a
            // Build or Revision part, System.Version reports -1 for it.
            switch ((string)parameter.Parameter)
            {
                case Major:
                    value = version.Major;
                    break;
                case Minor:
                    value = version.Minor;
                    break;
                case Build:
                    value = version.Build;
                    break;
                case Revision:
                    value = version.Revision;
                    break;
            }

            ValueCommandParameter.SetValue(parameter, value);
            return true;
        }

        private static void OnVersion(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // A negative entry is ignored and the version is left unchanged.
            var newNumber = (int)ValueCommandParameter.GetValue(parameter);
            if (newNumber >= 0)
            {
                var project = host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
                var currentVersion = project.GetVersion();
                Version newVersion = currentVersion;
                switch ((string)parameter.Parameter)
                {
                    case Major:
                        newVersion = new Version(newNumber, currentVersion.Minor, currentVersion.Build, currentVersion.Revision);
                        break;
                    case Minor:
                        newVersion = new Version(currentVersion.Major, newNumber, currentVersion.Build, currentVersion.Revision);
                        break;
                    case Build:
                        newVersion = new Version(currentVersion.Major, currentVersion.Minor, newNumber, currentVersion.Revision);
                        break;
                    case Revision:
                        newVersion = new Version(currentVersion.Major, currentVersion.Minor, currentVersion.Build, newNumber);
                        break;
                }

                project.TransactSetVersion(newVersion);
            }
        }

        private static bool CanExecuteOperationMode(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Selects the project's current mode in the choice parameter, so the control shows the
            // actual setting whenever its state is queried.
            ProjectOperationMode operationMode = host.GetActiveProject().GetOperationMode();
            ChoiceCommandParameter.SetChosen(parameter, operationMode);

            // Changing the mode requires a license to edit system definitions, no connection to a
            // running Gateway and no Gateway update in progress.
            return host.LicensedToEditSystemDefinition()
                && !host.IsConnectedToRunningGateway() && !host.IsUpdatingGateway();
        }

        private static void ExecuteOperationMode(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The parameter must be a ChoiceCommandParameter. Its chosen value is one of the two
            // ProjectOperationMode choices defined in _operationModeCommandParameter.
            var newMode = (ProjectOperationMode)((ChoiceCommandParameter)parameter).Chosen;
            host.GetActiveProject().TransactSetOperationMode(newMode);
        }
    }
}
