/*
 * Tests the alarm LED screen element. The first test builds and saves a system definition with a
 * user channel and an alarm, starts the editor on it against the localhost gateway, deploys it,
 * and sets the alarm to watch the channel. It then drives the channel past the limit and checks
 * that the LED's acknowledge and unacknowledge commands reach the gateway's alarm, polling its
 * flag because the LED does not wait. The second test needs only a composition host and checks
 * when setting Alarm overwrites Content. Dispose disconnects from the gateway after each test,
 * before the base class runs its own disposal.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.Shell;
using VeriStandEditorHost;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Alarm LED: the LED binds an alarm of the deployed system definition and acknowledges it on the gateway
    /// stand-in at localhost.
    /// </summary>
    // The gateway stand-in at localhost is one per process: run in ServicesTests' collection (xunit's default name for
    // that class), so that the two never deploy different system definitions to it at once.
    [Collection("Test collection for NationalInstruments.VeriStand.Tests.ServicesTests")]
    public sealed class AlarmLedTests : TempFolderTests
    {
        /// <summary>
        /// Both tests bind this path; its last segment, Overspeed, is what the second test expects
        /// the bound Content to become.
        /// </summary>
        private const string Alarm = "Targets/Controller/Alarms/Overspeed";
        public override void Dispose()
        {
            // Runs before base.Dispose, so the next test in the shared collection does not find
            // this system definition still connected on the gateway.
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            base.Dispose();
        }

        [Fact]
        public async Task AlarmLedBindsAnAlarmAndAcknowledgesItOnTheGateway()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            // The definition was created with the single target Controller, so index 0 is that
            // target.
            var target = definition.Root.GetTargets().GetTargetList()[0];
            target.GetUserChannels().AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            target.GetAlarms().AddAlarm(new SysDef.Alarm("Overspeed", ""), out _);
            definition.SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync(new[] { "-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", path, "-gateway", "localhost" });
            // Deploys only after the editor has finished updating from the system definition
            // passed with -sysDef.
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            var workspace = new Factory().GetIWorkspace2("localhost");
            workspace.ConnectToSystem(path, new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            await host.ActiveRunTimeServiceProvider().ConnectAsync();
            var gatewayAlarm = new Factory().GetIAlarm("Controller", "Overspeed", "localhost");
            // The channel is set to 42 on the next line, above this high limit of 10, so the
            // watched value crosses the limit before the LED acknowledges.
            gatewayAlarm.SetAlarmData(new AlarmInfo("Overspeed", Alarm) { WatchChannel = "Targets/Controller/User Channels/Speed", HighLimit = 10 }).ThrowIfError();
            workspace.SetChannelValues(new[] { "Targets/Controller/User Channels/Speed" }, new[] { 42d.ConvertToDataArray() }).ThrowIfError();

            var led = AlarmBooleanLedModel.CreateAlarmBooleanLedModel(new ElementCreateInfo(host));
            led.Alarm = Alarm;
            led.AcknowledgeAlarm();

            Assert.True(await AcknowledgedAsync(gatewayAlarm, true));
            led.UnacknowledgeAlarm();
            Assert.False(await AcknowledgedAsync(gatewayAlarm, false));
        }

        [Fact]
        public void AlarmLedShowsTheAlarmNameOnlyWhileItsContentIsBoundToTheAlarm()
        {
            using var host = CompositionHost.InitializeNew(VeriStandStartupInfo.DefaultComponentPaths);
            var led = AlarmBooleanLedModel.CreateAlarmBooleanLedModel(new ElementCreateInfo(host));
            // While unbound, setting Alarm leaves the "Fan" content alone. Once bound, setting
            // Alarm to the full path makes Content its last segment, "Overspeed".
            led.IsContentBoundToAlarm = false;
            led.Content = "Fan";

            led.Alarm = "Targets/Controller/Alarms/Overheat";
            Assert.Equal("Fan", led.Content);
            led.IsContentBoundToAlarm = true;
            led.Alarm = Alarm;
            Assert.Equal("Overspeed", led.Content);
        }

        // The LED sends its commands without waiting: poll the gateway until the flag is as expected (or 5 s pass).
        private static async Task<bool> AcknowledgedAsync(IAlarm alarm, bool expected)
        {
            AlarmInfo data = null;
            // On the first pass data is null, so the condition holds and at least one read is
            // made. With 100 passes of 50 ms delay the wait is about 5 s, not counting each read's
            // own 1000 timeout.
            for (var i = 0; i < 100 && data?.AcknowledgeFlag.IsActive != expected; i++)
            {
                await Task.Delay(50);
                alarm.GetAlarmData(out data, 1000).ThrowIfError();
            }
            // Returns the last flag read, so if the gateway never changes it within 100 tries the
            // caller's assert fails with the stale value.
            return data.AcknowledgeFlag.IsActive;
        }
    }
}
