/*
 * Starts the editor on a project whose system definition maps user channel A/Speed to B/Speed, and
 * checks what is kept in that definition file. It checks diagram layout, deploying a reopened
 * project, and terminals whose channels another program deletes. Tests use a localhost gateway:
 * each new instance first closes legacy gateway projects, and Dispose disconnects from localhost.
 * The local StartAsync waits for the system definition to finish loading before returning, so
 * Target can read the active target definition.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The mapping diagram is saved in its system definition and read back from it: its layout, a reopened project that
    /// deploys without a save prompt, and the terminals of channels that another program removed.
    /// </summary>
    [Collection("Test collection for NationalInstruments.VeriStand.Tests.ServicesTests")]
    public sealed class SavedDiagramTests : TempFolderTests
    {
        /// <summary>
        /// The project file lives in a P subfolder of the temp folder; reopening uses the same
        /// path.
        /// </summary>
        private string ProjectPath => Path.Combine(_folder, "P", "P.nivsprj");

        public SavedDiagramTests()
        {
            // xUnit builds a new instance per test, so this runs before every test.
            Editor.CloseLegacyProjectsOfTheGateway();
        }

        public override void Dispose()
        {
            // Disconnects the localhost workspace before the base cleanup, so one test's gateway
            // connection does not carry into the next.
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            base.Dispose();
        }

        [Fact]
        public async Task AMovedNodeKeepsItsPlaceWhenTheProjectIsReopenedAndTheSystemDefinitionIsNotDirty()
        {
            var host = await StartNewProjectAsync();
            var node = Target(host).RootDiagram.Nodes.OfType<UserChannelsMappingNode>().Single();
            // A user-purpose transaction, so the move counts as an edit and the save below writes
            // it.
            using (var transaction = node.TransactionManager.BeginTransaction("move", TransactionPurpose.User))
            {
                node.Left = 777;
                transaction.Commit();
            }
            // Saves every open document, including the system definition that holds the diagram
            // layout.
            await host.GetSharedExportedValue<IDocumentManager>().SaveAllAsync(true);

            // A second editor start on the same project, without -sysDef, so the diagram must come
            // from the saved file.
            var reopened = await StartAsync("-nivsprj", ProjectPath);

            Assert.Equal(777, Target(reopened).RootDiagram.Nodes.OfType<UserChannelsMappingNode>().Single().Left);
            // Reading the saved layout back must not mark the system definition dirty, which would
            // prompt for a save.
            Assert.False(reopened.GetActiveProject().GetActiveSystemDefinitionEnvoy().IsDirty());
        }

        [Fact]
        public async Task DeployOnTheCommandLineOfAReopenedProjectConnects()
        {
            await StartNewProjectAsync();

            // The reopened project is started with -deploy on its command line.
            var reopened = await StartAsync("-nivsprj", ProjectPath, "-deploy");
            // Connecting is asynchronous; waits for it before the final assertion.
            await Editor.WaitUntilAsync(reopened.IsConnectedToRunningGateway);

            Assert.True(reopened.IsConnectedToRunningGateway());
        }

        [Fact]
        public async Task AMappedChannelThatAnotherProgramRemovesStaysOnTheDiagramAsABrokenTerminal()
        {
            var host = await StartNewProjectAsync();
            var before = Target(host);
            var path = host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath;

            // Opens the same file through the System Definition API, outside the editor, acting as
            // another program.
            var other = new SysDef.SystemDefinition(path);
            // Folder A has one child, Speed, and that node is removed; the mapping to B/Speed
            // stays in the editor's diagram.
            other.Root.GetTargets().GetTargetList()[0].GetUserChannels().GetChildren().Single(c => c.Name == "A").GetChildren().Single().BaseNodeType.RemoveNode(true);
            other.SaveSystemDefinitionFile(out _);
            // The editor reloads the changed file and builds a new target definition, so the check
            // waits until Target returns a different object.
            await Editor.WaitUntilAsync(() => Target(host) != before);

            var target = Target(host);
            var terminals = target.RootDiagram.Nodes.OfType<UserChannelsMappingNode>().Single().MappingTerminals.ToList();
            // A.Speed stays as a removed-content terminal and B.Speed stays intact, in that order.
            Assert.Equal(new[] { ("A.Speed", true), ("B.Speed", false) }, terminals.Select(t => (t.Name, t.IsRemovedContent)));
            // A target document initialized to the target's envoy and set as the active document
            // of an edit site, so the command sees the broken terminal.
            var document = (TargetDefinitionDocument)new TargetDefinitionDocumentType { Host = host }.CreateDocument(target.ReferencingEnvoy);
            document.InitializeToEnvoy(target.ReferencingEnvoy);
            var parameter = new CommandParameter();
            parameter.SetService(new DocumentEditSite(host) { ActiveDocument = document });
            Assert.True(VeriStandCommands.RemoveAllBrokenTerminalsCommand.CanExecute(parameter));
        }

        /// <summary>
        /// Single fails if the active system definition has no target envoy or more than one.
        /// </summary>
        private static TargetDefinition Target(ICompositionHost host) =>
            (TargetDefinition)host.GetActiveProject().GetActiveSystemDefinitionEnvoyManager().FindTargetDefinitionEnvoys().Single().ReferenceDefinition;

        // A new project on a system definition whose user channel A/Speed is mapped to B/Speed.
        private Task<ICompositionHost> StartNewProjectAsync()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            var userChannels = definition.Root.GetTargets().GetTargetList()[0].GetUserChannels();
            // Makes folders A and B, each holding a Speed channel in rpm with initial value 0.
            foreach (var name in new[] { "A", "B" })
            {
                var folder = new SysDef.UserChannelsFolder(name, "");
                userChannels.AddUserChannelsFolder(folder, out _);
                folder.AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            }
            // Maps A/Speed to B/Speed, using full node paths under the target's user channels
            // folder.
            Assert.True(definition.Root.AddChannelMappings(new[] { userChannels.NodePath + "/A/Speed" }, new[] { userChannels.NodePath + "/B/Speed" }, out _));
            definition.SaveSystemDefinitionFile(out _);
            // Starts with this project, this definition and the localhost gateway; callers await
            // the returned task.
            return StartAsync("-nivsprj", ProjectPath, "-sysDef", path, "-gateway", "localhost");
        }

        private static async Task<ICompositionHost> StartAsync(params string[] arguments)
        {
            // Returns only after the system definition has loaded, so callers can read the diagram
            // at once.
            var host = await Editor.StartAsync(arguments);
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            return host;
        }
    }
}
