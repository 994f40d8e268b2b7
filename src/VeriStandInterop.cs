using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Search;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.NIMaxConversion;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.Internal.FileTransfer;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.CBSCommon.DataFilesPane.Services;
using DirectoryUtilities = NationalInstruments.VeriStand.Internal.DirectoryUtilities;
using SpecialDirectories = NationalInstruments.VeriStand.Internal.SpecialDirectories;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Provides methods for interoperability with other VeriStand tools.
    /// </summary>
    public static class VeriStandInterop
    {
        /// <summary>
        /// Process name of the System Explorer running .NET application.
        /// </summary>
        public const string SystemExplorerProcessName = "System Explorer";
        /// <summary>
        /// Window name of the System Explorer .NET application.
        /// </summary>
        public const string SystemExplorerWindowName = "System Explorer -";
        /// <summary>
        /// Filename of the System Explorer .NET application.
        /// </summary>
        public const string SystemExplorerFileName = "System Explorer.exe";

        /// <summary>
        /// Process name of the VeriStand Development Tools process.
        /// </summary>
        public const string DevProcessName = "LabVIEW";
        /// <summary>
        /// File name of the Stimulus Profile Editor.
        /// </summary>
        public const string StimulusProfileEditorFileName = "StimulusProfileEditor.exe";

        /// <summary>
        /// The window title of the legacy Options Dialog Box.
        /// </summary>
        public const string LegacyOptionsDialogTitle = "Options";

        /// <summary>
        /// Command line argument to pass to System Explorer for launching Read-only.
        /// </summary>
        public const string ReadOnlySystemExplorerFlag = "/READONLY";

        /// <summary>
        /// Path value of the alias property Referenced Channel.
        /// </summary>
        public const string AliasReferencedChannelProperty = "Referenced Channel";

        /// <summary>
        /// Gets the application Window or null if it cannot be retrieved.
        /// </summary>
        /// <param name="editSite">An edit site (can be <see langword="null"/>).</param>
        /// <returns>The Window.</returns>
        public static Window GetApplicationCurrentWindow(DocumentEditSite editSite)
        {
            // With no edit site, the application's main window is used instead.
            if (editSite == null)
            {
                return GetApplicationCurrentWindow();
            }

            var currentWindow = editSite.RootVisual.AsType<Window>();
            if (currentWindow == null)
            {
                // When the edit site's root is not a Window, the error is logged and the main
                // window is used instead.
                Log.ReportErrorInternal(4096194643u, "Failed to get root window from DocumentEditSite");
                return GetApplicationCurrentWindow();
            }

            return currentWindow;
        }

        /// <summary>
        /// Gets the application Window or null if it cannot be retrieved.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <returns>The Window.</returns>
        public static Window GetApplicationCurrentWindow(ICompositionHost host)
        {
            // Whatever edit site is guessed, including none, goes through the same fallback.
            return GetApplicationCurrentWindow(DocumentEditSite.GuessEditSite(host));
        }

        /// <summary>
        /// Gets the application Window or null if it cannot be retrieved.
        /// </summary>
        /// <returns>The Window.</returns>
        public static Window GetApplicationCurrentWindow()
        {
            var window = System.Windows.Application.Current?.MainWindow;
            var windowType = window?.GetType();
            // A null main window is only logged outside test code; null is returned in both cases.
            if (window == null && !GlobalTestingState.IsInTestCode)
            {
                Log.LogError(1304145299u, null, "Null MainWindow.");

                return window;
            }

            // A window of an unexpected type is logged but still returned.
            if (windowType != null && !windowType.ToString().Contains("StudioWindow"))
            {
                Log.LogError(3395403933u, null, string.Format("MainWindow is not of expected type. Actual type: {0}", windowType));
            }

            return window;
        }

        /// <summary>
        /// Gets a reference to the current legacy process.
        /// </summary>
        /// <returns>A reference to the current legacy process.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method returns null if a reference to the current legacy process could not be retrieved.")]
        public static Process GetLegacyProcess()
        {
            // Process names are looked up without the ".exe" extension.
            return GetProcessByName(LongPath.GetFileNameWithoutExtension("VeriStand Project Explorer.exe"));
        }

        /// <summary>
        /// Gets a reference to a process with the given name.
        /// </summary>
        /// <param name="name">The process name.</param>
        /// <returns>A reference to the given process.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This just returns null if nothing is found.")]
        public static Process GetProcessByName(string name)
        {
            // Returns the first matching process that has not exited, or null when there is none.
            foreach (var p in Process.GetProcessesByName(name))
            {
                try
                {
                    // The process could have exited after the call to GetProcessesByName, then accessing the HasExited property will throw an InvalidOperationException.
                    if (!p.HasExited)
                    {
                        return p;
                    }
                }
                catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex)) { }
            }
            return null;
        }

        /// <summary>
        /// Gets the process for System Explorer.
        /// </summary>
        /// <returns>A reference to the SystemExplorerProcess.</returns>
        public static Process GetSystemExplorerProcess()
        {
            return GetProcessByName(SystemExplorerProcessName);
        }

        /// <summary>
        /// Gets the legacy process and SystemExplorer window handles.
        /// </summary>
        /// <returns>A list of window handles.</returns>
        public static IEnumerable<IntPtr> GetLegacyVeriStandWindows()
        {
            // Legacy process windows are yielded before System Explorer windows, so TryFindWindow
            // returns a legacy window first when both match.
            Process proc = GetLegacyProcess();
            if (proc != null)
            {
                foreach (var process in SafeEnumerateProcessWindowHandles(proc))
                {
                    yield return process;
                }
            }
            proc = GetSystemExplorerProcess();
            if (proc != null)
            {
                foreach (var process in SafeEnumerateProcessWindowHandles(proc))
                {
                    yield return process;
                }
            }
        }

        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "Just handling an extremely rare catch-all for things that should not throw.")]
        private static IEnumerable<IntPtr> SafeEnumerateProcessWindowHandles(Process process)
        {
            try
            {
                // ToList forces the enumeration inside the try, so failures are caught here and
                // not later in the caller's loop.
                return NativeMethods.EnumerateProcessWindowHandles(process.Id).ToList();
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex)) { }
            return Enumerable.Empty<IntPtr>();
        }

        /// <summary>
        /// Try to find a window with the specified name and return its HWND.
        /// </summary>
        /// <param name="partOfName">The string to find in the window name.</param>
        /// <returns>The window handle is found, <see cref="IntPtr.Zero"/> if not.</returns>
        public static IntPtr TryFindWindow(string partOfName)
        {
            // A null or empty name returns Zero without enumerating any windows.
            if (string.IsNullOrEmpty(partOfName))
            {
                return IntPtr.Zero;
            }
            try
            {
                foreach (var hwnd in GetLegacyVeriStandWindows())
                {
                    var name = NativeWindowMethods.GetWindowText(hwnd);
                    // Windows without a title are skipped.
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    // check whether the window name contains the text being searched for, or starts with it ignoring case
                    if (name.Contains(partOfName) || name.StartsWith(partOfName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return hwnd;
                    }
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // On a caught exception the error is logged and Zero is returned.
                Log.LogError(4280803155u, ex, "Exception in TryFindWindow(" + partOfName + ").");
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Brings the window to front if found.
        /// </summary>
        /// <param name="partOfName">string part of the to be searched for window title.</param>
        /// <param name="center"> A value indicating whether the window should be centered over the VeriStand window if found.</param>
        /// <returns>A value indicating whether the window needed to be brought to the front. Returns <see langword="true"/> if the window was found otherwise <see langword="false"/>.</returns>
        public static bool TryBringToFront(string partOfName, bool center)
        {
            return TryBringToFront(TryFindWindow(partOfName), center);
        }

        /// <summary>
        /// Brings the window to front if found.
        /// </summary>
        /// <param name="hwndDialog">The window handle to bring to the front.</param>
        /// <param name="center"> A value indicating whether the window should be centered over the VeriStand window if found.</param>
        /// <returns>A value indicating whether the window needed to be brought to the front. Returns <see langword="true"/> if the window was found otherwise <see langword="false"/>.</returns>
        public static bool TryBringToFront(IntPtr hwndDialog, bool center)
        {
            try
            {
                var currentWindow = GetApplicationCurrentWindow();
                // Without a handle or a main window nothing is moved and false is returned.
                if (hwndDialog != IntPtr.Zero && currentWindow != null)
                {
                    var container = new UIRectangle(currentWindow).GetRectangleOnScreen();

                    // get dialog location
                    NativeMethods.RECT rect = new NativeMethods.RECT();
                    // The result of GetWindowRect is not checked; on failure the rectangle stays
                    // zero and the return value below reports false when centering.
                    NativeMethods.GetWindowRect(hwndDialog, ref rect);
                    var child = new SMRect(new SMPoint(rect.Left, rect.Top), new SMPoint(rect.Right, rect.Bottom));
                    // NoSize is always set so the dialog keeps its size. Without centering, NoMove
                    // is added too, so only the z-order changes.
                    uint windowPosFlags = (uint)NativeMethods.WindowPosFlags.NoSize;

                    if (!center)
                    {
                        windowPosFlags = windowPosFlags | (uint)NativeMethods.WindowPosFlags.NoMove;
                    }

                    var platMonitor = PlatformScreen.ScreenFromVisual(currentWindow, PlatformMonitorDefaultBehavior.ReturnPrimaryScreenIfNoMonitorInformationAvailable);

                    //make sure the dialog is inside the Windows boundary of our current screen
                    var center_x = (int)Math.Max(platMonitor.Bounds.Left, container.Left + (container.Width - child.Width) / 2);
                    // Centers the dialog over the main window but never above or left of the
                    // monitor's bounds. For example, container Left 100, Width 1000 and dialog
                    // Width 400 give x = 100 + 300 = 400.
                    var center_y = (int)Math.Max(platMonitor.Bounds.Top, Math.Max(0, container.Top + (container.Height - child.Height) / 2));

                    // Succeeds only if the window position call succeeds and, when centering, the
                    // dialog rectangle read above was not empty.
                    return NativeWindowMethods.SetWindowPosition(hwndDialog, new WindowInteropHelper(currentWindow).Handle, center_x, center_y, 0, 0, windowPosFlags)
                        && (!center || child != SMRect.Zero);
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex)) { }

            return false;
        }

        /// <summary>
        /// Brings the window to front if found.
        /// </summary>
        /// <param name="partOfName">string part of the to be searched for window title.</param>
        /// <param name="center"> A value indicating whether the window should be centered over the VeriStand window if found.</param>
        /// <returns>The window handle if the window was found, <see cref="IntPtr.Zero"/> if not found.</returns>
        public static async Task<IntPtr> TryBringToFrontAsync(string partOfName, bool center)
        {
            IntPtr dlgHwnd = IntPtr.Zero;
            if (string.IsNullOrEmpty(partOfName))
            {
                return dlgHwnd;
            }
            // Polls up to 300 times at 200 ms, about 60 seconds in total. The delay comes before
            // each search so a just-started process has time to create its window.
            for (int i = 0; i < 300; i++)
            {
                await Task.Delay(200);
#pragma warning disable INST1007 // AvoidBeginInvokeError
                dlgHwnd = TryFindWindow(partOfName);
#pragma warning restore INST1007 // AvoidBeginInvokeError
                if (dlgHwnd != IntPtr.Zero)
                {
                    break;
                }
            }

            // Called even with Zero; TryBringToFront then returns false.
            TryBringToFront(dlgHwnd, center);
            return dlgHwnd;
        }

        /// <summary>
        /// Launches Stimulus Profile Editor for the active VeriStand project.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <param name="path">Profile to launch.</param>
        /// <returns><see langword="true"/> if successfully launched, <see langword="false"/> otherwise.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method will catch exceptions and log errors instead of passing them up to the caller.")]
        public static bool TryStartStimulusProfileEditor(ICompositionHost host, string path)
        {
            try
            {
                // The handle of an already running editor is captured before starting a new
                // process; that earlier window is then brought to the foreground.
                var editor = GetProcessByName(LongPath.GetFileNameWithoutExtension(StimulusProfileEditorFileName));
                var editorHwnd = editor?.MainWindowHandle ?? IntPtr.Zero;
                // The editor executable is taken from the DevTools special folder.
                var seq = LongPath.Combine(DirectoryUtilities.SpecialPathMappings[SpecialDirectories.DevTools], StimulusProfileEditorFileName);

                var args = string.Empty;

                if (!string.IsNullOrEmpty(path))
                {
                    // Quoted so that a path with spaces stays one argument; the gateway value
                    // below is appended unquoted.
                    args = "\"" + path + "\"";
                }

                var sdfPath = host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath;
                if (!string.IsNullOrEmpty(sdfPath))
                {
                    args += " /SDFPath=\"" + sdfPath + "\"";
                }

                var gateway = host.GetSharedExportedValue<VeriStandHelper>().Gateway;
                if (!string.IsNullOrEmpty(gateway))
                {
                    args += " /Gateway=" + gateway;
                }

                // A new editor process is started even when one is already running.
                var process = Process.Start(new ProcessStartInfo(seq, args));

                if (editorHwnd != IntPtr.Zero)
                {
                    NativeWindowMethods.SetForegroundWindow(editorHwnd);
                }
                // True whenever Process.Start returns a process; on any caught exception a message
                // box is shown and false is returned.
                return process != null;
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                NIMessageBox.Show(ex.Message, "Failure launching Stimulus Profile Editor.");
            }
            return false;
        }

        /// <summary>
        /// Editor status is cached before serializing so the saved settings include it. With no
        /// envoy manager or serializer, a completed task is returned.
        /// </summary>
        internal static Task SaveUserSettingsAsync(this Envoy envoy)
        {
            // Cache the status of any open targetdefinition document editors
            envoy.Host.GetSharedExportedValue<IDocumentManager>().OpenDocuments
                .OfType<TargetDefinitionDocument>()
                .SelectMany(d => d.Editors)
                .ForEach(e => e.CacheEditorStatus());

            UserSettingsSerializer serializer = envoy.GetReferencedEnvoyManager()?.EnvoyManagerRootEnvoy.QueryService<UserSettingsSerializer>().FirstOrDefault();
            return serializer?.SaveUserSettingsAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Launches System Explorer with the given system definition file.
        /// </summary>
        /// <param name="site">An edit site used to show web progress on.</param>
        /// <param name="systemDefinitionEnvoy">Envoy of the system definition to launch System Explorer with.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        public static Task LaunchSystemExplorerAsync(DocumentEditSite site, Envoy systemDefinitionEnvoy)
        {
            return LaunchSystemExplorerAsync(site, systemDefinitionEnvoy, string.Empty);
        }

        /// <summary>
        /// Launches System Explorer with the given system definition file and highlights the node matching the given node path.
        /// </summary>
        /// <param name="site">An edit site used to show web progress on.</param>
        /// <param name="systemDefinitionEnvoy">Envoy of the system definition to launch System Explorer with.</param>
        /// <param name="initialNodePath">The system definition node path to highlight after launching.</param>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions directly.")]
        public static async Task LaunchSystemExplorerAsync(DocumentEditSite site, Envoy systemDefinitionEnvoy, string initialNodePath)
        {
            try
            {
                // Thrown inside the try so that it is reported by the message box in the catch
                // below.
                if (systemDefinitionEnvoy == null)
                {
                    throw new FileNotFoundException("SystemDefinition not found");
                }

                var documentManager = site.Host.GetSharedExportedValue<IDocumentManager>();

                // before closing the system definition editing envoy we want to allow the user to save unsaved changes made to the system definition
                if (systemDefinitionEnvoy.IsDirty())
                {
                    var systemDefDoc = documentManager.GetAlreadyBoundDocument(systemDefinitionEnvoy);
                    if (systemDefDoc != null)
                    {
                        var result = (MessageBoxResult)NIMessageBox.Show(
                            null,
                            "Save changes made in software view? If not, they will be overwritten by System Explorer.",
                            "Save Document",
                            NIMessageBoxButton.YesNoCancel,
                            "Save",
                            "No",
                            "Cancel");

                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            await documentManager.SaveDocumentAsync(systemDefDoc);
                        }
                    }
                }

                // Checked after the optional save; a missing file ends in the failure message box
                // below.
                string path = systemDefinitionEnvoy.GetFilePath();
                if (string.IsNullOrEmpty(path) || !LongPathFile.Exists(path))
                {
                    throw new FileNotFoundException("System Definition not found", path);
                }

                bool canEditSystemDefinition = systemDefinitionEnvoy.CanEditSystemDefinition();

                var helper = site.Host.GetSharedExportedValue<VeriStandHelper>();
                // Waits for any pending system definition update before the path comparison and
                // launch.
                await helper.UpdatingSystemDefinitionTask;
                string arguments;

                // Launch via the legacy back door for the active project's system definition
                if (path == helper.SystemDefinitionPath && site.Host.CanConnectToLegacyProjectService())
                {
                    if (await site.Host.GetLegacyProjectService().LaunchSystemExplorerAsync(canEditSystemDefinition, initialNodePath, site))
                    {
                        return;
                    }
                }

                // Get the launch for system explorer
                var runLoc = LongPath.Combine(DirectoryUtilities.SpecialPathMappings[SpecialDirectories.DevTools], SystemExplorerFileName);
                if (!LongPathFile.Exists(runLoc))
                {
                    throw new FileNotFoundException("SystemExplorer.exe not found");
                }

                // Generate arguments
                arguments = CreateSystemExplorerArguments(path, initialNodePath, canEditSystemDefinition);

                // Launch System Explorer
                Process.Start(new ProcessStartInfo(runLoc, arguments));

                // The main window stays disabled and busy until System Explorer's window closes;
                // both are undone on dispose, even when an exception escapes.
                using (DisableRootWindow(site))
                using (site.SetBusy())
                {
                    // Bring the open dialog to the front
                    var systemExplorerHwnd = await TryBringToFrontAsync(SystemExplorerWindowName, true);
                    await MakeWindowModalAndWaitForCompleteAsync(site, systemExplorerHwnd);
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                NIMessageBox.Show(ex.Message, "Failure launching System Explorer.");
            }
        }

        /// <summary>
        /// Disables the root VeriStand Window.
        /// </summary>
        /// <param name="editSite">An edit site for getting the VeriStand root window.</param>
        /// <returns>An <see cref="IDisposable"/> that will re-enable the Window.</returns>
        internal static IDisposable DisableRootWindow(DocumentEditSite editSite)
        {
            // Without an edit site or a root Window, a disposable that does nothing is returned.
            Window window = editSite?.RootVisual.AsType<Window>();
            if (window != null)
            {
                IntPtr wpfWindowHandle = new WindowInteropHelper(window).Handle;
                NativeWindowMethods.EnableWindow(wpfWindowHandle, false);
                // Disposing re-enables the same handle that was disabled here.
                return new DisposeAction(() => NativeWindowMethods.EnableWindow(wpfWindowHandle, true));
            }

            return DisposeAction.DisabledInstance;
        }

        internal static async Task MakeWindowModalAndWaitForCompleteAsync(DocumentEditSite editSite, IntPtr modalWindow)
        {
            // A Zero handle returns at once.
            if (modalWindow != IntPtr.Zero)
            {
                IntPtr hwndOwner;
                uint modalWindowThread = NativeMethods.GetWindowThreadProcessId(modalWindow, out _);
                // ourThread starts equal to the modal thread, so without an owner window neither
                // the attach nor the detach below happens.
                uint ourThread = modalWindowThread;
                Window ourWindow = GetApplicationCurrentWindow(editSite);
                hwndOwner = ourWindow?.GetHandle() ?? IntPtr.Zero;
                if (hwndOwner != IntPtr.Zero)
                {
                    // Set the modal window to be owned by our window.
                    // This makes it on top of our window, but doesn't disable ours.
                    NativeWindowMethods.SetWindowLongPtr(modalWindow, GetWindowLongType.HWndParent, hwndOwner);
                    ourThread = NativeMethods.GetWindowThreadProcessId(hwndOwner, out _);
                    if (modalWindowThread != ourThread)
                    {
                        // Input is attached only when the windows run on different threads.
                        NativeMethods.AttachThreadInput(modalWindowThread, ourThread, true);
                    }
                }

                NativeWindowMethods.ShowWindow(modalWindow, ShowWindowCommand.Show);
                NativeWindowMethods.SetForegroundWindow(modalWindow);

                // Waits, checking every 100 ms, until the external window is destroyed, while the
                // caller keeps our window disabled.
                while (NativeWindowMethods.IsWindow(modalWindow))
                {
                    await Task.Delay(100);
                }

                ourWindow?.Activate();

                // Same condition as the attach above, so input is only detached when it was
                // attached.
                if (modalWindowThread != ourThread)
                {
                    NativeMethods.AttachThreadInput(modalWindowThread, ourThread, false);
                }
            }
        }

        /// <summary>
        /// Example: path "sys.x", node "Targets/A", read only gives "\"sys.x\" /NOLICENSEDIALOG
        /// /READONLY \"Targets/A\"". The quotes keep paths with spaces as single arguments.
        /// </summary>
        private static string CreateSystemExplorerArguments(string systemDefinitionFilePath, string initialNodePath, bool canEditSystemDefinition)
        {
            string arguments;
            arguments = "\"" + systemDefinitionFilePath + "\"";
            arguments += " /NOLICENSEDIALOG";
            if (!canEditSystemDefinition)
            {
                arguments += " " + ReadOnlySystemExplorerFlag;
            }

            if (!string.IsNullOrEmpty(initialNodePath))
            {
                arguments += " \"" + initialNodePath + "\"";
            }

            return arguments;
        }

        /// <summary>
        /// Gets a reference to the VeriStand runtime legacy project service.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <returns>An instance of VeriStand runtime legacy project service or <see langword="null"/> if one could not be located.</returns>
        public static IVeriStandLegacyProjectService GetLegacyProjectService(this ICompositionHost host)
        {
            return host.ActiveRunTimeServiceProvider().GetService<IVeriStandLegacyProjectService>();
        }

        /// <summary>
        /// Whether or not we believe we'll be able to connect to the legacy project service, based on whether
        /// we ever found out it on our initial activation.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <returns>Whether or not the legacy project service is valid.</returns>
        public static bool CanConnectToLegacyProjectService(this ICompositionHost host)
        {
            return host.GetLegacyProjectService().IsValid;
        }

        /// <summary>
        /// An asynchronous operation which returns whether or not we believe we'll be able to connect to the legacy project
        /// service after trying to re-connect if we ever lost connection to it after activation.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <returns>An asynchronous operation which returns whether or not the legacy project service is valid.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions via our connection dialog.")]
        public static async Task<bool> TryConnectToLegacyProjectServiceAsync(this ICompositionHost host)
        {
            var service = host.GetLegacyProjectService();
            try
            {
                // Connection failures are swallowed; IsValid then reports whether the service can
                // be used.
                await service.ConnectAsync();
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex)) { }

            return service.IsValid;
        }

        /// <summary>
        /// Merges two VeriStand projects together based the given <see cref="MergeProjectConflictMode"/>.
        /// </summary>
        /// <param name="basePath">The base project.</param>
        /// <param name="additionPath">The project to be added to the base.</param>
        /// <param name="destinationPath">The merged project if it successfully merged.</param>
        /// <param name="conflictMode">Conflict mode for the merge.</param>
        /// <returns>Returns the <see cref="MergeProjectResult"/>.</returns>
        public static MergeProjectResult MergeProjects(string basePath, string additionPath, string destinationPath, MergeProjectConflictMode conflictMode)
        {
            SystemDefinition baseSystemDefinition = new SystemDefinition(basePath);
            SystemDefinition additionalSystemDefinition = new SystemDefinition(additionPath);

            MergeProjectVisitor mergeProjectVisitor = new MergeProjectVisitor(baseSystemDefinition, additionalSystemDefinition, conflictMode);
            MergeProjectResult mergeResult = mergeProjectVisitor.Merge();

            if (mergeResult.Success)
            {
                // The merged definition is only written when the merge succeeds; a non-empty save
                // message is raised as InvalidOperationException.
                mergeResult.MergedDefinition.SaveSystemDefinitionFile(destinationPath, out string result);

                if (!string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(result);
                }
            }

            return mergeResult;
        }

        /// <summary>
        /// Deploys the active project to the Gateway.
        /// </summary>
        /// <param name="host">Host to show any deploy errors with.</param>
        /// <returns>Awaitable task.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions directly.")]
        public static async Task DeployAsync(ICompositionHost host)
        {
            try
            {
                await host.VeriStandRunTimeServiceProvider().DeployAsync();
                LogHelper.LogDeploySucceeded(LogHelper.DeployCommand.Deploy);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                ProjectCommands.ShowDeploymentError(ex, host);
            }
        }

        /// <summary>
        /// Undeploys the active project from the Gateway.
        /// </summary>
        /// <param name="host">Host to show any undeploy errors with.</param>
        /// <returns>Awaitable task.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions directly.")]
        public static async Task UndeployAsync(ICompositionHost host)
        {
            try
            {
                await host.VeriStandRunTimeServiceProvider().UndeployAsync();
                LogHelper.LogDeploySucceeded(LogHelper.DeployCommand.Undeploy);
                // Commands re-evaluate their availability after a successful undeploy.
                CommandExtensions.InvalidateRequerySuggested();
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // On failure the error is shown first and then logged.
                ProjectCommands.ShowConnectionError(ex, host);
                LogHelper.LogDeployFailedWithGatewayError(ex, LogHelper.DeployCommand.Undeploy);
            }
        }

        /// <summary>
        /// Gets the value of a scalar VeriStand channel.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="channelNodePath">The node path of the scalar VeriStand channel.</param>
        /// <returns>The value of the given channel as <see cref="double"/>.</returns>
        public static async Task<double> GetScalarChannelValueAsync(this ICompositionHost host, string channelNodePath)
        {
            var service = host.GetRunTimeService<ITagService>();
            service.VerifyValueIsNotNull("ITagService");
            var channel = await service.GetTagValueAsync(channelNodePath);
            // Intended for scalar channels only; the tag value is cast directly to double.
            return (double)channel.Value;
        }

        /// <summary>
        /// Sets the value of a scalar VeriStand channel.
        /// </summary>
        /// <param name="host">The composition host.</param>
        /// <param name="channelNodePath">The node path of the scalar VeriStand channel.</param>
        /// <param name="value">The value of the channel to set.</param>
        /// <returns>An awaitable task.</returns>
        public static Task SetScalarChannelValueAsync(this ICompositionHost host, string channelNodePath, double value)
        {
            var service = host.GetRunTimeService<ITagService>();
            service.VerifyValueIsNotNull("ITagService");
            return service.SetTagValueAsync(channelNodePath, TagFactory.CreateTag(value));
        }

        /// <summary>
        /// Gets the window handle for this window.
        /// </summary>
        /// <param name="window">The window to get the handle from.</param>
        /// <returns>The window handle.</returns>
        public static IntPtr GetHandle(this Window window)
        {
            // A null window gives Zero instead of throwing.
            if (window == null)
            {
                return IntPtr.Zero;
            }

            return new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// Asynchronously launches a legacy VeriStand tool.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <param name="tool">The path to the legacy VeriStand tool to launch.</param>
        /// <param name="windowName">The name of the VeriStand window to publish.</param>
        /// <returns>A task tracking the completion of this method.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions directly.")]
        public static async Task LaunchLegacyToolAsync(this ICompositionHost host, string tool, string windowName)
        {
            try
            {
                await host.GetLegacyProjectService().LaunchLegacyToolAsync(tool, windowName);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                ProjectCommands.ShowErrorFromAnyThread(host, ex, "Error Launching Tool " + tool);
            }
        }

        /// <summary>
        /// Asynchronously launches a tdms file in the TDMS viewer.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <param name="fileName">The path to the legacy VeriStand tool to launch.</param>
        /// <returns>A task tracking the completion of this method.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions directly.")]
        public static Task LaunchTDMSViewerAsync(this ICompositionHost host, string fileName)
        {
            try
            {
                //Launch the viewer with the VeriStand command line parameter.
                FileViewerService.TdmsViewerCommandLineParameter = "/NI-VERISTAND";
                var specialFolders = host.GetSharedExportedValue<CBSCommon.SpecialFolders>();
                FileViewerService.OpenTdmsFilesInFileViewer(specialFolders.ProgramDataDirectory, host.GetSharedExportedValue<IApplicationFeatureSet>().ApplicationDisplayName, new[] { fileName });
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                ProjectCommands.ShowErrorFromAnyThread(host, ex, "Error Launching TDMS viewer");
            }

            // The work is synchronous; errors are shown to the user, not returned through the
            // task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asynchronously launches the legacy workspace.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <returns>A task tracking the completion of this method.</returns>
        [SuppressMessage("NationalInstruments.Core.SourceAnalysis.Engine", "INST1301:CatchingCommonExceptionsDirectlyError", Justification = "This method catches and reports exceptions directly.")]
        public static async Task ShowWorkspaceAsync(this ICompositionHost host)
        {
            try
            {
                await host.GetLegacyProjectService().ShowWorkspaceAsync();
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                ProjectCommands.ShowErrorFromAnyThread(host, ex, "Error Opening Workspace");
            }
        }

        /// <summary>
        /// Asynchronously updates the system definition in the legacy project.
        /// </summary>
        /// <param name="host">A composition host.</param>
        /// <returns>A task tracking the completion of this method.</returns>
        public static async Task UpdateSystemDefinitionInLegacyProjectAsync(this ICompositionHost host)
        {
            // Does nothing when the legacy project service is not valid.
            if (host.CanConnectToLegacyProjectService())
            {
                var helper = host.GetSharedExportedValue<VeriStandHelper>();
                await host.GetLegacyProjectService().ReplaceSystemDefinitionInLegacyProjectAsync(helper.SystemDefinitionPath);
            }
        }

        internal static string GetAbsolutePath(BaseNodeType node, string legacyProjectFilePath)
        {
            string fullyrevisedpath;
            DependentFilePropertyType propertytype;
            try
            {
                // A missing "Path" value or any exception while reading it gives an empty string.
                if (!node.GetDependentFileValue("Path", out fullyrevisedpath, out propertytype, out _, out _, out _, out _, out _))
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            // Relative paths are resolved against the folder of the legacy project file.
            return Utilities.PathTypePairToAbsolutePath(fullyrevisedpath, propertytype, LongPath.GetDirectoryName(legacyProjectFilePath));
        }

        /// <summary>
        /// Checks to see if the given envoy and filename represent to same system definition.
        /// </summary>
        /// <param name="existingPath">The existing system definition path.</param>
        /// <param name="newPath">The path to check.</param>
        /// <returns>Whether or not the two system definitions match.</returns>
        public static bool IsSameSystemDefinition(string existingPath, string newPath)
        {
            // Only file names are compared, case insensitively; folders are ignored, so "a\Sys.x"
            // and "b\sys.x" count as the same.
            string existingFilename = LongPath.GetFileName(existingPath ?? string.Empty);
            string newFilename = LongPath.GetFileName(newPath ?? string.Empty);

            return string.Equals(existingFilename, newFilename, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the given <see cref="NationalInstruments.VeriStand.SystemDefinitionAPI.Target"/> is a local engine.
        /// </summary>
        /// <param name="target">The <see cref="NationalInstruments.VeriStand.SystemDefinitionAPI.Target"/> to extend.</param>
        /// <returns>Returns <see langword="true"/> if the target is a local engine, otherwise <see langword="false"/>.</returns>
        public static bool IsLocalEngine(this NationalInstruments.VeriStand.SystemDefinitionAPI.Target target)
        {
            // Compares the target's OS string against the Windows enum name.
            return target.OperatingSystem == TargetOperatingSystem.Windows.ToString();
        }

        /// <summary>
        /// Whether the given base node is a waveform channel.
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <returns>Whether the node is a waveform.</returns>
        public static bool IsWaveform(this BaseNode baseNode)
        {
            // A null node returns false.
            return baseNode?.BaseNodeType is WaveformType;
        }

        /// <summary>
        /// Whether the given node can be configured by operator.
        /// </summary>
        /// <param name="baseNode">The node.</param>
        /// <returns>Whether the node can be configured.</returns>
        public static bool IsOperatorConfigurable(this BaseNode baseNode)
        {
            baseNode.VerifyArgumentIsNotNull(nameof(baseNode));
            return IsOperatorConfigurable(baseNode.BaseNodeType);
        }

        /// <summary>
        /// Whether the given alias, channel or framework is an element that can be configured by an operator.
        /// </summary>
        /// <param name="baseNodeType">The BaseNode type.</param>
        /// <returns>Whether the element is an operator configurable channel.</returns>
        public static bool IsOperatorConfigurable(this BaseNodeType baseNodeType)
        {
            baseNodeType.VerifyArgumentIsNotNull(nameof(baseNodeType));
            // Matched by type GUID string; nodes of this type are always configurable.
            if (baseNodeType.TypeGUID == "03D3B9A5-1485-13A6-56C6D6209A7E7998")
            {
                // HandleType
                return true;
            }

            if (baseNodeType is ChannelType ch)
            {
                // A channel is configurable only when it is writable.
                return ch.IsWritable;
            }
            if (baseNodeType is AliasType aliasType)
            {
                // An alias is configurable only if it resolves and its referenced node is; chains
                // of aliases are followed recursively.
                return aliasType.ResolveAliasReference != null && aliasType.ResolveAliasReference.IsOperatorConfigurable();
            }
            return false;
        }

        /// <summary>
        /// Convert the system storage node to a system definition API node.
        /// </summary>
        /// <param name="baseNodeType">The system storage node.</param>
        /// <returns>The system definition API node.</returns>
        public static BaseNode ToBaseNode(this BaseNodeType baseNodeType)
        {
            return Utilities.CreateBaseNodeFromSystemStorageNode(baseNodeType);
        }

        /// <summary>
        /// Cast to <see cref="IChannel"/> and, if possible, get the value table.
        /// </summary>
        /// <param name="baseNodeType">The base node to cast.</param>
        /// <param name="names">The value names on output.</param>
        /// <param name="values">The value values on output.</param>
        /// <returns>Whether the value table was obtained.</returns>
        public static bool GetValueTable(this BaseNodeType baseNodeType, out string[] names, out double[] values)
        {
            names = null;
            values = null;
            // A null node, or one that is not an IChannel, returns false with both outputs null.
            return (baseNodeType?.ToBaseNode() as IChannel)?.GetValueTable(out names, out values) ?? false;
        }
    }
}
