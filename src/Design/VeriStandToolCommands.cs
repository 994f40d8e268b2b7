using CD = NationalInstruments.VeriStand.Resources.LocalizedDescriptions;
using CS = NationalInstruments.VeriStand.Resources.LocalizedStrings;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Shell.Layout;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Extension methods for tools commands
    /// </summary>
    public static class VeriStandToolCommands
    {
        /// <summary>Toggle Mappings Service command identifier.</summary>
        public const string ToggleServiceCommandIdentifier = "NI.VeriStandCommands:ToggleService";

        private static readonly Lazy<NColumnLayoutFactory> _twoColumnFactory = new Lazy<NColumnLayoutFactory>(() => new NColumnLayoutFactory()
        {
            ColumnDefinitions = new[] { new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) } }
        });

        /// <summary>
        /// Reads _toolLauncherButtonStyle only inside the lazy factory, so its later declaration
        /// does not matter. The 4-unit right margin spaces the abort button from its neighbour.
        /// </summary>
        private static readonly Lazy<ICommandVisualFactory> _colorButtonFactory = new Lazy<ICommandVisualFactory>(() =>
            new ButtonFactory { ShowContentLabel = false, ShowToolTip = true, InitializeToolTipTitleFromCommand = true, Style = _toolLauncherButtonStyle.Value, RenderImageAsMask = false, Margin = new SMThickness(0, 0, 4, 0) });

        /// <summary>
        /// Resolved on first use. If the resource is missing or is not a Style, this yields null.
        /// </summary>
        private static readonly Lazy<Style> _toolLauncherButtonStyle = new Lazy<Style>(() => System.Windows.Application.Current.TryFindResource("ToolLauncherButtonStyle") as Style);

        /// <summary>
        /// command to launch channel calibration tool
        /// </summary>
        public static readonly ICommandEx ChannelCalibrationCommand = new ShellRelayCommand((p, host, s) => AsyncHelpers.IgnoreAwait(LaunchChannelCalibrationAsync(host)))
        {
            UniqueId = "NI.VeriStandCommands:ChannelCalibration",
            LabelTitle = "Channel Calibration",
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/ChannelCalibration.png")
        };

        /// <summary>
        /// command to call Stimulus Profile Editor tool
        /// </summary>
        public static readonly ICommandEx StimulusProfileEditorCommand = new ShellRelayCommand((p, host, s) => VeriStandInterop.TryStartStimulusProfileEditor(host, string.Empty))
        {
            UniqueId = "NI.VeriStandCommands:StimulusProfileEditor",
            LabelTitle = "Stimulus Profile Editor",
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/StimulusProfileEditor.png")
        };

        /// <summary>
        /// command to launch TDMS File Viewer
        /// </summary>
        public static readonly ICommandEx TDMSDataViewerCommand = new ShellRelayCommand((p, host, s) => AsyncHelpers.IgnoreAwait(VeriStandInterop.LaunchTDMSViewerAsync(host, string.Empty)))
        {
            UniqueId = "NI.VeriStandCommands:TDMSDataViewer",
            LabelTitle = CS.VeriStandToolCommands_TDMSDataViewerCommand_LabelTitle,
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/TDMSFileViewer.png")
        };

        /// <summary>
        /// command to launch XNET Bus Monitor
        /// </summary>
        public static readonly ICommandEx XNetBusMonitorCommand = new ShellRelayCommand((p, host, s) => AsyncHelpers.IgnoreAwait(VeriStandInterop.LaunchLegacyToolAsync(host, _busMonitorPath, null)))
        {
            UniqueId = "NI.VeriStandCommands:XNetBusMonitor",
            LabelTitle = CS.VeriStandToolCommands_XNetBusMonitorCommand_LabelTitle,
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/XNETBusMonitor.png")
        };

        /// <summary>
        /// command to launch Console Viewer
        /// </summary>
        public static readonly ICommandEx ConsoleViewerCommand = new ShellRelayCommand((p, host, s) => AsyncHelpers.IgnoreAwait(VeriStandInterop.LaunchLegacyToolAsync(host, _consoleViewerPath, CS.VeriStandToolCommands_ConsoleViewerCommand_LabelTitle)))
        {
            UniqueId = "NI.VeriStandCommands:ConsoleViewer",
            LabelTitle = CS.VeriStandToolCommands_ConsoleViewerCommand_LabelTitle,
            SmallImageSource = VeriStandResourceKey.LoadImage("Resources/ViewConsole.png")
        };

        /// <summary>
        /// Maps a VI path to the handle of the window last found for it. Being static, entries live
        /// for the whole process and are never removed.
        /// </summary>
        private static readonly Dictionary<string, IntPtr> _knownWindows = new Dictionary<string, IntPtr>();

        /// <summary>
        /// Weights set the launcher order: editors 0.3–0.32, the TDMS viewer 0.51, calibration
        /// 0.62, the bus monitor and console 0.7–0.71, then classic VI services. Separators sit
        /// between these bands.
        /// </summary>
        public static void AddVeriStandToolLauncherContent(this ICommandPresentationContext context, ICompositionHost host)
        {
            using (context.AddToolLauncherContent())
            {
                context.Add(new ShellCommandInstance(CommandHelpers.SeparatorItem) { Weight = 0.25 });
                context.AddLauncherCommand(VeriStandCommands.EditSystemDefinitionCommand, 0.3);
                context.AddLauncherCommand(VeriStandCommands.EditMappingDiagramCommand, 0.31);
                context.AddLauncherCommand(StimulusProfileEditorCommand, 0.32);
                context.AddSeparator(0.40);
                context.AddLauncherCommand(TDMSDataViewerCommand, 0.51);
                context.AddSeparator(0.55);
                AddLegacyToolToToolLauncher(context, ChannelCalibrationCommand, 0.62);
                context.AddSeparator(0.65);
                context.AddLauncherCommand(XNetBusMonitorCommand, 0.7);
                AddLegacyToolToToolLauncher(context, ConsoleViewerCommand, 0.71);
                context.AddSeparator(0.75);

                // Every classic VI service gets weight 0.8, so they form one block after the 0.75
                // separator.
                foreach (Envoy env in host.GetActiveProject().GetClassicVIServices())
                {
                    string viPath = env.GetFilePath();
                    AddLegacyToolToToolLauncher(context, CreateClassicVIServiceCommand(viPath), 0.8);
                }
            }
        }

        /// <summary>Adds the menu separator command at the specified weight.</summary>
        public static void AddSeparator(this ICommandPresentationContext context, double weight)
        {
            context.Add(new ShellCommandInstance(CommandHelpers.SeparatorItem) { Weight = weight });
        }

        /// <summary>Adds weighted command.</summary>
        public static ICommandEx AddWeighted(this ICommandPresentationContext context, ICommandEx command, double weight)
        {
            // Returns the weighted instance rather than the bare command, so callers can keep a
            // handle on the weighted instance.
            var commandInstance = new ShellCommandInstance(command) { Weight = weight };
            context.Add(commandInstance);
            return commandInstance;
        }

        private static void AddLauncherCommand(this ICommandPresentationContext context, ICommandEx command, double weight)
        {
            context.Add(new ShellCommandInstance(command) { Weight = weight }, ToolLauncherContentBuilder.ToolLauncherVisualFactoryInstance);
        }

        private static void AddLegacyToolToToolLauncher(ICommandPresentationContext context, ICommandEx showCommand, double weight)
        {
            var groupCommand = ConfigurationPaneCommands.CreateGenericGroupCommand();
            groupCommand.LabelTitle = showCommand.LabelTitle;
            groupCommand.Weight = weight;

            // Star column for the launch button, auto column for the abort button.
            using (context.AddGroup(groupCommand, _twoColumnFactory.Value))
            {
                context.Add(showCommand, ToolLauncherContentBuilder.ToolLauncherVisualFactoryInstance);
                // The abort parameter is the label title. The console viewer and calibration tool
                // pass that same title as the launch name.
                context.Add(CreateAbortToolCommand(showCommand.LabelTitle), _colorButtonFactory.Value);
            }
        }

        public static ICommandEx CreateClassicVIServiceCommand(string path)
        {
            // The VI path travels as the instance parameter and is read back through p.Parameter
            // when the command runs.
            var cmd = new ShellCommandInstance(new ShellRelayCommand((p, host, s) => AsyncHelpers.IgnoreAwait(RunClassicVIAndBringToFrontAsync(host, p.Parameter as string)))
            {
                UniqueId = CreateClassicVIServiceCommandIdentifier(path),
                SmallImageSource = VeriStandResourceKey.LoadImage("Resources/CustomTool_16.png")
            }, path)
            {
                // The label shows only the file name, so two VIs named the same in different
                // folders look alike but keep distinct identifiers.
                LabelTitle = Core.IO.LongPath.GetFileName(path)
            };
            return cmd;
        }

        internal static async Task RunClassicVIAndBringToFrontAsync(ICompositionHost host, string vi)
        {
            // The snapshot must be taken before launching. A window created by the launch then
            // shows up in the Except difference below.
            var legacyWindows = VeriStandInterop.GetLegacyVeriStandWindows().ToList();
            await VeriStandInterop.LaunchLegacyToolAsync(host, vi, string.Empty);

            // check the known windows list first. if we can find it then just bring our user app to the front.
            if (_knownWindows.TryGetValue(vi, out IntPtr foundWindow))
            {
                // A stored handle may belong to a window that has since closed. When IsWindow
                // fails or bringing it forward fails, the code falls through to polling for a new
                // window.
                if (NativeWindowMethods.IsWindow(foundWindow) && VeriStandInterop.TryBringToFront(foundWindow, false))
                {
                    return;
                }
            }

            // when no longer treating our user apps as legacy VeriStand windows, may need to remove the Except() and do more due diligence to find the user app window
            // for now, track known windows based on the path and call it a night if we find a new legacy window on subsequent attempts to show
            for (int tryCount = 0; tryCount < 50; tryCount++)
            {
                // Polls up to 50 times at 100 ms, about 5 seconds. If no new window appears in
                // that time, nothing is recorded.
                await Task.Delay(100);
                // FirstOrDefault returns IntPtr.Zero when no window is new.
                IntPtr newWindow = VeriStandInterop.GetLegacyVeriStandWindows().Except(legacyWindows).FirstOrDefault();
                if (newWindow != IntPtr.Zero)
                {
                    // The handle is recorded even if bringing it forward fails.
                    VeriStandInterop.TryBringToFront(newWindow, false);
                    _knownWindows[vi] = newWindow;
                    break;
                }
            }
        }

        public static string CreateClassicVIServiceCommandIdentifier(string path)
        {
            // Prefix plus full path. For example, "C:\A\x.vi" becomes
            // "NI.VeriStandCommands:ClassicVI.C:\A\x.vi".
            return "NI.VeriStandCommands:ClassicVI." + path;
        }

        // Why not just have a static var for the path and call LaunchLegacyVIAsync directly?
        // the method signature for commands(RelayCommand or actual command) requires callbacks
        // that the action associated with the command is called via should match the delegate declarations at runtime (but do not have to be explicitly typed to be found),
        // so using an anonymous method will cause it to break if attempted to be serialized and reloaded.
        /// <summary>
        /// launches channel calibration tool via classic launch ui
        /// </summary>
        /// <returns>task completed when tool has been launched via messaging - will not wait for tool to be closed</returns>
        public static Task LaunchChannelCalibrationAsync(ICompositionHost host)
        {
            // Each precondition failure shows a message and returns a completed task, so callers
            // see no fault.
            if (!host.IsGatewayRunning())
            {
                NIMessageBox.Show("Must be connected to deployed system to perform Channel Calibration.");
                return Task.CompletedTask;
            }

            if (!VeriStandInterop.CanConnectToLegacyProjectService(host))
            {
                NIMessageBox.Show("Cannot connect to IProject server to run the calibration tool.");
                return Task.CompletedTask;
            }

            // The launch name is the command label, the same string the abort button passes.
            return VeriStandInterop.LaunchLegacyToolAsync(host, "CalibrationTool.vi", ChannelCalibrationCommand.LabelTitle);
        }

        /// <summary>
        /// creates a hideable abort tool command
        /// </summary>
        /// <param name="toolName">the full name of the tool to abort</param>
        /// <returns>abort button command</returns>
        private static ICommandEx CreateAbortToolCommand(string toolName)
        {
            return new ShellCommandInstance(_abortToolCommand, toolName);
        }

        /// <summary>
        /// Declared after the public commands but read only when CreateAbortToolCommand runs, which
        /// is after static initialization.
        /// </summary>
        private static readonly ICommandEx _abortToolCommand = new ShellRelayCommand(HandleAbortTool, HandleCanAbortTool)
        {
            UniqueId = "NI.VeriStandCommands:AbortTool",
            SmallImageSource = VeriStandResourceKey.Abort16,
            LabelTitle = "Abort"
        };

        private static void HandleAbortTool(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            string toolName = parameter.Parameter as string;
            // Fire-and-forget: the abort result is not observed here.
            AsyncHelpers.IgnoreAwait(VeriStandInterop.GetLegacyProjectService(host).AbortLegacyToolAsync(toolName));
        }

        private static bool HandleCanAbortTool(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Abort stays disabled until the legacy project service is reachable.
            return VeriStandInterop.CanConnectToLegacyProjectService(host);
        }

        /// <summary>
        /// These paths are read only inside command lambdas at run time. Reading them in an earlier
        /// static initializer would get null, because static fields initialize in textual order.
        /// </summary>
        private static readonly string _busMonitorPath = "XNET Bus Monitor\\XNET Bus Monitor.vi";
        private static readonly string _consoleViewerPath = "View RT Console.vi";
    }
}
