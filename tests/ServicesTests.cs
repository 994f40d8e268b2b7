/*
 * Runs the client API and the editor's run-time services against a gateway on the loopback
 * address. Most tests go through ConnectAsync. It saves the definition from SaveSystemDefinition,
 * starts the editor on it and waits for the definition update. It then deploys through the
 * workspace, and only after that connects the active provider. The shared definition holds the
 * Speed channel, the Overspeed alarm watching it with a high limit of 100, and the Engine model
 * with Gain at 2; later assertions rely on these values. Dispose disconnects both loopback
 * spellings so no connection carries into the next test. The error text tests use only strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using VeriStandEditorHost;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

using static NationalInstruments.VeriStand.Tests.Editor;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Gateway and run-time services against the gateway stand-in at localhost / 127.0.0.1: legacy project,
    /// connect, channel values, streaming, faults, alarms and logging, sequences, calibration,
    /// gateway errors.
    /// </summary>
    public sealed class ServicesTests : TempFolderTests
    {
        /// <summary>
        /// Two spellings of the loopback address are in use. This one serves the direct client API
        /// calls; localhost serves the editor and ConnectAsync.
        /// </summary>
        private const string Gateway = "127.0.0.1";
        /// <summary>
        /// Full path of the Speed channel that SaveSystemDefinition adds to target Controller.
        /// </summary>
        private const string Channel = "Targets/Controller/User Channels/Speed";

        public override void Dispose()
        {
            // Each address gets its own workspace and disconnect, since a test may have connected
            // through either one.
            new Factory().GetIWorkspace2(Gateway).DisconnectFromSystem(string.Empty, true);
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            base.Dispose();
        }

        [Fact]
        public async Task ChannelStreamDeliversTheGatewayValuesSentOverUdp()
        {
            var workspace = new Factory().GetIWorkspace2(Gateway);
            // ThrowIfError turns an error result into an exception, so a failed deploy stops the
            // test here.
            workspace.ConnectToSystem(SaveSystemDefinition().Root.GetDocumentPath(), new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            workspace.SetChannelValues(new[] { Channel }, new[] { 42d.ConvertToDataArray() }).ThrowIfError();
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the thread that raises the callback.
            var received = new TaskCompletionSource<ChannelStreamEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult makes later packets harmless once the first has completed the task.
            EventHandler<ChannelStreamEventArgs> callback = (sender, e) => received.TrySetResult(e);
            using var host = new CompositionHost();
            using var monitor = (ChannelStreamMonitor)InterfaceUtilities.TheInstance.GetIChannelStreamMonitor(Gateway, host);
            // The port asked for and the next one are held by other programs: the stream goes on past both.
            using var held = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            // Port 0 lets the system pick a free port; its number is read back, and the same port
            // is requested in the stream specification below.
            var port = ((IPEndPoint)held.Client.LocalEndPoint).Port;
            using var nextHeld = new UdpClient(new IPEndPoint(IPAddress.Any, port + 1));

            // MaxRate 100 matches the DT of 0.01 checked below, that is 1/100.
            monitor.StartStreamSession(new[] { new ChannelStreamSpecification { Channel = Channel, MaxRate = 100, Port = (ushort)port } }, callback);
            // WaitAsync throws a TimeoutException if no packet arrives within 10 seconds.
            var packet = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Stopping with the same callback ends the session, so ActiveSessions is empty
            // afterwards.
            monitor.StopStreamSession(callback);

            Assert.Equal(Channel, packet.ChannelNames.Last());
            // The last row of NewValues, column 0, holds the 42 written through the workspace.
            Assert.Equal(42d, packet.NewValues[packet.NewValues.GetLength(0) - 1, 0]);
            Assert.Equal(0.01, packet.DT, 6);
            Assert.Empty(monitor.ActiveSessions);
        }

        [Fact]
        public void UnmappedCalibrationsAreWarnedAboutDeletedOrIgnoredAsSet()
        {
            var systemDefinition = SaveSystemDefinition();
            // A new GUID in the name means it matches no channel and no message left behind by
            // another test.
            var unmapped = "Targets/Controller/User Channels/Gone " + Guid.NewGuid().ToString("N");
            var calibrationFile = Path.Combine(_folder, "Engine.nivscf");
            var lines = new[] { Channel + ",0,2", unmapped + ",1,1" };
            File.WriteAllLines(calibrationFile, lines);

            // Ignore leaves the file unchanged and shows no message about the unmapped line.
            VeriStandCalibrationService.CheckCalibrations(calibrationFile, UnmappedCalibrationHandling.Ignore, systemDefinition);
            Assert.Equal(lines, File.ReadAllLines(calibrationFile));
            Assert.DoesNotContain(NIMessageBox.Messages, m => m.Contains(unmapped));

            // Warn asks first; the stand-in message box answers No, so the calibration stays.
            VeriStandCalibrationService.CheckCalibrations(calibrationFile, UnmappedCalibrationHandling.Warn, systemDefinition);
            Assert.Contains(NIMessageBox.Messages, m => m.Contains(unmapped));
            Assert.Equal(lines, File.ReadAllLines(calibrationFile));

            // Delete drops only the unmapped line and keeps the Speed line.
            VeriStandCalibrationService.CheckCalibrations(calibrationFile, UnmappedCalibrationHandling.Delete, systemDefinition);
            Assert.Equal(new[] { lines[0] }, File.ReadAllLines(calibrationFile));
        }

        [Fact]
        public void GatewayErrorTextGivesEachPossibleReasonOnceWithoutTheFormatting()
        {
            var nl = Environment.NewLine;
            // The text mixes a bare newline, a CRLF and a lone carriage return with the append tag
            // and separators.
            var error = "Description: Failed to initialize NI VeriStand" + nl + GatewayErrorTextParser.ErrorSeparator + nl +
                        "Possible reason(s): Port conflict.\n" + GatewayErrorTextParser.AppendTag + GatewayErrorTextParser.ErrorSeparator + nl +
                        "Port conflict." + nl + GatewayErrorTextParser.ErrorSeparator + "\r\nWeb Server\ris running.";

            // Port conflict. appears twice but comes back once. The tag and separators are
            // dropped, the leading line break is trimmed, and the lone carriage return becomes
            // Environment.NewLine.
            Assert.Equal(new[] { "Port conflict.", "Web Server" + nl + "is running." }, GatewayErrorTextParser.GetPossibleReasonsTextFromFullError(error));
            // Text without a separator yields no reasons.
            Assert.Empty(GatewayErrorTextParser.GetPossibleReasonsTextFromFullError("Description: no reasons given"));
        }

        [Fact]
        public void GatewayErrorTextGivesEachVeriStandDetailAndTellsCallChainsApart()
        {
            // Four lines: a gateway call chain start, then three VeriStand details lines. Two of
            // them repeat one error and one holds the engine call chain start.
            var details = string.Concat(
                GatewayErrorTextParser.GatewayCallChainStartText, " Launch Gateway.vi", Environment.NewLine,
                GatewayErrorTextParser.VeriStandDetails, " Error 1937: There is a port conflict.", Environment.NewLine,
                GatewayErrorTextParser.VeriStandDetails, " ", GatewayErrorTextParser.EngineCallChainStartText, " Engine.vi", Environment.NewLine,
                GatewayErrorTextParser.VeriStandDetails, " Error 1937: There is a port conflict.");

            var found = GatewayErrorTextParser.GetVeriStandErrorDetailsFromFullError(details).ToArray();

            // The repeated error comes back once, and the details prefix with its space is
            // removed. The gateway call chain line has no details prefix, so it is not returned.
            Assert.Equal(new[] { "Error 1937: There is a port conflict.", GatewayErrorTextParser.EngineCallChainStartText + " Engine.vi" }, found);
            // Only the detail that begins with the engine call chain text counts as a call chain
            // error.
            Assert.Equal(new[] { false, true }, found.Select(GatewayErrorTextParser.IsEngineOrGatewayCallChainError));
            Assert.True(GatewayErrorTextParser.IsEngineOrGatewayCallChainError(details));
            Assert.Empty(GatewayErrorTextParser.GetVeriStandErrorDetailsFromFullError("Error 1937 without details"));
        }

        [Fact]
        public async Task ConnectingCreatesTheServicesThatWriteReadAndFaultChannels()
        {
            var host = await ConnectAsync();
            var tags = host.GetRunTimeService<ITagService>();
            await tags.SetTagValueAsync(Channel, TagFactory.CreateTag(42d));
            // Read before any fault is set, so this is the written 42.
            var written = (await tags.GetTagValueAsync(Channel)).TagToDouble();
            await host.GetRunTimeService<IFaultService>().SetFaultValueAsync(Channel, 7d);

            Assert.Equal(RunTimeProviderStatus.Connected, host.ActiveRunTimeServiceProvider().Status);
            Assert.Equal(42d, written);
            // While the fault is set, reading the tag gives 7 instead of 42.
            Assert.Equal(7d, (await tags.GetTagValueAsync(Channel)).TagToDouble());
            // The fault service reports true together with the fault value.
            Assert.Equal(Tuple.Create(true, 7d), await host.GetRunTimeService<IFaultService>().GetFaultValueAsync(Channel));
        }

        [Fact]
        public async Task ConnectingWithoutAnActiveSystemDefinitionFailsAndLeavesNoServices()
        {
            var host = await StartAsync("-gateway", "localhost");
            var provider = host.ActiveRunTimeServiceProvider();

            // The gateway at the project's address answers, but no system definition is active: the connect fails.
            await Assert.ThrowsAsync<DataTypes.VeriStandException>(provider.ConnectAsync);

            Assert.Equal(RunTimeProviderStatus.Disconnected, provider.Status);
            // After the failed connect no tag service is offered, so the lookup returns null.
            Assert.Null(host.GetRunTimeService<ITagService>());
        }

        [Fact]
        public async Task SequenceRunsPausesAndStopsThroughTheSequenceService()
        {
            var host = await ConnectAsync();
            var sequences = host.GetRunTimeService<ISequenceService>();
            var states = new List<SequenceState>();
            var completions = 0;
            DOnSequenceStateChange onState = (sender, e) => states.Add(e.state);
            DOnSequenceComplete onComplete = (sender, e) => completions++;

            // The state callback fires on each change. The completion callback is expected to run
            // once.
            await sequences.RunSequenceAsync(Path.Combine(_folder, "Ramp.nivsseq"), "Controller", "Control 1", new SequenceParameterAssignmentInfo[0], onComplete, onState);
            await sequences.PauseSequenceAsync("Control 1");
            await sequences.StopSequenceAsync("Control 1");

            Assert.Equal(new[] { SequenceState.Waiting, SequenceState.Running, SequenceState.Paused, SequenceState.Stopped }, states);
            Assert.Equal(1, completions);
            // Pausing a name that runs no sequence throws.
            await Assert.ThrowsAsync<InvalidOperationException>(() => sequences.PauseSequenceAsync("Control 2"));
        }

        [Fact]
        public async Task AlarmLimitsAndEnabledStateGoThroughTheAlarmService()
        {
            var host = await ConnectAsync();
            var alarms = host.GetRunTimeService<IAlarmService>();

            await alarms.SetAlarmLimitsAsync("Controller", "Overspeed", new AlarmInfo { HighLimit = 50d, LowLimit = -5d, DelayDuration = 1d }, null, null);
            await alarms.SetAlarmEnabledStateAsync("Controller", "Overspeed", false);
            // Data is keyed by target name; Single holds because SaveSystemDefinition defines only
            // Overspeed.
            var alarm = (await alarms.GetAlarmDataForAllTargetsAsync())["Controller"].Single();

            Assert.Equal(("Overspeed", 50d, -5d, 1d, AlarmState.Disabled), (alarm.Name, alarm.HighLimit, alarm.LowLimit, alarm.DelayDuration, alarm.State));
        }

        // A deployed alarm watches the channel and limits its system definition gives it.
        [Fact]
        public async Task AlarmTripsWhenItsChannelLeavesTheLimitsOfTheSystemDefinition()
        {
            var host = await ConnectAsync();

            // 150 is above the high limit of 100 that SaveSystemDefinition gave Overspeed, so the
            // alarm becomes Active.
            await host.GetRunTimeService<ITagService>().SetTagValueAsync(Channel, TagFactory.CreateTag(150d));
            var alarm = (await host.GetRunTimeService<IAlarmService>().GetAlarmDataForAllTargetsAsync())["Controller"].Single();

            Assert.Equal((Channel, 100d, AlarmState.Active), (alarm.WatchChannel, alarm.HighLimit, alarm.State));
        }

        // A model parameter's tag reads the parameter's value on the gateway, and a write changes it there.
        [Fact]
        public async Task ModelParameterTagReadsAndWritesTheParameterOnTheGateway()
        {
            var host = await ConnectAsync();
            var tags = host.GetRunTimeService<ITagService>();
            const string parameter = "Targets/Controller/Simulation Models/Models/Engine/Parameters/Gain";

            // The 2 comes from ImportParameters in SaveSystemDefinition.
            var initial = (await tags.GetTagValueAsync(parameter)).TagToDouble();
            await tags.SetTagValueAsync(parameter, TagFactory.CreateTag(5d));
            // The model manager names the parameter as Engine/Gain, model and parameter, not by
            // its full tree path.
            new Factory().GetIModelManager2("localhost").GetMultipleParameterDataArrayValues("Controller", new[] { "Engine/Gain" }, out var values);

            Assert.Equal(2d, initial);
            Assert.Equal(new[] { 5d }, values.Single().Value);
        }

        [Fact]
        public async Task LoggingServiceLogsChannelValuesUntilStopped()
        {
            var host = await ConnectAsync();
            var logFile = new TextLogFile(Path.Combine(_folder, "Log.txt"), FileConflictOperation.OverwriteExisting, Delimiter.Comma, 3);
            logFile.AddChannel("Speed", Channel, false);
            var states = new List<DataLoggingSessionState>();
            // The value is set before the session starts, so 42 is what the logged rows show.
            await host.GetRunTimeService<ITagService>().SetTagValueAsync(Channel, TagFactory.CreateTag(42d));

            var logging = host.GetRunTimeService<IVeriStandLoggingService>();
            // Item2 of each event carries the session state; states are collected in arrival
            // order.
            await logging.StartDataLoggingSessionAsync("Log", new DataLoggingSpecification(logFile), e => states.Add(e.Item2));
            // Gives the session time to write rows before it is stopped.
            await Task.Delay(300);
            // Stopping returns the written files; Single expects exactly one.
            var files = await logging.StopDataLoggingSessionAsync("Log");

            Assert.Contains("42", File.ReadAllText(files.Single()));
            Assert.Equal(DataLoggingSessionState.Stopped, states.Last());
        }

        [Fact]
        public async Task LegacyProjectServiceServesOnlyProjectsWithALegacyProjectFile()
        {
            var without = await StartAsync("-nivsprj", Path.Combine(_folder, "A", "A.nivsprj"), "-gateway", "localhost");
            Directory.CreateDirectory(Path.Combine(_folder, "P"));
            // The legacy project file is written beside P.nivsprj before the editor starts on P;
            // project A has none.
            File.WriteAllText(Path.Combine(_folder, "P", "P.nivsproj"), "<Project/>");
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-gateway", "localhost");
            var legacy = host.GetLegacyProjectService();

            Assert.False(await without.GetLegacyProjectService().InitializeProjectAsync(without.GetActiveProject()));
            Assert.True(await legacy.InitializeProjectAsync(host.GetActiveProject()));
            await Assert.ThrowsAsync<DataTypes.VeriStandException>(legacy.DeployAsync); // its legacy project names no system definition
            // The failed deploy leaves the legacy project active.
            Assert.True(legacy.IsActiveProject());
        }

        /// Starts the editor on a new project whose active system definition is deployed at localhost, and connects.
        private async Task<ICompositionHost> ConnectAsync()
        {
            var sdf = SaveSystemDefinition().Root.GetDocumentPath();
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", sdf, "-gateway", "localhost");
            // Connecting needs an active system definition, as the test without one shows, so wait
            // until the editor has loaded it.
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            // Deploys through the client API first; only then does the editor's provider connect
            // and create the run-time services.
            new Factory().GetIWorkspace2("localhost").ConnectToSystem(sdf, new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            await host.ActiveRunTimeServiceProvider().ConnectAsync();
            return host;
        }

        private SysDef.SystemDefinition SaveSystemDefinition()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            var target = definition.Root.GetTargets().GetTargetList()[0];
            var speed = new SysDef.UserChannel("Speed", "", "rpm", 0d);
            target.GetUserChannels().AddUserChannel(speed, out _);
            var alarm = new SysDef.Alarm("Overspeed", "");
            target.GetAlarms().AddAlarm(alarm, out _);
            // The alarm watches the Speed node, which is the Channel path.
            alarm.BaseNodeType.SetDependentNodeValue("Alarm Channel", speed.BaseNodeType);
            // High limit 100, which the alarm trip test crosses with 150.
            alarm.BaseNodeType.SetDoubleProperty("High Limit", 100d);
            // Creates a file at the model path so the model refers to a file that exists.
            File.WriteAllText(Path.Combine(_folder, "Engine.dll"), "model");
            var model = new SysDef.Model("Engine", "", Path.Combine(_folder, "Engine.dll"), -2, 1, SysDef.ModelCommandState.Running, true, false, false);
            target.GetSimulationModels().GetModels().AddModel(model, out _);
            model.ImportParameters(new[] { new SysDef.ModelParameter("Gain", "", 2d) });
            // Callers use the returned definition's root to get its document path.
            definition.SaveSystemDefinitionFile(out _);
            return definition;
        }
    }
}
