/*
 * Deploys a system definition to the gateway at localhost, then checks connect, disconnect,
 * undeploy, the licence refusal, new file creation and the target list through a started editor
 * host. The private StartAsync writes a system definition for the given operating system and
 * starts the editor on project P with -sysDef and -gateway localhost. It then waits until the host
 * has loaded that definition. Dispose disconnects from the gateway before the folder is deleted.
 * The collection attribute puts these tests in one xUnit collection with the services tests, so
 * they never run alongside them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using VeriStandEditorHost;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// New real-time sequence / stimulus profile, deploy and connect, manage targets, against the gateway
    /// stand-in at localhost.
    /// </summary>
    [Collection("Test collection for NationalInstruments.VeriStand.Tests.ServicesTests")]
    public sealed class DeployTests : TempFolderTests
    {
        public override void Dispose()
        {
            // This runs after every test, passed or failed, so no deployment from one test is left
            // on the gateway for the next.
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            base.Dispose();
        }

        [Fact]
        public async Task DeployConnectsDisconnectAndUndeployLeaveTheGateway()
        {
            var host = await StartAsync("Windows");

            // The deploy goes straight through the client API Factory, and ThrowIfError turns a
            // failed deploy into an exception. The editor then only connects to the system already
            // running on the gateway.
            new Factory().GetIWorkspace2("localhost").ConnectToSystem(host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath, new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            await ProjectCommands.GatewayConnectAsync(host);
            Assert.True(host.IsConnectedToRunningGateway());
            await host.GatewayDisconnectAsync();
            Assert.False(host.IsConnectedToRunningGateway());
            // Connecting again after a disconnect must work, and undeploying must leave the host
            // disconnected as well.
            await ProjectCommands.GatewayConnectAsync(host);
            Assert.True(host.IsConnectedToRunningGateway());
            await VeriStandInterop.UndeployAsync(host);
            Assert.False(host.IsConnectedToRunningGateway());
        }

        [Fact]
        public async Task DeployToARealTimeTargetIsRefusedWithoutTheLicence()
        {
            // With Linux_x64 as the target's operating system, deploying needs the licence this
            // host lacks.
            var host = await StartAsync("Linux_x64");

            // True means deploy was refused; the not-licensed text is then found in
            // NIMessageBox.Messages.
            Assert.True(await VeriStandCommands.ShowErrorIfNotLicensedForDeployAsync(host));
            Assert.Contains(NIMessageBox.Messages, m => m.Contains(LocalizedStrings.VeriStandCommands_DeployCommand_NotLicensed_Message));
        }

        [Fact]
        public async Task NewSequenceAndStimulusProfileFilesAreSaved()
        {
            var host = await StartAsync("Windows");
            var sequence = Path.Combine(_folder, "P", "Ramp.nivsseq");
            var profile = Path.Combine(_folder, "P", "Test.nivsstimprof");

            // Both commands write their files themselves; the test only checks that the files
            // exist.
            VeriStandCommands.CreateRealTimeSequence(host, sequence);
            VeriStandCommands.CreateStimulusProfile(host, profile);

            Assert.True(File.Exists(sequence) && File.Exists(profile));
        }

        [Fact]
        public async Task ManageTargetsListsTheTargetsWithTheirGatewayState()
        {
            var host = await StartAsync("Windows");
            new Factory().GetIWorkspace2("localhost").ConnectToSystem(host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath, new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            await ProjectCommands.GatewayConnectAsync(host);

            // Single asserts the one target, Controller, from the system definition written in
            // StartAsync.
            var target = TargetViewModel.CreateTargets(host).Single();
            // Refreshes the target from the connected gateway; the test requires only a state
            // other than Disconnected.
            await target.UpdateFromGatewayAsync();

            Assert.Equal("Controller", target.Name);
            Assert.NotEqual(TargetState.Disconnected, target.State);
        }

        private async Task<ICompositionHost> StartAsync(string operatingSystem)
        {
            var sdf = Path.Combine(_folder, "Engine.nivssdf");
            new SysDef.SystemDefinition("Engine", "", "", "", "Controller", operatingSystem, sdf).SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync(new[] { "-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", sdf, "-gateway", "localhost" });
            // The host loads the system definition in the background, so this wait keeps the tests
            // from deploying or reading before it is ready.
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            return host;
        }
    }
}
