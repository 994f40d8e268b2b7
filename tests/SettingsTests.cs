/*
 * Two test classes drive the editor host through its command line, working in the per-test folder
 * _folder. SettingsTests starts the editor on a project with a saved system definition and changes
 * the project settings, both directly and through the project document's commands. It then saves,
 * restarts on the same project file and reads the settings back, and it also checks the edit lock
 * of a converted target under operator mode. LoggingRunTests deploys a definition with one user
 * channel to the gateway, moves a logging configuration from Started to Stopped and polls for the
 * session state and the log file. Each test awaits VeriStandHelper.UpdatingSystemDefinitionTask
 * before it touches the project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.Shell;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.VeriStand.ProjectExplorer;
using NationalInstruments.VeriStand.Shell;
using VeriStandEditorHost;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

using static NationalInstruments.VeriStand.Tests.Editor;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Project settings, edit locks.
    /// </summary>
    public sealed class SettingsTests : TempFolderTests
    {
        /// <summary>
        /// Sets five project settings, switches the active system definition to a second file,
        /// saves, and starts a second editor on the same project file to see which settings come
        /// back.
        /// </summary>
        [Fact]
        public async Task ProjectSettingsAreKeptInTheProjectFileAndTheActiveSystemDefinitionCanBeSwitched()
        {
            // Both starts in this test use this one path, so the second start reads the project
            // file that the first one saves.
            var projectPath = Path.Combine(_folder, "P", "P.nivsprj");
            var host = await StartAsync("-nivsprj", projectPath, "-sysDef", SaveSystemDefinition("Engine"));
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            // Awaiting the helper's task lets the first load of Engine finish before any setting
            // is changed and before the switch to Brake begins.
            await helper.UpdatingSystemDefinitionTask;
            var project = host.GetActiveProject();
            project.SetGatewayAddress("127.0.0.1");
            project.SetDeploymentTimeout(5000);
            // A finite timeout of 5000 is set before the indefinite flag. The end of the test
            // shows that clearing the flag brings back 5000, so setting the flag leaves the stored
            // number unchanged.
            project.SetIndefiniteDeploymentTimeout();
            // Operation mode and version go through the Transact setters rather than the plain
            // setters above. All five values are compared on the reopened project.
            project.TransactSetOperationMode(ProjectOperationMode.Operator);
            project.TransactSetVersion(new Version(3, 1));
            var brake = SaveSystemDefinition("Brake");
            // The first switch changes the active definition from Engine to Brake.
            await helper.SetAndLoadActiveSystemDefinitionAsync(brake, project);
            // An action queued for the end of a load runs also when the load keeps the system definition it has.
            var ran = false;
            helper.AddSystemDefinitionCompleteAction(() => ran = true);
            // This second load of the same Brake path is the case the comment above describes: the
            // queued action must run even though the active definition stays the same.
            await helper.SetAndLoadActiveSystemDefinitionAsync(brake, project);
            Assert.True(ran);
            // The settings reach the second start only through this save of the project.
            await project.SaveAsync();

            // This second host opens the same project path. Only reopened is read from it, while
            // helper still belongs to the first host.
            var reopened = (await StartAsync("-nivsprj", projectPath)).GetActiveProject();

            Assert.Equal("127.0.0.1", helper.Gateway);
            // PathNameEquals compares the two as path names, so a difference in spelling alone
            // does not fail the check.
            Assert.True(LongPath.PathNameEquals(brake, helper.SystemDefinitionPath));
            Assert.NotNull(project.GetSystemDefinitionEnvoy(brake));
            Assert.Equal("127.0.0.1", reopened.GetGatewayAddress());
            Assert.True(reopened.IsIndefiniteDeploymentTimeout());
            Assert.Equal(ProjectOperationMode.Operator, reopened.GetOperationMode());
            Assert.Equal(new Version(3, 1), reopened.GetVersion());
            // Clearing the flag after reopening exposes the finite value stored beside it, which
            // is the 5000 set before the flag.
            reopened.ClearIndefiniteDeploymentTimeout();
            Assert.False(reopened.IsIndefiniteDeploymentTimeout());
            Assert.Equal(5000, reopened.GetDeploymentTimeout());
        }

        /// <summary>
        /// Builds the command tree of a project document and checks its shape. It then runs the
        /// gateway address and timeout commands and checks that both values survive a save and a
        /// restart.
        /// </summary>
        [Fact]
        public async Task ProjectDocumentOffersTheVersionAndDeploymentSettingsWhoseCommandsAreKeptInTheProject()
        {
            var projectPath = Path.Combine(_folder, "P", "P.nivsprj");
            var host = await StartAsync("-nivsprj", projectPath, "-sysDef", SaveSystemDefinition("Engine"));
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            var context = new CommandPresentationContext();

            // The context receives a single top entry, and that entry's children are the two
            // groups checked below.
            VeriStandProjectDocumentEditingSupport.CreateCommandContentForDocument(context, new ProjectDocument());

            var groups = Assert.Single(context.Entries).Children;
            Assert.Equal(new[] { ProjectCommands.VersionGroupCommand, DeploymentCommands.Group }, groups.Select(g => g.Command));
            // The version group holds 2 * CountOfVersionCommands + 1 children. For example, with a
            // count of 3 that makes 7, the last being the operation mode command.
            Assert.Equal(2 * ProjectCommands.CountOfVersionCommands + 1, groups[0].Children.Count);
            Assert.Equal("NI.ProjectCommands:Version", groups[0].Children[1].Command.UniqueId);
            Assert.Same(ProjectCommands.OperationModeCommand, groups[0].Children.Last().Command);
            // The deployment group starts with the address command, followed by a subgroup that
            // holds the indefinite timeout command and then the timeout value command.
            var (address, timeouts) = (groups[1].Children[0], groups[1].Children[1]);
            Assert.Equal((DeploymentCommands.GatewayAddress, DeploymentCommands.TimeoutSubgroup), (address.Command, timeouts.Command));
            Assert.Equal(new[] { DeploymentCommands.IndefiniteDeploymentTimeout, DeploymentCommands.DeploymentTimeout }, timeouts.Children.Select(c => c.Command));
            // Both command parameters carry the same DocumentEditSite on this host as a service
            // before any command runs.
            var site = new DocumentEditSite(host);
            var text = new TextCommandParameter();
            text.SetService(site);
            var value = new ValueCommandParameter();
            value.SetService(site);
            // CanExecute is checked while the text is still empty; the address is filled in only
            // afterwards.
            Assert.True(address.Command.CanExecute(text));
            text.Text = "127.0.0.1";
            address.Command.Execute(text);
            value.Value = 8000;
            // Children[1] of the subgroup is DeploymentCommands.DeploymentTimeout, as asserted
            // above, so it receives the value 8000.
            timeouts.Children[1].Command.Execute(value);
            await host.GetActiveProject().SaveAsync();

            var reopened = (await StartAsync("-nivsprj", projectPath)).GetActiveProject();

            Assert.Equal("127.0.0.1", reopened.GetGatewayAddress());
            Assert.Equal(8000, reopened.GetDeploymentTimeout());
            // Setting the timeout through the command leaves the indefinite flag off after the
            // reopen.
            Assert.False(reopened.IsIndefiniteDeploymentTimeout());
        }

        /// <summary>
        /// Converts the active system definition into envoys, finds the lock service of the single
        /// target, and checks what it reports after the project switches to operator mode.
        /// </summary>
        [Fact]
        public async Task SystemDefinitionIsLockedForEditingInOperatorModeAndSaysSoWhenTheModeChanges()
        {
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", SaveSystemDefinition("Engine"));
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            var project = host.GetActiveProject();
            var envoyManager = project.GetActiveSystemDefinitionEnvoyManager();
            // The target envoy and its lock service can be looked up only after ConvertAsync has
            // filled the envoy manager.
            await SystemDefinitionConverter.ConvertAsync(host.GetActiveSystemDefinition(), envoyManager);
            var target = envoyManager.FindTargetDefinitionEnvoys().Single();
            var locks = Assert.Single(target.EnvoyServices.OfType<SystemDefinitionEditingDocumentLockService>());
            var changed = new List<string>();
            // Collecting the names of changed properties lets the test check that the lock raised
            // a change for Permissions when the mode was set.
            locks.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            project.TransactSetOperationMode(ProjectOperationMode.Operator);

            // The licence stand-in refuses, so the editor is in operator mode whatever the project says.
            Assert.Equal(EnvoyPermissions.None, locks.Permissions);
            // The supported permissions stay Standard while the granted Permissions drop to None.
            Assert.Equal(EnvoyPermissions.Standard, locks.SupportedPermissions);
            Assert.Contains(nameof(locks.Permissions), changed);
        }

        /// <summary>
        /// Writes a definition called name with a target Controller on Windows to
        /// _folder/name.nivssdf and returns that path. The out value of the save is discarded.
        /// </summary>
        private string SaveSystemDefinition(string name)
        {
            var path = Path.Combine(_folder, name + ".nivssdf");
            new SysDef.SystemDefinition(name, "", "", "", "Controller", "Windows", path).SaveSystemDefinitionFile(out _);
            return path;
        }
    }

    /// <summary>
    /// Logging run: a logging configuration starts and stops its logging session on the gateway stand-in at localhost.
    /// </summary>
    // The gateway stand-in at localhost is one per process: run in ServicesTests' collection (see AlarmLedTests).
    [Collection("Test collection for NationalInstruments.VeriStand.Tests.ServicesTests")]
    public sealed class LoggingRunTests : TempFolderTests
    {
        /// <summary>
        /// This is the full path of the user channel Speed that the test adds to the target
        /// Controller, and it is the only channel that gets logged.
        /// </summary>
        private const string Channel = "Targets/Controller/User Channels/Speed";

        /// <summary>
        /// Disconnects the workspace on the local gateway before the base Dispose runs, so the next
        /// test in the shared collection does not find a system still connected.
        /// </summary>
        public override void Dispose()
        {
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            base.Dispose();
        }

        [Fact]
        public async Task LoggingConfigurationStartsAndStopsItsSessionOnTheGateway()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            // Adds the user channel Speed, with unit rpm and initial value 0, to the first target
            // so that it matches Channel.
            definition.Root.GetTargets().GetTargetList()[0].GetUserChannels().AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            definition.SaveSystemDefinitionFile(out _);
            // The -gateway argument points the editor at the same local gateway that the workspace
            // connects to below.
            var host = await Editor.StartAsync(new[] { "-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", path, "-gateway", "localhost" });
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            // Deploys the saved definition on the gateway and throws on an error before the
            // editor's run-time services connect.
            new Factory().GetIWorkspace2("localhost").ConnectToSystem(path, new DeployOptions { DeploySystemDefinition = true }).ThrowIfError();
            await host.ActiveRunTimeServiceProvider().ConnectAsync();
            var spec = LoggingSpecificationModel.Create(new ElementCreateInfo(host));
            // The specification is placed in a scratch source file before its configuration is
            // used.
            SourceFile.CreateScratchSourceFile(host).AddDefinition(spec);
            var config = spec.LoggingConfigurationModel;
            var channel = (SerializableChannelModel)SerializableChannelModel.CreateSerializableChannelModel(new ElementCreateInfo(host));
            channel.ChannelPath = Channel;
            config.Channels.Add(channel);
            // The base path ends in a separator, and the log file is expected at _folder/Run.tdms,
            // which is the base path joined with LogFileName.
            config.BaseLogFilePath = _folder + Path.DirectorySeparatorChar;
            config.LogFileName = "Run.tdms";

            // Setting LogState only requests the change, and SessionState follows it later, which
            // is why the test polls.
            config.LogState = LoggingConfigurationState.Started;
            Assert.True(await WaitAsync(() => config.SessionState == DataLoggingSessionState.Running));
            config.LogState = LoggingConfigurationState.Stopped;

            Assert.True(await WaitAsync(() => config.SessionState == DataLoggingSessionState.Stopped));
            // The file is checked only after the session reports Stopped.
            Assert.True(File.Exists(Path.Combine(_folder, "Run.tdms")));
        }

        // The model talks to the gateway without waiting: poll until the condition holds (or 5 s pass).
        private static async Task<bool> WaitAsync(Func<bool> condition)
        {
            // Checks up to 100 times at 50 ms intervals, about 5 s in total. The return value
            // comes from a fresh check, so a condition that turns true just after the last delay
            // still counts.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            return condition();
        }
    }
}
