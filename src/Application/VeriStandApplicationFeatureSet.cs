/*
 * Tailors the shared application shell for one product. The shell calls it back at these points:
 * startup, window setup, MEF part filtering, command availability and display, project load, and
 * command-line handling. Static fixed data drives most decisions: allowed tool windows, excluded
 * export IDs, commands disabled in operator mode, and label and weight overrides. The rest of the
 * decisions query host services at call time. Instance state is limited to the resource dictionary
 * built in InitializeApplication, the cached build version, and the latest parent-window update
 * task. Duplicating system definitions is the one multi-step flow: CanExecuteCommand rejects mixed
 * selections, then ExecuteCommand saves, copies, reloads and opens the copies asynchronously.
 */
#region Using Directives

using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Design;
using NationalInstruments.FeatureToggles;
using NationalInstruments.Hmi.Core.Controls.ScreenSupport;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Licensing;
using NationalInstruments.MocCommon;
using NationalInstruments.MocCommon.Design;
using NationalInstruments.MocCommon.Generics;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Restricted.Composition;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher;
using NationalInstruments.Shell.Launcher.Data;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.Shell.Launcher.ViewModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.UsageDataLogging;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.Engine;
using NationalInstruments.VeriStand.Engine.Design.Deployment;
using NationalInstruments.VeriStand.GUIReader;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Targets;
using NationalInstruments.VeriStand.TaskDefinitionAPI;
using NationalInstruments.VeriStand.Themes;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.Wires;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using MessageWindowHelpers = NationalInstruments.Shell.MessageWindowHelpers;
using VeriStandRestrictedCompositionManager = NationalInstruments.Restricted.VeriStand.ClientAPI.CompositionManager;

#endregion

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// VeriStand application behavior changes.
    /// </summary>
    public class VeriStandApplicationFeatureSet : ApplicationFeatureSet, INiDotComProductServicesClient, IUsageDataLoggingClient, IPartImportsSatisfiedNotification, IProjectRecycler
    {
        /// <summary>
        /// Built on the first read of the static ApplicationInfo property and reused after that, so
        /// every instance shares one value.
        /// </summary>
        private static ApplicationInfo _applicationInfo;
        /// <summary>
        /// Set only in InitializeApplication and returned by GetApplicationResources, so that
        /// method returns null if called before initialization.
        /// </summary>
        private ResourceDictionary _appResources;

        #region product-owned constants

        /// <summary>
        /// The default project template title
        /// </summary>
        public const string DefaultProjectTemplateTitle = "Default Project";

        /// <summary>
        /// The demo project template title
        /// </summary>
        public const string EngineDemoTemplateTitle = "Engine Demo";

        /// <summary>
        /// The data engine project template title
        /// </summary>
        public const string PefDataEngineTemplateTitle = "Data Engine Project";

        /// <summary>
        /// The identifier
        /// </summary>
        internal const string Identifier = "VeriStand";

        /// <summary>
        /// The project filename extension for VeriStand
        /// </summary>
        public const string FileExtension = ".nivsprj";

        #endregion

        /// <summary>
        /// The file name filter pattern for VeriStand projects
        /// </summary>
        public static readonly string DefaultFileNamePattern = StringUtilities.MakeFileNameFilter(LocalizedStrings.LooseFileProjectDisplayName, FileExtension);

        /// <summary>
        /// A relative resource path; nothing in this class resolves it against a base directory.
        /// </summary>
        internal static readonly string ProjectFileIconPath = "Icons\\VeriStand.Project.ico";

        private static string GuidToString(Guid guid)
        {
            // The "B" format gives 32 hex digits with hyphens inside braces, the same shape as the
            // string IDs held in this class's sets. The invariant culture keeps the output
            // independent of the user's locale.
            return guid.ToString("B", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// List of all the titles for the project templates available in application
        /// </summary>
        public static IEnumerable<string> TemplateProjectTitles
        {
            // An iterator, so each enumeration yields the three constants again in the same order
            // and nothing is stored.
            get
            {
                // Make sure the user exposed template titles are all in sync
                yield return DefaultProjectTemplateTitle;
                yield return EngineDemoTemplateTitle;
                yield return PefDataEngineTemplateTitle;
            }
        }

        /// <summary>
        /// AllowToolWindow looks windows up here by Guid value, so the letter case of an incoming
        /// ID string does not matter as long as it parses as a Guid.
        /// </summary>
        private readonly HashSet<Guid> _allowedToolWindows = new HashSet<Guid>
        {
            OutputWindowControlType.WindowId,
            StandardToolWindowIDs.ProjectExplorerWindowID,
            new Guid(StandardToolWindowIDs.ToolLauncherWindowID),
            StandardToolWindowIDs.MessageWindowID,
            VeriStandGlobalConstants.VeriStandSystemDefinitionWindowId,
            VeriStandGlobalConstants.ModelParameterManagerWindowId,
            VeriStandGlobalConstants.LogManagementWindowId,
            VeriStandGlobalConstants.AlarmMonitorWindowId,
            VeriStandGlobalConstants.ChannelFaultManagerWindowId,
            VeriStandGlobalConstants.ChannelDataViewerWindowId,
            SelectionConfigurationPaneWindowType.WindowId,
            DocumentConfigurationPaneWindowType.WindowId,
            ManageTargetsViewModel.WindowId,
            NationalInstruments.VeriStand.Tools.ModelSignalViewer.ModelSignalViewerViewModel.WindowId,

            // The Screen test panel window
            new Guid("{C9C8C6E4-E077-40CF-801C-09BBB89F8E08}")
        };

        /// <inheritdoc cref="IApplicationFeatureSet.CommandIdsToRemove"/>
        public override IEnumerable<string> CommandIdsToRemove { get; } = new[]
        {
            DocumentCommands.ShowCompileWarnings.UniqueId,
            DocumentCommands.ShowDeploymentWarnings.UniqueId,
            MenuPathCommands.FileImportMenu.UniqueId,
            TypeDefinitionCommands.TypeDefinitionGroupUniqueId,
            TypeDefinitionCommands.CreateTypeDefinitionUniqueId,
            TypeDefinitionCommands.OpenTypeDefinitionUniqueId,
            TypeDefinitionCommands.DisconnectTypeDefinitionUniqueId,
            ShellCommands.Print.UniqueId,
            ShellCommands.NewProject.UniqueId,
            PaletteCommands.ToggleShowConnectorPaneCommand.UniqueId
        };

        /// <inheritdoc cref="IApplicationFeatureSet.CommandsToRemove"/>
        public override IEnumerable<ICommandEx> CommandsToRemove { get; } = new ICommandEx[]
        {
            ShellCommands.ShowExamplesCommand,
            ShellCommands.WiringOptionsGroupCommand,
            HelpCommonHelpers.ReferenceHelpCommand,
            HelpCommonHelpers.ReferenceHelpMenuCommand
        };

        // When this class gets information about composition parts from MEF, we filter some of those parts out.
        // This HashSet helps us keep track of those exports. They are filtered because they provide functionality
        // beyond what is currently required by some or all versions of the GUI.
        private readonly HashSet<string> _excludedExports = new HashSet<string>
        {
             "{8743E22D-704C-4944-94BB-70EE3793F561}",
             "{00F06E12-B888-4854-BCDE-80399C8F4585}",
             "{7B34A7FE-79F3-4ADD-AD7E-D434DBE33850}",
             "{8F54AEA0-1E03-422F-91BF-4B9A4A4F7DDA}",
             "{9FB4B324-A39C-4301-8F98-0ADA5B8A04CA}",
             "{9975DAD2-1486-46D1-8DC8-92A92A63CA34}",
             "{CC0D4699-AB97-4592-9B11-1A9AFE9D8637}",
             "{BD98865F-575A-4B50-8B54-25B295E1AC12}",
             "{262A23D0-E205-40B6-9C6A-C12CB3BD8A20}",
             "{512CD4C5-18CE-4436-883B-72BCC388516E}",

             // This corresponds to the "Internal Code" export
             "{E613D64E-1EC9-401E-AA8C-6D1AC3E3252F}",

             // This corresponds to the Deployment service
             "{CB3649AC-99B1-4BC5-895A-FC779E49F5F1}",

             // This corresponds to the Expert Configuration Wizard service
             "{8B6BE161-DF25-4FEA-88F4-3307019192DB}",

             // This corresponds to the Expert Model Wizard service
             "{34FE4F23-1EB4-46D7-8B3D-14B1D2FF09D8}",

             // This corresponds to the Expert Connect/Split Wizard service
             "{2DC2DA6E-0845-46B0-8990-AC9646BCA792}",

             // This corresponds to the shared Expert Common Edit service
             "{7F51CD5C-5E77-4FFE-B075-96008DCB864B}",

             // This corresponds to the nivs management service
             "{51A9A1EB-C0B5-4588-8681-E1D5D5FEE817}",

             // This corresponds to the Parentless Asset Piece UI Service
             "{D224F332-EAD8-46F9-B6EC-61A85E239F00}"
        };

        /// <summary>
        /// Starts as an already-completed task so code that awaits it before any window is set up
        /// continues at once. Each call to UpdateParentWindowForLabVIEWAsync replaces it.
        /// </summary>
        internal Task UpdateParentWindowTask { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandApplicationFeatureSet"/> class.
        /// </summary>
        /// <param name="startupInfo">The start up info.</param>
        public VeriStandApplicationFeatureSet(VeriStandStartupInfo startupInfo)
            : base(startupInfo)
        {
            // These services are attached in the constructor, before the shell calls any
            // initialization method on this instance.
            AttachService(new VeriStandExceptionMessageProvider());
            AttachService(new VeriStandModifyMessageDisplay());

            // This is a static flag on a shared helper, so the setting applies process-wide and
            // not just to this instance.
            MessageWindowHelpers.ShowCompilerWarningAdorners = true;
        }

        /// <inheritdoc />
        public override string ProjectExtension
        {
            get { return FileExtension; }
        }

        /// <inheritdoc />
        public override string ProjectFileNamePattern
        {
            get { return DefaultFileNamePattern; }
        }

        /// <inheritdoc />
        public override bool SingleProjectOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the Veristand Helper
        /// </summary>
        public VeriStandHelper VeriStandHelper
        {
            // Resolved from the host on every read rather than cached, so it reflects whatever
            // shared export the host currently holds.
            get { return Host.GetSharedExportedValue<VeriStandHelper>(); }
        }

        /// <inheritdoc/>
        public override bool ShouldRegisterDocumentTypes => true;

        /// <summary>
        /// Gets the application information.
        /// </summary>
        public static ApplicationInfo ApplicationInfo
        {
            get
            {
                // The version uses only the product's major number with the minor part fixed at 0.
                // A major value of 5 gives Version 5.0.
                return _applicationInfo ??
                       (_applicationInfo = new ApplicationInfo(
                           Identifier,
                           null,
                           new Version((int)Internal.ProductVersion.Major, 0),
                           2009,
                           "vendor.example"));
            }
        }

        /// <inheritdoc />
        public override string ApplicationDisplayName
        {
            get { return LocalizedStrings.ApplicationName; }
        }

        /// <inheritdoc />
        public override string VersionString
        {
            get { return Internal.ProductVersion.VersionString; }
        }

        private Version _buildNumberField;

        /// <inheritdoc />
        public override Version BuildNumber
        {
            get
            {
                // Reads the assembly attribute once and keeps the result in _buildNumberField for
                // later calls.
                return _buildNumberField ?? (_buildNumberField = GetVeriStandCommonFileVersion());
            }
        }

        private static Version GetVeriStandCommonFileVersion()
        {
            // The VeriStand project is dependent on VeriStand.Common, so if that project file doesn't exist the VeriStand Studio won't work.
            // This means that it's always safe to assume VeriStand.Common.dll exists on disk.
            return Version.Parse(((AssemblyFileVersionAttribute)Assembly.GetAssembly(typeof(Constants)).GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false).First()).Version);
        }

        /// <inheritdoc />
        public string RoutingServiceClientKey
        {
            // Returns the same fixed key string on every call; nothing in this class varies it.
            get { return "ROUTING_SERVICE_CLIENT_KEY"; }
        }

        /// <inheritdoc />
        protected override string InitialDefaultProjectSaveDirectory => LongPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LocalizedStrings.VeriStandApplicationFeatureSet_DefaultProjectSaveDirectory);

        /// <inheritdoc />
        public override void InitializeApplication(PlatformApplication app)
        {
            // Only asserts. Execution continues in a 32-bit process after the failure is logged.
            Log.Assert(1420124574, Environment.Is64BitProcess, "Running as a 32 bit process. Expected to be running as a 64 bit process.");

            // The base setup runs first. The dictionary is created after it, so
            // GetApplicationResources stays null until this point.
            base.InitializeApplication(app);
            _appResources = new ResourceDictionary();

            // WPF searches merged dictionaries from the last added to the first, so on a duplicate
            // key the theme resources win over the launcher resources, and those win over the
            // default launcher controls.
            _appResources.MergedDictionaries.Add(new DefaultLauncherControls());
            _appResources.MergedDictionaries.Add(new VeriStandLauncherResourceDictionary());
            _appResources.MergedDictionaries.Add(Theme.GetThemeResources());

            // Attached here rather than in the constructor because the banner provider takes Host,
            // which is set up by the time the shell calls InitializeApplication.
            AttachService(new VeriStandFeaturedContentFactory());
            AttachService(new EvaluationBannerContentProvider(Host, new Uri("http://www.vendor.example/veristand/dev-compare/")));
        }

        /// <summary>
        /// Adds every composable part found in a folder under the common documents directory to the
        /// host's MEF composition. A missing folder is tolerated.
        /// </summary>
        private void AddCustomControlsDirectoryToComposition()
        {
            DirectoryCatalog customControlsCatalog = null;
            try
            {
                // The DirectoryCatalog constructor throws DirectoryNotFoundException when the
                // folder does not exist. In that case customControlsCatalog is still null when the
                // handler runs.
                customControlsCatalog = new DirectoryCatalog(LongPath.Combine(Internal.DirectoryUtilities.CommmonDocuments, "Custom UI Manager Controls"));
                Host.AddToComposition(customControlsCatalog);
            }
            catch (DirectoryNotFoundException)
            {
                // The null-conditional call makes this a no-op when the constructor itself threw.
                // A missing folder simply means no custom controls are loaded.
                customControlsCatalog?.Dispose();
            }
            catch (Exception e) when (e.ShouldExceptionBeCaught())
            {
                // Only exceptions that ShouldExceptionBeCaught accepts are swallowed here. Any
                // others propagate to OnImportsSatisfied, which calls this method.
                customControlsCatalog?.Dispose();
            }
        }

        /// <inheritdoc />
        public override bool AllowToolWindow(IToolWindowTypeInfo toolWindowInfo)
        {
            // Allow the output window control type specially, it's needed by the legacy window.
            if (toolWindowInfo.UniqueID == "{810F9A4D-A873-4297-8506-0909C9D4C255}")
            {
                // This ID is matched by exact string comparison before any Guid parsing, so it
                // must arrive in exactly this brace and case form to take this path.
                return true;
            }

            // The Guid constructor throws FormatException if UniqueID is not a parseable Guid
            // string. Any valid ID not in _allowedToolWindows is rejected.
            return _allowedToolWindows.Contains(new Guid(toolWindowInfo.UniqueID));
        }

        /// <inheritdoc />
        public override FilterResult FilterExport(ComposablePartDefinition part, string exportIdentifier)
        {
            // The HashSet uses the default ordinal string comparer, so an identifier that differs
            // only in letter case or brace style from an entry is not excluded and falls through
            // to the base filter.
            if (_excludedExports.Contains(exportIdentifier))
            {
                return FilterResult.Exclude;
            }

            // Every export not on the exclusion list gets the base class's normal filtering.
            return base.FilterExport(part, exportIdentifier);
        }

        /// <summary>
        /// For VeriStand, all Feature Toggles not in the ApprovedUserVisibleFeatureToggles list are set to be hidden regardless if they are Development or ReadyForRelease.
        /// Any VeriStand feature toggles with "VeriStand." prefix will be shown if the name is not in the ApprovedUserVisibleFeatureToggles list.
        /// Hidden Feature toggles require admin login to appear in the General User Settings.
        /// </summary>
        public override void FilterFeatureToggleMetadata(NationalInstruments.FeatureToggles.FilterableFeatureToggleMetadata metadata)
        {
            // Feature toggles should be hidden unless they have been reviewed and approved
            if (metadata.UserVisibleAtReadiness == CodeReadiness.Development
                && !IsApprovedUserVisibleFeatureToggle(metadata.FeatureName))
            {
                // Signal that this feature toggle does not need to be surfaced in general user settings
                metadata.UserVisibleAtReadiness = CodeReadiness.ReadyForRelease;
            }

            // Enable the dispatcher operation priority elevation toggle.
            if (metadata.FeatureName == "NI.Core.FeatureToggles.TryElevateDispatcherOperationPriority")
            {
                // For this one toggle name, enablement readiness is lowered to Release so the
                // toggle is on in release builds. The visibility change above applies to every
                // toggle whose UserVisibleAtReadiness is Development and that is not approved; it
                // raises the threshold to ReadyForRelease so the toggle is not shown to general
                // users.
                metadata.EnabledAtReadiness = CodeReadiness.Release;
            }
        }

        /// <summary>
        /// A name is approved if it is in the approved list or starts with
        /// "VeriStand.FeatureToggle." (case-sensitive, culture-aware StartsWith).
        /// "VeriStand.FeatureToggle.X" is approved; "VeriStand.X" is not.
        /// </summary>
        private bool IsApprovedUserVisibleFeatureToggle(string featureName)
        {
            return ApprovedUserVisibleFeatureToggles.Contains(featureName) || featureName.StartsWith("VeriStand.FeatureToggle.");
        }

        /// <summary>
        /// Empty, so today only the prefix rule in IsApprovedUserVisibleFeatureToggle can approve a
        /// toggle.
        /// </summary>
        internal static IEnumerable<string> ApprovedUserVisibleFeatureToggles { get; } = new string[]
       {
        };

        /// <inheritdoc />
        public override void InitializeApplicationWindow(PlatformVisual rootWindow)
        {
            // The base window setup runs first; the icon set afterwards replaces any icon the base
            // assigned.
            base.InitializeApplicationWindow(rootWindow);
            rootWindow.Window.Icon = ResourceHelpers.LoadImage(typeof(VeriStandApplicationFeatureSet), "Resources/VeriStand.ico");

            // The parent-window update runs once now and again on every activation of the main
            // window through HandleApplicationWindowActivated.
            Window window = rootWindow.AsType<Window>();
            window.Activated += HandleApplicationWindowActivated;
            UpdateParentWindowForLabVIEWAsync(window).IgnoreAwait();
        }

        private void HandleApplicationWindowActivated(object sender, EventArgs e)
        {
            // Activation can happen many times. Each call starts a new update and replaces
            // UpdateParentWindowTask.
            UpdateParentWindowForLabVIEWAsync(sender as Window).IgnoreAwait();
        }

        private async Task UpdateParentWindowForLabVIEWAsync(Window window)
        {
            // Must run on the UI thread because it touches the WPF window and writes
            // UpdateParentWindowTask, which other callers read.
            Log.Assert(548817550, Host.CheckAccess(), "Should be in UI thread.");
            // The task is stored before it is awaited, so code awaiting UpdateParentWindowTask
            // sees the in-flight update rather than the previous one.
            UpdateParentWindowTask = VeriStandInterop.GetLegacyProjectService(Host).UpdateParentWindowForLabVIEWAsync(window);
            await UpdateParentWindowTask;
        }

        /// <summary>
        /// CanExecuteCommand rejects these IDs whenever the host reports operator mode; design mode
        /// leaves them alone.
        /// </summary>
        private static readonly HashSet<string> _commandIdsToDisableInOperatorMode = new HashSet<string>
        {
            DocumentCommands.CleanupDiagram.UniqueId,
            VeriStandCommands.MinimizeNodesCommand.UniqueId,
            VeriStandCommands.ShowTerminalsCommand.UniqueId,
            VeriStandCommands.HideTerminalCommand.UniqueId,
            VeriStandCommands.RenameTerminalCommand.UniqueId,
            VeriStandCommands.SwitchTerminalSideCommand.UniqueId,
            MappingDiagramNodeViewModel.MoveInputsAndOutputsToLeftSideMenuCommand.UniqueId,
            MappingDiagramNodeViewModel.MoveInputsAndOutputsToRightSideMenuCommand.UniqueId,
            MappingDiagramNodeViewModel.MoveInputsToLeftSideAndOutputsToRightSideMenuCommand.UniqueId,
            MappingDiagramNodeViewModel.MoveInputsToRightSideAndOutputsToLeftSideMenuCommand.UniqueId,
            MappingDiagramNodeViewModel.AutoMapCommand.UniqueId,
            VeriStandCommands.ExpandTerminalCommand.UniqueId,
            VeriStandCommands.BundleWiresCommand.UniqueId,
            VeriStandCommands.UnbundleWiresCommand.UniqueId,
            VeriStandCommands.RemoveUnmappedChannelsCommand.UniqueId,
            VeriStandCommands.ImportMappingsCommand.UniqueId,
            VeriStandCommands.ExportMappingsCommand.UniqueId,
            TargetDefinitionDocument.OperatingSystemCommand.UniqueId,
            TargetDefinitionDocument.IPAddressCommand.UniqueId,
            SimulationViewModel.ReloadModelCommand.UniqueId,
            SimulationViewModel.ReplaceModelCommand.UniqueId,
            NationalInstruments.Design.WiringTool.RemoveBrokenWiresCommand.UniqueId,
            SystemDefinitionDocument.RemoveBrokenItemsAndInformationCommandUniqueId,
            VeriStandCommands.RemoveAllBrokenTerminalsCommand.UniqueId,
            VeriStandCommands.RemoveBrokenTerminalCommand.UniqueId,
            VeriStandCommands.RemoveSelectedInformationCommand.UniqueId,
            VeriStandCommands.RemoveAllInformationCommand.UniqueId
        };

        // Command IDs that we don't want super operators to access in the IDE in operator mode.  We can't swap them out with the disabled version at experience
        // readiness because we want super operators to access them in design mode.
        internal static IEnumerable<string> CommandsToDisableInOperatorMode => _commandIdsToDisableInOperatorMode;

        /// <inheritdoc />
        public override bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
            // Runs before every availability check, so label and weight overrides are applied even
            // to commands that end up disabled below.
            UpdateCommandDisplay(command, commandParameter as ICommandParameter);

            // The operator-mode test comes first and returns false without setting handled, unlike
            // the mixed-selection case below.
            if (Host.IsProductInOperatorMode() && _commandIdsToDisableInOperatorMode.Contains(command.UniqueId))
            {
                return false;
            }

            // While the launcher page is shown, any command under the Edit, View or Operate menus
            // is unavailable. A null editSite skips this test.
            if (editSite != null && editSite.IsLauncherVisible && IsDisabledCommandInLauncher(command))
            {
                return false;
            }

            // Closing is blocked while either the normal loader or the command-line loader reports
            // a load in progress.
            if (command.AreEqual(ShellCommands.CloseProject) && IsProjectLoading())
            {
                return false;
            }

            if (command.AreEqual(ProjectExplorerCommands.RemoveCommand))
            {
                // Removal is refused if any selected item's envoy is the active system definition.
                // A missing view model or null selection skips the check.
                var items = ProjectExplorerViewModelUtilities.GetProjectExplorerViewModelFromEditSite(editSite)?.SelectedProjectItems;
                if (items != null && items.Any(i => i.Envoy?.IsActiveSystemDefinitionEnvoy() == true))
                {
                    return false;
                }
            }

            if (command.AreEqual(ProjectExplorerCommands.Duplicate) && VeriStandFeatureToggles.IsDuplicateSystemDefinitionEnabled)
            {
                var items = ProjectExplorerViewModelUtilities.GetProjectExplorerViewModelFromEditSite(editSite)?.SelectedProjectItems;
                if (items != null)
                {
                    // Splits the selection into system-definition items and the rest, using the
                    // set difference of the two sequences.
                    var systemDefinitionItems = items.Where(IsSystemDefinitionProjectItem);
                    var hasSystemDefinitionItems = systemDefinitionItems.Any();
                    var hasOtherItems = items.Except(systemDefinitionItems).Any();

                    if (hasSystemDefinitionItems && hasOtherItems)
                    {
                        // A mixed selection is refused with handled set, so the base class never
                        // gets to re-enable Duplicate. ExecuteCommand only takes over when every
                        // selected item is a system definition.
                        handled = true;
                        return false;
                    }
                }
            }

            // All other commands, and every case not refused above, get the base class's decision.
            return base.CanExecuteCommand(command, sender, commandParameter, editSite, ref handled);
        }

        private static bool IsDisabledCommandInLauncher(ICommandEx command)
        {
            // A command counts as under a menu when that menu is any ancestor in its menu path,
            // not only its direct parent.
            return CommandHelpers.IsMenuAncestor(MenuPathCommands.EditMenu, command) || CommandHelpers.IsMenuAncestor(MenuPathCommands.ViewMenu, command) || CommandHelpers.IsMenuAncestor(VeriStandCommands.OperateMenu, command);
        }

        private bool IsProjectLoading()
        {
            // Both loaders are checked because a project can be opened either interactively or
            // from the command line.
            return VeriStandProjectInitialization.GetFrom(Host).IsProjectLoading || CommandLineProjectInitializer.GetFrom(Host).IsProjectLoading;
        }

        /// <summary>
        /// Pre-presents the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public override ICommandEx PrePresentCommand(ICommandEx command)
        {
            if (command.UniqueId == MessageWindowHelpers.SourceFileMessageControlTypeHelpId && command.SmallImageSource != null)
            {
                // The variant of the message-window command that has an image gets weight 0.2
                // here. The image-less variant keeps the base presentation and instead receives
                // the "Errors and _Warnings" label and weight 0.65 through UpdateCommandDisplay.
                return new ShellCommandInstance(command) { Weight = 0.2 };
            }

            return base.PrePresentCommand(command);
        }

        /// <summary>
        /// The underscore marks the WPF access-key letter; lookups here use case-sensitive string
        /// keys.
        /// </summary>
        private static readonly Dictionary<string, string> _commandsIdsToNewLabels = new Dictionary<string, string>
        {
            { DocumentCommands.SelectAll.UniqueId, "_Select all" },
            { MenuPathCommands.ViewWorkspaceMenu.UniqueId, "_Editor" },
            { ShellCommands.ResetWorkspace.UniqueId, "_Reset Editor" },
            { MessageWindowHelpers.SourceFileMessageControlTypeHelpId, "Errors and _Warnings" }
        };

        /// <summary>
        /// Unlike the label table, this one matches IDs ignoring case. Here the tool launcher ID is
        /// keyed by its string form.
        /// </summary>
        private static readonly Dictionary<string, double> _commandsIdsToNewWeights = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { StandardToolWindowIDs.ToolLauncherWindowID, 0.41 },
            { MessageWindowHelpers.SourceFileMessageControlTypeHelpId, 0.65 }
        };

        private static void UpdateCommandDisplay(ICommandEx command, ICommandParameter commandParameter)
        {
            // Without an ID there is nothing to look up, and without a parameter there is nowhere
            // to put a label, so the weight is skipped as well.
            if (command.UniqueId == null || commandParameter == null)
            {
                return;
            }

            string newLabel;
            // Labels are replaced only for the image-less form of a command, so icon-bearing
            // presentations keep their own titles.
            if (_commandsIdsToNewLabels.TryGetValue(command.UniqueId, out newLabel) && command.SmallImageSource == null)
            {
                commandParameter.LabelTitle = newLabel;
            }

            double weight;
            if (_commandsIdsToNewWeights.TryGetValue(command.UniqueId, out weight))
            {
                // The weight is written onto the command object itself, not the parameter, so it
                // persists after this call.
                command.Weight = weight;
            }
        }

        /// <inheritdoc />
        public override void ExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
            // The base handling runs first. The duplicate override below then sets handled for the
            // system-definition case.
            base.ExecuteCommand(command, sender, commandParameter, editSite, ref handled);

            if (command.AreEqual(ProjectExplorerCommands.Duplicate) && VeriStandFeatureToggles.IsDuplicateSystemDefinitionEnabled)
            {
                var items = ProjectExplorerViewModelUtilities.GetProjectExplorerViewModelFromEditSite(editSite)?.SelectedProjectItems;
                // Only a selection made up entirely of system definitions is taken over.
                // CanExecuteCommand has already refused mixed selections.
                if (items.All(IsSystemDefinitionProjectItem))
                {
                    handled = true;
                    // Started without awaiting; the work runs on under the edit site's busy scope
                    // while ExecuteCommand returns.
                    DuplicateSystemDefinitionItemsAsync(items, editSite).IgnoreAwait();
                }
            }
        }

        private static bool IsSystemDefinitionProjectItem(ProjectItemViewModel item)
        {
            // An item without an envoy is never treated as a system definition.
            return item.Envoy != null && item.Envoy.ModelDefinitionType == SystemDefinitionDefinition.BindingKeyword;
        }

        private static async Task DuplicateSystemDefinitionItemsAsync(IEnumerable<ProjectItemViewModel> systemDefinitionItems, DocumentEditSite site)
        {
            // A deferred query; it is evaluated again by Any and by the foreach below rather than
            // captured once.
            var unsavedItems = systemDefinitionItems.Where(HasUnsavedChanges);
            // The user is prompted only when at least one item has unsaved changes. Cancel aborts
            // the whole duplication, including items that were already saved.
            if (unsavedItems.Any() && !PromptToConfirmSaveForDuplication())
            {
                return;
            }

            // The busy scope covers both the saves and the copying. Copies are made from saved
            // envoys, so pending edits are written first.
            using (site.SetBusy())
            {
                foreach (var unsavedItem in unsavedItems)
                {
                    await unsavedItem.Envoy.SaveAsync();
                }

                await DuplicateSystemDefinitionItemsCoreAsync(systemDefinitionItems);
            }
        }

        private static bool HasUnsavedChanges(ProjectItemViewModel systemDefinitionItem)
        {
            return systemDefinitionItem.Envoy.IsDirty();
        }

        private static bool PromptToConfirmSaveForDuplication()
        {
            var result = NIMessageBox.Show
            (
                LocalizedStrings.DuplicateSystemDefinitionDialog_MessageText,
                LocalizedStrings.DuplicateSystemDefinitionDialog_Title,
                NIMessageBoxButton.OKCancel
            );

            return result == NIMessageBoxResult.OK;
        }

        private static async Task DuplicateSystemDefinitionItemsCoreAsync(IEnumerable<ProjectItemViewModel> systemDefinitionItems)
        {
            // Every copy is placed under the active target of the first selected item's project.
            var targetEnvoy = systemDefinitionItems.First().Envoy.Project.ActiveTargetEnvoy;

            var duplicateEnvoys = new List<Envoy>();
            // All copies are made inside one user-purpose transaction, or inside the one already
            // open, so they are committed together.
            using (var activeTransaction = targetEnvoy.TransactionManager.BeginTransactionIfNecessary("Duplicate system definition items", TransactionPurpose.User))
            {
                foreach (var item in systemDefinitionItems)
                {
                    // Each copy is made at a path derived from its source item by
                    // CalculateDuplicateSystemDefinitionFilePath.
                    var duplicateFilePath = CalculateDuplicateSystemDefinitionFilePath(item);
                    var duplicateEnvoy = item.Envoy.CreateUnlinkedCopyOfSavedEnvoy(targetEnvoy, duplicateFilePath);
                    duplicateEnvoys.Add(duplicateEnvoy);
                }

                // Tags named for clearing and setting the project-item selection are attached
                // before the commit, so they travel with the committed transaction.
                activeTransaction.AddTag(new UnselectAllProjectItemsTag());
                activeTransaction.AddTag(new BasicTag(TransactionTagNames.SelectProjectItemTag));
                activeTransaction?.Commit();
            }

            // This runs after the commit so each copy exists in the project before it is loaded
            // and rewritten.
            foreach (var duplicateEnvoy in duplicateEnvoys)
            {
                // This ensures that the referenced systemDefinitionWrapper and systemDefinition have been created.
                await duplicateEnvoy.LoadAsync();

                // The wrapper may be null. A using statement on a null resource is allowed in C#
                // and simply disposes nothing.
                var systemDefinitionWrapper = SystemDefinitionReferencedFileService.FromEnvoy(duplicateEnvoy)?.SystemDefinitionWrapper;
                using (systemDefinitionWrapper?.DisableRefresh())
                {
                    var systemDefinition = systemDefinitionWrapper?.SystemDefinition;
                    if (systemDefinition != null)
                    {
                        // The copied system definition still carries its source's path until it is
                        // pointed at the copy's own file here.
                        systemDefinition.UpdateFilePath(duplicateEnvoy.GetFilePath());

                        // Save the duplicate System Definition immediately after updating the file path so that the Project will reflect the new file.
                        await duplicateEnvoy.SaveAsync();
                    }
                }
            }

            // Only the last copy is opened for editing; an empty list ends here without opening
            // anything.
            var lastDuplicate = duplicateEnvoys.LastOrDefault();
            if (lastDuplicate == null)
            {
                return;
            }

            lastDuplicate.TryEditAsync(EditDocumentInfo.InitialCreation);
        }

        private static string CalculateDuplicateSystemDefinitionFilePath(ProjectItemViewModel systemDefinitionItem)
        {
            string filePath;
            if (systemDefinitionItem.IsLinkItem)
            {
                // For a linked item, the path is built by the project's storage manager from the
                // envoy name's last segment. Otherwise the item's own full path is used.
                filePath = systemDefinitionItem.Envoy.Project.StorageManager.MakeFullStoragePath(systemDefinitionItem.Envoy.Name.Last);
            }
            else
            {
                filePath = systemDefinitionItem.FullPath;
            }

            return filePath;
        }

        /// <summary>
        /// Instantiates a new instance of this class from the given host.
        /// </summary>
        public static VeriStandApplicationFeatureSet FromHost(ICompositionHost host)
        {
            // Does not create anything. It asks the shared feature set for a service of this type
            // and returns null if none is attached.
            return host.GetSharedExportedValue<IApplicationFeatureSet>().QueryService<VeriStandApplicationFeatureSet>().FirstOrDefault();
        }

        /// <inheritdoc />
        public override string GetApplicationString(string identifier)
        {
            // The main window title gets a no-legacy-project suffix whenever no legacy process is
            // found. Every other string comes from the base class.
            if (identifier == PlatformFrameworkResourceKey.ApplicationMainWindowTitle
                && VeriStandInterop.GetLegacyProcess() == null)
            {
                return ApplicationDisplayName + LocalizedStrings.ProjectStatus_NoLegacyProjectFunctionality;
            }

            return base.GetApplicationString(identifier);
        }

        /// <inheritdoc/>
        public override ResourceDictionary GetApplicationResources() => _appResources;

        /// <inheritdoc />
        public override async Task<bool> PreProcessCommandLineAsync(CommandLineArguments arguments)
        {
            // The command line is applied before returning, and the result is always true
            // regardless of what the arguments contained.
            await CommandLineProjectInitializer.GetFrom(Host).ApplyCommandLineAsync(arguments);
            return true;
        }

        /// <inheritdoc />
        public override bool AllowStorageManager(IStorageTypeInfo storageTypeInfo)
        {
            // Exactly one storage manager type is allowed. Its ID string is parsed to a Guid, so
            // letter case does not matter, but an unparseable ID throws.
            var allowedStorageManagers = new[]
            {
                new Guid("{D0DB184B-DE37-4616-8C10-8FCB5D0F5665}") // ComponentModelStorageManager
            };

            return allowedStorageManagers.Contains(new Guid(storageTypeInfo.UniqueId));
        }

        /// <inheritdoc />
        public override void ProjectLoadComplete(Project project)
        {
            // The screen mode requested on the command line drives both edit-mode settings below.
            var screenInteractionChange = CommandLineProjectInitializer.GetFrom(Host).Helper.OperateScreen;

            // When the project file is read-only, we don't allow edit mode
            project.Host.GetSharedExportedValue<EditOperateHelper>().AllowEditMode = !LongPathFile.IsReadOnly(project.StoragePath) && screenInteractionChange != ScreenInteractionChange.Operate;

            // Edit mode is on by default. Only an explicit Edit request consults the project's
            // screens-locked setting: locked gives false, unlocked gives true. An Operate request
            // leaves EditMode true but turns AllowEditMode off above.
            bool editModeOnLoad = true;
            if (screenInteractionChange == ScreenInteractionChange.Edit)
            {
                editModeOnLoad = !project.GetScreensLockedSetting();
            }

            project.Host.GetSharedExportedValue<EditOperateHelper>().EditMode = editModeOnLoad;

            // Usage data is logged after both edit-mode settings are applied.
            LogHelper.LogUsageDataForLoadProject(project);
        }

        /// <inheritdoc />
        public override bool DisplayLoadError(Exception exception, string fileName, bool isFileLoadError)
        {
            // The initializer is told the load was canceled before the base class shows the error,
            // so IsProjectLoading no longer blocks Close Project.
            VeriStandProjectInitialization.GetFrom(Host).LoadCanceled();
            return base.DisplayLoadError(exception, fileName, isFileLoadError);
        }

        /// <inheritdoc />
        public override PlatformVisual CreateLauncherControl()
        {
            // A new launcher control is built from the host on each call.
            return LauncherControl.Create(Host);
        }

        /// <inheritdoc/>
        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            base.CreateApplicationContent(context);
            // Added after the base content, so the help menu command comes after whatever the base
            // class registers.
            context.Add(VeriStandApplicationCommands.VeriStandHelpMenuCommand);
        }

        /// <summary>
        /// GetProjectSaveFormats
        /// </summary>
        public override ProjectSaveFormat GetProjectSaveFormats(IStorageTypeInfo storageTypeInfo)
        {
            // Every storage type gets the flat project format; the parameter is not consulted.
            return ProjectSaveFormat.FlatProject;
        }

        /// <inheritdoc/>
        public UsageDataLoggingMechanism UsageDataLoggingMechanism => UsageDataLoggingMechanism.CaesarDashboard;

        /// <inheritdoc cref="INiDotComProductServicesClient.SupportsLicenseCompliance"/>
        public bool SupportsLicenseCompliance => true;

        /// <inheritdoc cref="INiDotComProductServicesClient.SupportsUserFeedback"/>
        public bool SupportsUserFeedback => true;

        /// <inheritdoc cref="INiDotComProductServicesClient.LicenseComplianceClientName"/>
        public string LicenseComplianceClientName => ApplicationNameIdentifier;

        /// <summary>
        /// Gets a value indicating whether or not VeriStand should recycle the host and studio window while creating a new project or opening a different project.
        /// This is done to make sure we don't have any resource leaks while switching projects.
        /// </summary>
        public virtual bool ShouldRecycleHostAndStudioWindow => false;

        /// <inheritdoc />
        public void OnImportsSatisfied()
        {
            // MEF calls this after all imports are set. The data-engine composition starts first,
            // and only when its toggle is on. It and the runtime initialization below are started
            // without waiting, so later steps do not wait for them.
            if (VeriStandFeatureToggles.IsPefDataEngineSupportEnabled)
            {
                VeriStandRestrictedCompositionManager.InitializeAsync(Host.NotPreferredGetCompositionContainer()).IgnoreAwait();
            }

            Host.VeriStandRunTimeServiceProvider().InitializeApplicationAsync().IgnoreAwait();

            // The catalog is added synchronously, and any exception that ShouldExceptionBeCaught
            // rejects would escape from here.
            AddCustomControlsDirectoryToComposition();

            // The licensing service is attached only when the host's licensing provider is this
            // concrete type; any other provider, or none, is skipped.
            if (Host.GetSharedExportedValueOrDefault<ILicensingProvider>() is NILicenseManagerLicensingProvider licensingProvider)
            {
                AttachService(new InteractiveLicenseConfigurationManager(licensingProvider));
            }
        }
    }
}
