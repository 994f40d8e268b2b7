/*
 * These tests build a system definition on disk in the test's temporary folder and fill its single
 * target with models, channels and devices. They then open it through a project, as the editor
 * does, and check the mapping-diagram nodes that result. Each test instance gets its own
 * composition host, system definition and target, and the host is disposed at the end. The target
 * must be filled before OpenAsync, which saves the file and then loads it. Other tests skip the
 * file and place a node on a new target definition over the same target, changing it inside
 * Transact.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemStorage;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The nodes of the mapping diagram: the simulation-model node and the device nodes built from a system
    /// definition.
    /// </summary>
    public sealed class NodesTests : TempFolderTests
    {
        /// <summary>
        /// One host is composed from the schema and shell assemblies and shared by every element
        /// the test creates, so it lives as long as the test instance.
        /// </summary>
        private readonly CompositionHost _host = CompositionHost.InitializeNew(new[] { typeof(VeriStandNamespaceSchema).Assembly, typeof(FileTypeManager).Assembly });
        private readonly SysDef.SystemDefinition _systemDefinition;
        private readonly SysDef.Target _target;

        public NodesTests()
        {
            // The file path lies inside the temporary folder, so saving in OpenAsync writes it
            // there.
            _systemDefinition = new SysDef.SystemDefinition("Sd", "", "", "2020.0.0", "Controller", "Linux_x64", Path.Combine(_folder, "Sd.nivssdf"));
            // A new system definition has exactly one target; Single throws if that ever changes.
            _target = _systemDefinition.Root.GetTargets().GetTargetList().Single();
        }

        public override void Dispose()
        {
            // The host is disposed before the base class cleanup runs.
            _host.Dispose();
            base.Dispose();
        }

        private string ModelFile(string name)
        {
            var path = Path.Combine(_folder, name);
            // The loads in these tests only need the file to exist; a path never written, such as
            // Missing.dll, is what makes a load fail.
            File.WriteAllText(path, "model");
            return path;
        }

        private SysDef.Model AddModel(string name, params SysDef.Channel[] inports)
        {
            // Traced through the first test, the -2 comes back as the node's ModelProcessor and
            // the 2 as its Decimation, with the model starting Paused.
            var model = new SysDef.Model(name, "", ModelFile(name + ".dll"), -2, 2, SysDef.ModelCommandState.Paused, true, false, false);
            // The model is attached to the target before its inports are added, so the ports land
            // in a section that already belongs to the system definition.
            _target.GetSimulationModels().GetModels().AddModel(model, out _);
            // The section API takes the underlying channel types, not the API wrappers;
            // DuplicateOp.Rename renames a port whose name is already taken instead of failing.
            var ports = inports.Select(p => (ChannelType)p.BaseNodeType).ToArray();
            ((SectionType)model.GetInportsSection().BaseNodeType).AddMultipleChannelType(ref ports, DuplicateOp.Rename);
            return model;
        }

        private SysDef.UserChannel AddUserChannel(string name)
        {
            var channel = new SysDef.UserChannel(name, "", "", 0);
            _target.GetUserChannels().AddUserChannel(channel, out _);
            return channel;
        }

        /// <summary>Opens the saved system definition in a project, as the editor does, and returns the converted diagram.</summary>
        private async Task<TargetDefinition> OpenAsync()
        {
            // Saving must succeed before the project can load the file; on failure the error text
            // becomes the assertion message.
            Assert.True(_systemDefinition.SaveSystemDefinitionFile(out var error), error);
            var envoy = Project.Create(_host, Path.Combine(_folder, "P.nivsprj")).GetOrCreateSystemDefinitionEnvoy(_systemDefinition.DocumentType.DocumentFilePath);
            // The load handle is released as soon as loading finishes; only the referenced target
            // definition is needed afterwards.
            using (await envoy.LoadAsync())
            {
            }
            // The saved definition has one target, so exactly one target-definition envoy is
            // expected.
            return (TargetDefinition)envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().Single().ReferenceDefinition;
        }

        /// <summary>
        /// Single holds because every caller adds exactly one model before opening.
        /// </summary>
        private async Task<SimulationModel> OpenModelAsync() => (await OpenAsync()).RootDiagram.Nodes.OfType<SimulationModel>().Single();

        /// <summary>A new simulation-model node, without a model, on a new target definition over the system definition.</summary>
        private SimulationModel PlaceSimulationModel()
        {
            var definition = TargetDefinition.Create(new ElementCreateInfo(_host));
            // Setting Target points the new diagram at the shared target, so models the node loads
            // are added to _target, where the tests read them back.
            definition.Target = _target;
            var node = SimulationModel.Create(new ElementCreateInfo(_host));
            Transact(definition, () => definition.RootDiagram.AddContent(node));
            return node;
        }

        private static void Transact(Element element, Action change)
        {
            // Every change runs in a committed user transaction; the undo test relies on this to
            // take back an import as one step.
            using (var transaction = element.TransactionManager.BeginTransaction("change", TransactionPurpose.User))
            {
                change();
                transaction.Commit();
            }
        }

        // A model of the system definition becomes a simulation-model node with the model's settings, and its
        // mapped inport becomes an input terminal on the node's left side.
        [Fact]
        public async Task ModelOfTheSystemDefinitionBecomesASimulationModelNode()
        {
            var speed = AddUserChannel("Speed");
            var inport = new SysDef.Inport("In", "", "");
            AddModel("Engine", inport);
            // Mapping the inport to the user channel is what makes its terminal Connected; without
            // it the terminal would still exist but be unconnected.
            inport.DataSource = speed;

            var node = await OpenModelAsync();

            Assert.Equal(("Engine", 2, SysDef.ModelCommandState.Paused, -2), (node.Name, node.Decimation, node.InitialState, node.ModelProcessor));
            Assert.Equal(Path.Combine(_folder, "Engine.dll"), node.Path);
            var terminal = Assert.Single(node.MappingTerminals);
            // An X hotspot of 0 puts the input terminal on the node's left edge.
            Assert.Equal((Direction.Input, 0f), (terminal.Direction, terminal.Hotspot.X));
            Assert.True(terminal.Connected);
        }

        // Loading a file into a new node adds a model named after the file (unique among the models); a file
        // that cannot be loaded adds nothing and leaves the error on the node.
        [Fact]
        public async Task LoadingAModelFileAddsAModelNamedAfterTheFile()
        {
            // An existing model called Engine forces the loaded Engine.dll to get a different,
            // unique name.
            AddModel("Engine");
            var node = PlaceSimulationModel();
            // The second node sits on its own new target definition over the same target, so its
            // failed load can be checked on its own.
            var missing = PlaceSimulationModel();

            await node.TransactLoadModelAsync(ModelFile("Engine.dll"));
            await missing.TransactLoadModelAsync(Path.Combine(_folder, "Missing.dll"));

            var models = _target.GetSimulationModels().GetModels().GetModels();
            // The new model is appended after the existing one, so models[1] below is the model
            // that the node now holds.
            Assert.Equal(new[] { "Engine", node.Name }, models.Select(m => m.Name));
            Assert.NotEqual("Engine", node.Name);
            Assert.Same(models[1].BaseNodeType, node.Model.BaseNodeType);
            // A successful load leaves LastLoadError as an empty string, not null.
            Assert.Equal((string.Empty, Path.Combine(_folder, "Engine.dll")), (node.LastLoadError, node.Path));
            Assert.Null(missing.Model);
            Assert.Contains("Missing.dll", missing.LastLoadError);
            // Messages appear only after ReportMessages runs; it turns LastLoadError into an error
            // message.
            missing.ReportMessages();
            Assert.Contains(missing.GetMessages(), m => m.Severity == MessageSeverity.Error && m.Text == missing.LastLoadError);
        }

        // Replacing the file of a loaded model reloads the same model from the new file; a replacement that
        // fails keeps the model and its file.
        [Fact]
        public async Task ReplacingTheModelFileReloadsTheSameModel()
        {
            AddModel("Engine");
            var node = await OpenModelAsync();
            var model = node.Model;

            // Engine2.dll is written first, so this load succeeds and repoints the existing model
            // rather than adding another.
            await node.TransactLoadModelAsync(ModelFile("Engine2.dll"));
            Assert.Equal(Path.Combine(_folder, "Engine2.dll"), model.DLLPath.Path);
            Assert.Equal(string.Empty, node.LastLoadError);

            // This file was never written, so the load fails and both the model and its
            // Engine2.dll path stay as they were.
            await node.TransactLoadModelAsync(Path.Combine(_folder, "Missing.dll"));
            Assert.Same(model.BaseNodeType, node.Model.BaseNodeType);
            Assert.Equal(Path.Combine(_folder, "Engine2.dll"), model.DLLPath.Path);
            Assert.NotEmpty(node.LastLoadError);
        }

        // Decimation and processor limits, their flow into the model, the rate and the automatic decimation.
        [Fact]
        public async Task DecimationAndProcessorFollowTheirLimitsAndReachTheModel()
        {
            AddModel("Engine");
            // The target rate is set before opening so the node's Rate and automatic decimation
            // are computed from 1000.
            _target.BaseNodeType.SetDoubleProperty("Engine Rate", 1000);
            var node = await OpenModelAsync();
            var model = node.Model;

            // The setters reject a decimation of 0 and a processor of -1 with ArgumentException
            // before any transaction is needed.
            Assert.Throws<ArgumentException>(() => node.Decimation = 0);
            Assert.Throws<ArgumentException>(() => node.ModelProcessor = -1);
            Transact(node, () => { node.Decimation = 4; node.ModelProcessor = 3; });
            Assert.Equal((4, 3), (model.Decimation, model.Processor));
            // The rate is the target rate divided by the decimation: 1000 / 4 = 250.
            Assert.Equal(250.0, node.Rate);

            // With the model's base rate left unset, no automatic decimation is offered.
            Assert.False(node.TryGetAutoSelectDecimationValue(out _));
            model.BaseRate = 10000;
            // A base rate of 10000 against the target rate of 1000 gives 10000 / 1000 = 10.
            Assert.True(node.TryGetAutoSelectDecimationValue(out var decimation));
            Assert.Equal(10, decimation);
            model.BaseRate = 100;
            // A base rate of 100, below the target rate, still gives 1, the lowest decimation the
            // setter accepts.
            Assert.True(node.TryGetAutoSelectDecimationValue(out decimation));
            Assert.Equal(1, decimation);
        }

        // Imported parameters join the model's parameters; undo takes them out again and redo brings them back.
        [Fact]
        public async Task ImportedParametersAreUndoneAndRedone()
        {
            AddModel("Engine");
            var node = await OpenModelAsync();
            var model = node.Model;
            var parameters = new[] { new SysDef.ModelParameter("Gain", "", 2), new SysDef.ModelParameter("Offset", "", 1) };

            // Both parameters are imported in one transaction, so one Undo removes both and one
            // Redo restores both.
            Transact(node, () => node.ImportParameters(parameters));
            Assert.Equal(new[] { "Gain", "Offset" }, model.GetParametersSection().GetParameters(false).Select(p => p.Name));

            node.TransactionManager.Undo();
            Assert.Empty(model.GetParametersSection().GetParameters(false));
            node.TransactionManager.Redo();
            Assert.Equal(2, model.GetParametersSection().GetParameters(false).Length);
        }

        // Switching a model to array ports reloads it without segmentation; an array port fed by a scalar
        // channel is reported as a dimension mismatch.
        [Fact]
        public async Task ArrayPortsReloadTheModelAndReportScalarSources()
        {
            var speed = AddUserChannel("Speed");
            // This inport is given three rows on the next line, which makes it an array port.
            var inport = new SysDef.Inport("Table", "", "");
            ((ChannelType)inport.BaseNodeType).RowDim = 3;
            AddModel("Engine", inport);
            inport.DataSource = speed;
            var definition = await OpenAsync();
            var node = definition.RootDiagram.Nodes.OfType<SimulationModel>().Single();

            // Passing false turns segmentation off, which the next two asserts check on both the
            // node and its model.
            await node.TransactChangeVectorPortSpecificationAsync(false);

            Assert.False(node.SegmentVectors);
            Assert.False(node.Model.SegmentVectors);
            // Wire messages exist only after the checker reports them; the Speed user channel is
            // scalar while the Table port has three rows.
            new WireChecker(definition).ReportMessages();
            Assert.Contains(definition.RootDiagram.Wires.Single().GetMessages(), m => m.Text == "The source and destination channels have different dimensions.");
        }

        // Each device section of the system definition becomes its kind of node on the diagram.
        [Fact]
        public async Task DeviceSectionsBecomeTheirKindOfNode()
        {
            var speed = AddUserChannel("Speed");
            var chassis = new SysDef.Chassis("Chassis", "");
            _target.GetHardware().AddChassis(chassis, out _);
            chassis.GetDAQ().AddDevice(new SysDef.DAQDevice("Dev1", ""), out _);
            // The reflective memory is added through the chassis's data-sharing section, the API's
            // section type rather than a wrapper method.
            var memory = new[] { (SectionType)new SysDef.ReflectiveMemory("RM", "").BaseNodeType };
            ((SectionType)chassis.GetDataSharing().BaseNodeType).AddMultipleSectionType(ref memory, DuplicateOp.Rename);
            // The FPGA device is added from a path that is never written; its node is still named
            // Fpga after the file.
            chassis.GetFPGA().AddFPGADevice(Path.Combine(_folder, "Fpga.fpgaconfig"), out _);
            _target.GetCustomDevices().AddCustomDevice(new SysDef.CustomDevice("Scope", "", "5B6F8B2C-0000-0000-0000-000000000001"), out _);
            var rack = new SysDef.SLSCChassis("Rack", "");
            _target.GetHardware().GetSLSC().AddSLSCChassis(rack, out _);
            // The SLSC module sits two levels below the rack, under an intermediate Modules
            // section; neither the rack nor Modules gets a node of its own, but the module does.
            var modules = new[] { (SectionType)new SysDef.Section("Modules", "").BaseNodeType };
            ((SectionType)rack.BaseNodeType).AddMultipleSectionType(ref modules, DuplicateOp.Rename);
            var module = new[] { (SectionType)new SysDef.SLSCModuleCustomDevice("Module", "", "5B6F8B2C-0000-0000-0000-000000000002").BaseNodeType };
            modules[0].AddMultipleSectionType(ref module, DuplicateOp.Rename);
            // One alarm and one alias make those sections non-empty, so each gets a node; the next
            // test shows what happens when they stay empty.
            _target.GetAlarms().AddAlarm(new SysDef.Alarm("High", ""), out _);
            _systemDefinition.Root.GetAliases().AddAlias(new SysDef.Alias("Fast", "", speed.NodePath), out _);

            // ToDictionary throws on a repeated node name, so this also proves that names are
            // unique.
            var nodes = (await OpenAsync()).RootDiagram.Nodes.OfType<MappingDiagramNode>().ToDictionary(n => n.Name);

            // Ordinal sorting compares character codes, so SLSC sorts before Scope ('L' before
            // 'c') and System Channels follows Scope.
            Assert.Equal(
                new[] { "Alarms:AlarmsMappingNode", "Aliases:AliasMappingNode", "Dev1:BasicMappingDiagramNode", "Fpga:FPGADevice", "Module:SlscModuleCustomDevice", "RM:BasicMappingDiagramNode",
                        "SLSC:SlscMappingNode", "Scope:CustomDevice", "System Channels:BasicMappingDiagramNode", "User Channels:UserChannelsMappingNode" },
                nodes.Values.Select(n => n.Name + ":" + n.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
            // Nodes that share the BasicMappingDiagramNode type are told apart by the suffix of
            // SpecificKind.
            Assert.EndsWith(":DAQDevice", nodes["Dev1"].SpecificKind);
            Assert.EndsWith(":ReflectiveMemoryMappingNode", nodes["RM"].SpecificKind);
            Assert.EndsWith(":SystemChannelsMappingNode", nodes["System Channels"].SpecificKind);
        }

        // An alarms section without alarms and an SLSC section without chassis get no node.
        [Fact]
        public async Task EmptyAlarmsAndSlscSectionsGetNoNode()
        {
            // These calls only fetch or create the sections and add nothing to them.
            _target.GetAlarms();
            _target.GetHardware().GetSLSC();

            var nodes = (await OpenAsync()).RootDiagram.Nodes.OfType<MappingDiagramNode>();

            Assert.DoesNotContain(nodes, n => n is AlarmsMappingNode || n is SlscMappingNode);
        }

        // An alias whose linked channel is deleted from the system definition is reported on the alias node.
        [Fact]
        public async Task AliasNodeReportsAnAliasWhoseChannelIsGone()
        {
            var speed = AddUserChannel("Speed");
            _systemDefinition.Root.GetAliases().AddAlias(new SysDef.Alias("Fast", "", speed.NodePath), out _);
            var definition = await OpenAsync();
            var aliases = definition.RootDiagram.Nodes.OfType<AliasMappingNode>().Single();

            aliases.ReportMessages();
            Assert.Empty(aliases.GetMessages());

            // The channel is removed through the loaded target, the same one the alias node
            // checks.
            definition.Target.GetUserChannels().GetUserChannelList().Single().BaseNodeType.RemoveNode();
            // Messages are reported again because the earlier report saw the channel still
            // present.
            aliases.ReportMessages();
            Assert.Equal("The channel linked to the alias Fast does not exist.", Assert.Single(aliases.GetMessages(), m => m.Severity == MessageSeverity.Error).Text);
        }

        // Every device node, the orphaned terminal node and the simulation-model node included, reopens from the diagram file as its own kind.
        [Theory]
        [InlineData(typeof(BasicMappingDiagramNode))]
        [InlineData(typeof(CustomDevice))]
        [InlineData(typeof(FPGADevice))]
        [InlineData(typeof(SlscMappingNode))]
        [InlineData(typeof(AliasMappingNode))]
        [InlineData(typeof(AlarmsMappingNode))]
        [InlineData(typeof(UserChannelsMappingNode))]
        [InlineData(typeof(OrphanedTerminalNode))]
        [InlineData(typeof(SimulationModel))]
        public void MappingNodesReopenAsTheirOwnKind(Type nodeType)
        {
            // Every listed type is expected to have a static Create taking IElementCreateInfo; it
            // is invoked with a null instance.
            var create = nodeType.GetMethod("Create", new[] { typeof(IElementCreateInfo) });
            var node = (MappingDiagramNode)create.Invoke(null, new object[] { new ElementCreateInfo(_host) });
            node.Name = "Saved";

            // The node is written to its serialized form and parsed back with the same host, as
            // when a diagram file is reopened.
            var reopened = ElementSerializer.Parse(ElementSerializer.Generate(node), _host);

            Assert.IsType(nodeType, reopened);
            Assert.Equal("Saved", ((MappingDiagramNode)reopened).Name);
        }
    }
}
