/*
 * Each test first writes Engine.nivssdf to the temporary folder with a user channel Speed and an
 * alarm Overspeed on target Controller. It then starts the editor with that file, P/P.nivsprj and
 * -gateway localhost, and waits for the helper to load the system definition. Tests run commands
 * and check the outcome either on the gateway through Factory client calls or through NIMessageBox
 * message text polled by WaitForMessageAsync. Construction and Dispose both close the gateway's
 * legacy projects, and Dispose also disconnects the localhost workspace, so one test's deployment
 * or open project does not carry into the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.CBSCommon.DataFilesPane.Services;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.Resources;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Legacy project, tool launcher, deploy (from the command line, with a legacy project) and the deploy
    /// commands' rules, manage targets, the channel pickers' filters, against the gateway stand-in at localhost.
    /// No external program is started: System Explorer, the TDMS viewer and the LabVIEW tools are not installed here, and
    /// the tests check what the commands ask for.
    /// </summary>
    [Collection("Test collection for NationalInstruments.VeriStand.Tests.ServicesTests")]
    public sealed class LauncherTests : TempFolderTests
    {
        /// <summary>
        /// Taken when xUnit builds the instance for a test; WaitForMessageAsync skips this many
        /// entries, so messages raised by earlier tests cannot satisfy a wait.
        /// </summary>
        private readonly int _messagesBefore = NIMessageBox.Messages.Count;

        public LauncherTests()
        {
            // Closes any legacy project the gateway still has open before this test begins.
            Editor.CloseLegacyProjectsOfTheGateway();
        }

        public override void Dispose()
        {
            // Disconnects from the localhost system first, then closes the legacy projects, and
            // only then lets the base class dispose.
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            Editor.CloseLegacyProjectsOfTheGateway();
            base.Dispose();
        }

        [Fact]
        public async Task SystemExplorerOpensTheActiveSystemDefinitionAndSaysWhatIsMissing()
        {
            var host = await StartAsync("Windows");
            var parameter = Parameter(host, new DocumentEditSite(host));
            var envoy = host.GetActiveProject().GetActiveSystemDefinitionEnvoy();

            Assert.True(VeriStandCommands.EditSystemDefinitionCommand.CanExecute(parameter));
            // The tooltip is read from the same parameter object after CanExecute has run with it.
            Assert.Equal("System Explorer", parameter.ToolTip);
            VeriStandCommands.EditSystemDefinitionCommand.Execute(parameter);
            // The launch failure arrives as a message box, not an exception, so the test polls for
            // its text.
            await WaitForMessageAsync("Failure launching System Explorer.: SystemExplorer.exe not found");

            // With the file deleted, the envoy case and the null envoy case give two distinct
            // messages: "System Definition" with a space, and "SystemDefinition" without one.
            File.Delete(envoy.GetFilePath());
            await VeriStandInterop.LaunchSystemExplorerAsync(new DocumentEditSite(host), envoy);
            await VeriStandInterop.LaunchSystemExplorerAsync(new DocumentEditSite(host), null);
            await WaitForMessageAsync("Failure launching System Explorer.: System Definition not found");
            await WaitForMessageAsync("Failure launching System Explorer.: SystemDefinition not found");
        }

        [Fact]
        public async Task LauncherToolsNeedTheDeployedSystemAndTheLegacyProjectOfTheGateway()
        {
            var host = await StartAsync("Windows");
            // Neither the program data folder nor the test's base directory holds the TDMS viewer,
            // the precondition for the "not installed" message.
            Assert.False(File.Exists(Path.Combine(host.GetSharedExportedValue<CBSCommon.SpecialFolders>().ProgramDataDirectory, FileViewerService.TdmsViewerFileName)));
            Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, FileViewerService.TdmsViewerFileName)));

            VeriStandToolCommands.ChannelCalibrationCommand.Execute(Parameter(host));
            VeriStandToolCommands.TDMSDataViewerCommand.Execute(Parameter(host));
            // Before any deploy, calibration only asks for a deployed system to connect to.
            await WaitForMessageAsync("Must be connected to deployed system to perform Channel Calibration.");
            await WaitForMessageAsync("Error Launching TDMS viewer: The TDMS file viewer of VeriStand is not installed.");
            Assert.Equal("/NI-VERISTAND", FileViewerService.TdmsViewerCommandLineParameter);

            // After deploying and connecting, calibration gets further and fails on the IProject
            // server instead, and the console viewer fails to launch its VI.
            await DeployAndConnectAsync(host);
            VeriStandToolCommands.ChannelCalibrationCommand.Execute(Parameter(host));
            VeriStandToolCommands.ConsoleViewerCommand.Execute(Parameter(host));
            await WaitForMessageAsync("Cannot connect to IProject server to run the calibration tool.");
            await WaitForMessageAsync("Error Launching Tool View RT Console.vi");
        }

        [Fact]
        public async Task ClassicVIServiceRunsInTheLegacyProjectOfTheGateway()
        {
            var legacyProject = Path.Combine(_folder, "P", "P.nivsproj");
            var vi = Path.Combine(_folder, "P", "Watchdog.vi");
            // P, a minimal legacy project and an empty VI file must exist before the host starts.
            Directory.CreateDirectory(Path.GetDirectoryName(legacyProject));
            File.WriteAllText(legacyProject, "<Project/>");
            File.WriteAllText(vi, string.Empty);
            var host = await StartAsync("Windows");
            // InitializeProjectAsync must return true so the legacy project is open on the gateway
            // before the classic VI command runs.
            Assert.True(await host.GetLegacyProjectService().InitializeProjectAsync(host.GetActiveProject()));
            // The cast gives access to SetService, through which the command gets the host before
            // it runs with a null parameter.
            var command = (ShellCommandInstance)VeriStandToolCommands.CreateClassicVIServiceCommand(vi);
            command.SetService(host);

            command.Execute(null);
            VeriStandToolCommands.XNetBusMonitorCommand.Execute(Parameter(host));

            Assert.Equal("Watchdog.vi", command.LabelTitle);
            // UniqueId is the command prefix followed by the full VI path, not just the file name
            // used as the label.
            Assert.Equal("NI.VeriStandCommands:ClassicVI." + vi, command.UniqueId);
            // A separate client connection to the same legacy project, used only to ping the VI.
            var project = new Factory().GetIProject("localhost", legacyProject, string.Empty, string.Empty);
            // Polls up to 100 times at 100 ms, about 10 seconds, until the VI answers a Ping
            // without error; the assertion that follows repeats the call, so a timeout fails the
            // test.
            for (int i = 0; i < 100 && project.SendToolMessage(vi, "Ping", string.Empty, 0, out _).IsError; i++)
            {
                await Task.Delay(100);
            }
            Assert.False(project.SendToolMessage(vi, "Ping", string.Empty, 0, out _).IsError);
            // The bus monitor's launch failure names its VI path under the XNET Bus Monitor
            // folder.
            await WaitForMessageAsync("Error Launching Tool XNET Bus Monitor\\XNET Bus Monitor.vi");
        }

        [Fact]
        public async Task LegacyProjectTakesTheReplacedSystemDefinitionListsAndAbortsItsToolsAndIsSaved()
        {
            var legacyProject = WriteLegacyProject();
            var vi = Path.Combine(_folder, "P", "Watchdog.vi");
            var other = Path.Combine(_folder, "Other.nivssdf");
            File.WriteAllText(vi, string.Empty);
            // A minimal system definition file that serves only as the replacement path.
            File.WriteAllText(other, "<SystemStorage/>");
            var legacy = (await StartAsync("Windows")).GetLegacyProjectService();

            // The replacement is saved before the tool is launched, listed and aborted, so the
            // final check does not depend on the tool calls.
            await legacy.ReplaceSystemDefinitionInLegacyProjectAsync(other);
            await legacy.SaveLegacyProjectAsync();
            await legacy.LaunchLegacyToolAsync(vi, string.Empty);
            Assert.Equal(new[] { "Watchdog.vi" }, await legacy.GetLegacyActiveToolsAsync());
            await legacy.AbortLegacyToolAsync("Watchdog.vi");

            Assert.Empty(await legacy.GetLegacyActiveToolsAsync());
            // GetSystemDefinitionPath reads the path back from the legacy project file on disk.
            Assert.Equal(other, VeriStandProjectConverter.GetSystemDefinitionPath(legacyProject));
        }

        [Fact]
        public async Task DeployWithALegacyProjectDeploysTheSystemDefinitionItNamesAndUndeployRemovesIt()
        {
            // The legacy project's node points at ../Engine.nivssdf, the file StartAsync writes.
            WriteLegacyProject();
            var host = await StartAsync("Windows");

            await VeriStandInterop.DeployAsync(host);
            Assert.True(host.IsConnectedToRunningGateway());
            await VeriStandInterop.UndeployAsync(host);

            // After undeploy, the workspace must report the system as Inactive.
            new Factory().GetIWorkspace2("localhost").GetSystemState(out var state, out _, out _).ThrowIfError();
            Assert.Equal(SystemState.Inactive, state);
        }

        [Fact]
        public async Task CommandLineDeployToARealTimeTargetIsRefusedByTheLicence()
        {
            // With a Linux_x64 target, the start-up deploy is refused with the licence message,
            // and the gateway is not running afterwards.
            var host = await StartAsync("Linux_x64", "-deploy");

            await WaitForMessageAsync(LocalizedStrings.VeriStandCommands_DeployCommand_NotLicensed_Message);
            Assert.False(host.IsGatewayRunning());
        }

        [Fact]
        public async Task CommandLineDeploysTheSystemOfALocalTarget()
        {
            var host = await StartAsync("Windows", "-deploy");

            // The command-line deploy can finish after StartAsync returns, so the test polls up to
            // 100 times at 100 ms for the connection.
            for (int i = 0; i < 100 && !host.IsConnectedToRunningGateway(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(host.IsConnectedToRunningGateway());
        }

        [Fact]
        public async Task DeployIsOfferedWhileTheGatewayIsIdleUndeployOnceItRunsAndNeitherToLockedKeys()
        {
            // Started with -nodeploykeys; the same commands are then checked with one parameter
            // marked as coming from a menu and one from a trigger.
            var host = await StartAsync("Windows", "-nodeploykeys");
            var menu = Parameter(host);
            var keys = Parameter(host);
            menu.CommandSourceType = CommandSourceType.Menu;
            keys.CommandSourceType = CommandSourceType.Trigger;

            // While idle, only Deploy from the menu is allowed; once running, only Undeploy from
            // the menu is; a trigger source is refused throughout.
            Assert.True(VeriStandCommands.DeployCommand.CanExecute(menu));
            Assert.False(VeriStandCommands.DeployCommand.CanExecute(keys));
            Assert.False(VeriStandCommands.UndeployCommand.CanExecute(menu));
            await DeployAndConnectAsync(host);
            Assert.False(VeriStandCommands.DeployCommand.CanExecute(menu));
            Assert.True(VeriStandCommands.UndeployCommand.CanExecute(menu));
            Assert.False(VeriStandCommands.UndeployCommand.CanExecute(keys));

            await VeriStandCommands.UndeployFromCommandLineAsync(host);
            Assert.False(host.IsConnectedToRunningGateway());
        }

        [Fact]
        public async Task ManageTargetsDeploysTheSelectedDisconnectedTarget()
        {
            // DisableTarget is set before the file is saved, so Manage Targets starts with the
            // target Disconnected.
            var host = await StartAsync("Windows", t => t.DisableTarget = true);
            var site = new DocumentEditSite(host);
            var targets = new ManageTargetsViewModel(host, null);

            Assert.Equal(TargetState.Disconnected, targets.SelectedTarget.State);
            Assert.True(targets.DeployCommand.CanExecute(Parameter(host, site)));
            Assert.False(targets.DisconnectCommand.CanExecute(Parameter(host, site)));
            Assert.False(targets.RestartEngineCommand.CanExecute(Parameter(host, site)));
            // Connecting moves the selected target from Disconnected to NotExecuting.
            await targets.SelectedTarget.ConnectToTargetAsync(true, site);

            Assert.Equal(TargetState.NotExecuting, targets.SelectedTarget.State);
        }

        [Fact]
        public async Task ManageTargetsRefusesARealTimeDeployWithoutLicenceButCanRestartItsEngine()
        {
            var host = await StartAsync("Linux_x64", t => t.DisableTarget = true);
            var targets = new ManageTargetsViewModel(host, null);

            // Restart engine is available even while the Linux_x64 target is disconnected.
            Assert.True(targets.RestartEngineCommand.CanExecute(Parameter(host)));
            await targets.SelectedTarget.ConnectToTargetAsync(true);

            await WaitForMessageAsync(LocalizedStrings.VeriStandCommands_DeployCommand_NotLicensed_Message);
            // The refused deploy leaves the target Disconnected.
            Assert.Equal(TargetState.Disconnected, targets.SelectedTarget.State);
        }

        [Fact]
        public async Task ChannelPickersOfferWritableScalarsToControlsReadableOnesToIndicatorsAndAlarmsApart()
        {
            var host = await StartAsync("Windows");
            var root = host.GetActiveSystemDefinition().Root;
            root.FindNodeByPath("Targets/Controller/User Channels/Speed", out var speed);
            // Actual Loop Rate is taken as the first node with that name among the grandchildren
            // of the target's node.
            var loopRate = root.GetTargets().GetTargetList()[0].BaseNodeType.GetNodeChildren().SelectMany(n => n.GetNodeChildren()).First(n => n.Name == "Actual Loop Rate");
            root.FindNodeByPath("Targets/Controller/Alarms/Overspeed", out var alarm);

            // Speed passes the writable scalar filter; loop rate fails it but passes the readable
            // scalar filter, and fails the array filter.
            Assert.True(VeriStandHelper.ScalarWritableChannelOrParameterFilter.CheckWithFilter(speed.BaseNodeType));
            Assert.False(VeriStandHelper.ScalarWritableChannelOrParameterFilter.CheckWithFilter(loopRate));
            Assert.True(VeriStandHelper.ScalarReadableOrWritableChannelFilter.CheckWithFilter(loopRate));
            Assert.False(VeriStandHelper.ArrayReadableOrWritableChannelFilter.CheckWithFilter(loopRate));
            // The alarms filter accepts the alarm and rejects the user channel.
            Assert.True(VeriStandHelper.AlarmsFilter.CheckWithFilter(alarm.BaseNodeType));
            Assert.False(VeriStandHelper.AlarmsFilter.CheckWithFilter(speed.BaseNodeType));
        }

        /// <summary>
        /// Puts the host and the edit site into the parameter as services; SetService is called
        /// with the site even when it is null.
        /// </summary>
        private static CommandParameter Parameter(ICompositionHost host, DocumentEditSite site = null)
        {
            var parameter = new CommandParameter();
            parameter.SetService(host);
            parameter.SetService(site);
            return parameter;
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 seconds, for a message raised since
        /// construction that contains the text; on timeout, the failure text lists every such
        /// message.
        /// </summary>
        private async Task WaitForMessageAsync(string text)
        {
            for (int i = 0; i < 100 && !NIMessageBox.Messages.Skip(_messagesBefore).Any(m => m.Contains(text)); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(NIMessageBox.Messages.Skip(_messagesBefore).Any(m => m.Contains(text)), string.Join("\n", NIMessageBox.Messages.Skip(_messagesBefore)));
        }

        /// A legacy project beside the project, naming the system definition that StartAsync saves.
        private string WriteLegacyProject()
        {
            var path = Path.Combine(_folder, "P", "P.nivsproj");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The relative path climbs out of P with ../, because the system definition lives one
            // folder up.
            File.WriteAllText(path, "<SystemStorage><Node typeGuid=\"root\"><Node typeGuid=\"3a41ca74-36ec-4aff-9219-9d05c8f91208\">"
                + "<Property name=\"Path\" type=\"DependentFile\" fileType=\"Relative\">../Engine.nivssdf</Property></Node></Node></SystemStorage>");
            return path;
        }

        private static async Task DeployAndConnectAsync(ICompositionHost host)
        {
            // Deploys through the client API with DeploySystemDefinition set, using the path the
            // helper loaded, then connects the editor to the running gateway.
            new Factory().GetIWorkspace2("localhost").ConnectToSystem(host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath, new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            await ProjectCommands.GatewayConnectAsync(host);
        }

        /// <summary>
        /// Overload for tests that need no change to the target before it is saved.
        /// </summary>
        private Task<ICompositionHost> StartAsync(string operatingSystem, params string[] arguments) => StartAsync(operatingSystem, null, arguments);

        private async Task<ICompositionHost> StartAsync(string operatingSystem, Action<SysDef.Target> configure, params string[] arguments)
        {
            var sdf = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", operatingSystem, sdf);
            var target = definition.Root.GetTargets().GetTargetList()[0];
            target.GetUserChannels().AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            target.GetAlarms().AddAlarm(new SysDef.Alarm("Overspeed", ""), out _);
            // configure runs after Speed and Overspeed are added and before the save, so its
            // changes are in the file the editor loads.
            configure?.Invoke(target);
            definition.SaveSystemDefinitionFile(out _);
            // The test's own arguments are appended after the fixed ones.
            var host = await Editor.StartAsync(new[] { "-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", sdf, "-gateway", "localhost" }.Concat(arguments).ToArray());
            // Waits for the system definition load, so callers see the active system definition
            // and SystemDefinitionPath already set.
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            return host;
        }
    }
}
