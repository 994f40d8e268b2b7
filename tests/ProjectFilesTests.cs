/*
 * Checks how a composition host built from the VeriStand schema and file-type assemblies handles
 * project files: finding file types by extension, upgrading old XML, merging and converting system
 * definitions, and watching files on disk. Most tests take exports straight from that host. The
 * association test and the last test start the full editor through Editor.StartAsync instead.
 * Files go into the inherited _folder, so each test writes its own system definitions, legacy
 * projects and model files. xUnit makes a new instance per test, so each test gets its own host,
 * disposed before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.FeatureToggles;
using NationalInstruments.Restricted.DataTypes;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Project files: file types, upgrades, content converters, merging, file watching,
    /// toggles, association, exception texts, legacy paths.
    /// </summary>
    public sealed class ProjectFilesTests : TempFolderTests
    {
        /// <summary>
        /// One host per test instance, composed from the schema assembly and the file-type
        /// assembly. Schema lookups, toggles, blacklist and file types all resolve through it.
        /// </summary>
        private readonly CompositionHost _host = CompositionHost.InitializeNew(new[] { typeof(VeriStandNamespaceSchema).Assembly, typeof(FileTypeManager).Assembly });

        /// <summary>
        /// Disposes the host before the base cleanup, so nothing composed here outlives the test.
        /// </summary>
        public override void Dispose()
        {
            _host.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Single throws if no exported schema, or more than one, has the given namespace. A test
        /// therefore fails loudly on a missing or duplicated schema.
        /// </summary>
        private NamespaceSchema Schema(string namespaceName) =>
            _host.GetExports<NamespaceSchema>().Select(e => e.Value).Single(s => s.NamespaceName == namespaceName);

        [Fact]
        public void FileTypesAreFoundByExtensionAndAddExternalFileEnvoys()
        {
            // The container form exposes each IFileType export together with its metadata
            // dictionary, which is what the extension and key checks read.
            var exports = _host.NotPreferredGetCompositionContainer().GetExports<IFileType, IDictionary<string, object>>().ToList();
            var keys = new Dictionary<string, string>
            {
                [".tdms"] = "TDMS", [".nivsseq"] = "Real-Time Sequence", [".nivsstimprof"] = "Stimulus Profile", [".nivscf"] = "Calibration",
                [".nivsproj"] = "LegacyProject", [".vi"] = "LabVIEW.Classic.VI", [".nivsscreen"] = "Workspace", [".nivsscr"] = "Screen",
            };
            foreach (var pair in keys)
            {
                // Single also checks that exactly one file type claims each extension.
                var export = exports.Single(e => (string)e.Metadata["FileExtension"] == pair.Key);
                Assert.Equal(pair.Value, export.Metadata["FileTypeKey"]);
            }

            // Resolves the TDMS file type by its key rather than by extension, then checks that
            // its concrete type is the TDMS one.
            var tdms = _host.GetSharedExportedValue<IFileTypeManager>().GetFileType(new BindingKeyword("TDMS"));
            Assert.Equal("TDMSFileType", tdms.GetType().Name);
            // A bare Content parent hosted on the test host receives the envoy, so the assertion
            // can look it up in parent.Components.
            var parent = new Content { Host = _host };
            // The path only names a file, which the test never writes; what is checked is the
            // envoy's model type and its place under the parent.
            var envoy = tdms.AddEnvoyForFile(parent, EnvoyCreateInfo.CreateForFile(new BindingKeyword("TDMS"), Path.Combine(_folder, "log.tdms")));
            Assert.Equal(ExternalFile.ModelDefinitionTypeKeyword, envoy.ModelDefinitionType);
            Assert.Contains(envoy, parent.Components);
        }

        [Fact]
        public void VeriStandSchemaRenamesOnlySlscMappingNodesOfOldFiles()
        {
            const string ns = VeriStandNamespaceSchema.ParsableNamespaceName;
            var root = new XElement(XName.Get("Diagram", ns),
                new XElement(XName.Get("BasicMappingDiagramNode", ns), new XAttribute("Name", "SLSC")),
                new XElement(XName.Get("BasicMappingDiagramNode", ns), new XAttribute("Name", "DAQ")));
            var schema = Schema(ns);

            // A copy is upgraded from the schema's current version and must report no change
            // (false). The original root is then upgraded from 8.0.0f0 and must report a change.
            // Root is passed by ref, so the upgrade may hand back a replaced element.
            var current = new XElement(root);
            Assert.False(schema.Upgrade(ref current, schema.Version));
            Assert.True(schema.Upgrade(ref root, VersionExtensions.Parse("8.0.0f0")));

            // Only the node named "SLSC" is renamed; the "DAQ" node keeps BasicMappingDiagramNode,
            // and element order is preserved.
            Assert.Equal(new[] { "SlscMappingNode", "BasicMappingDiagramNode" }, root.Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void ScreenSchemaUpgradesAnOldActionButton()
        {
            const string ns = "http://www.ni.com/Controls.VeriStand.Design";
            var root = new XElement(XName.Get("Screen", ns),
                new XElement(XName.Get("ActionButton", ns), new XAttribute("ActionType", "[ActionType]Bat"), new XAttribute("Latch", "True")));

            // The upgrade from 4.5.0f0 turns the plain ActionButton into a VeriStandActionButton.
            // It rewrites the ActionType value to "[int]2" and drops the Latch attribute.
            Assert.True(Schema(ns).Upgrade(ref root, VersionExtensions.Parse("4.5.0f0")));

            var button = root.Elements().Single();
            Assert.Equal("VeriStandActionButton", button.Name.LocalName);
            Assert.Equal("[int]2", (string)button.Attribute("ActionType"));
            Assert.Null(button.Attribute("Latch"));
        }

        [Fact]
        public void OldFilesUpgradeWithInvariantNumbersAndElementsWithoutAttributes()
        {
            const string ns = "http://www.ni.com/Controls.VeriStand.Design", lv = "http://www.ni.com/Controls.LabVIEW.Design";
            var screen = new XElement(XName.Get("Screen", ns),
                new XElement(XName.Get("ChannelChart", ns), new XAttribute("Id", "c"), new XAttribute("Left", "[float]10.5"), new XAttribute("Width", "[float]50"),
                    new XAttribute("Top", "[float]0"), new XAttribute("Height", "[float]100")),
                new XElement(XName.Get("ChannelButton", ns)),
                new XElement(XName.Get("PlotRenderer", ns)));
            var diagram = new XElement(XName.Get("Screen", VeriStandNamespaceSchema.ParsableNamespaceName),
                new XElement(XName.Get("Graph", lv), new XAttribute("Id", "g"), new XAttribute("Left", "[float]10.5"), new XAttribute("Width", "[float]300.25"), new XAttribute("Top", "[float]0")),
                new XElement(XName.Get("GraphTools", lv), new XAttribute("Graph", "[UIModel]g")));

            // On a machine whose culture writes a decimal comma.
            using (Editor.UseCulture("de-DE"))
            {
                // Both upgrades run while de-DE is the current culture. If the float attributes
                // were parsed or written with that culture, "10.5" and the sums below would come
                // out wrong.
                Assert.True(Schema(ns).Upgrade(ref screen, VersionExtensions.Parse("4.0.0d29")));
                // The LabVIEW Graph and its GraphTools, linked by "[UIModel]g", are upgraded under
                // the VeriStand schema from 8.0.0f0.
                Assert.True(Schema(VeriStandNamespaceSchema.ParsableNamespaceName).Upgrade(ref diagram, VersionExtensions.Parse("8.0.0f0")));
            }

            // The chart gains a HmiChartScaleLegend descendant whose Left, 60.5, equals the
            // chart's Left plus Width (10.5 + 50), written with a decimal point.
            Assert.Equal("[float]60.5", (string)screen.Descendants().Single(e => e.Name.LocalName == "HmiChartScaleLegend").Attribute("Left"));
            // The GraphTools become CompositeGraphTools with Left "[float]124.75", also written
            // with a decimal point despite the German culture.
            Assert.Equal("[float]124.75", (string)diagram.Descendants().Single(e => e.Name.LocalName == "CompositeGraphTools").Attribute("Left"));
        }

        [Fact]
        public void MergeAddsTheMissingChannelsOfTheSecondSystemDefinition()
        {
            // The three paths keep the two inputs and the merge result as separate files in the
            // temp folder.
            string basePath = Path.Combine(_folder, "Base.nivssdf"), additionPath = Path.Combine(_folder, "Addition.nivssdf"), mergedPath = Path.Combine(_folder, "Merged.nivssdf");
            var first = new SystemDefinition("Base", "", "", "1.0", "Controller", "Linux_x64", basePath);
            // Base holds channel A only; the addition below holds A and B, so A is the overlap and
            // B is the one missing from the base.
            first.Root.GetTargets().GetTargetList()[0].GetUserChannels().AddUserChannel(new UserChannel("A", "", "", 0), out _);
            Assert.True(first.SaveSystemDefinitionFile(out _));
            var second = new SystemDefinition("Addition", "", "", "1.0", "Controller", "Linux_x64", additionPath);
            var channels = second.Root.GetTargets().GetTargetList()[0].GetUserChannels();
            channels.AddUserChannel(new UserChannel("A", "", "", 0), out _);
            channels.AddUserChannel(new UserChannel("B", "", "", 0), out _);
            Assert.True(second.SaveSystemDefinitionFile(out _));

            // Merges the addition into the base and writes the result to mergedPath, passing the
            // default value of the conflict-mode enum.
            var result = VeriStandInterop.MergeProjects(basePath, additionPath, mergedPath, default(MergeProjectConflictMode));

            Assert.True(result.Success);
            var merged = new SystemDefinition(mergedPath);
            var target = Assert.Single(merged.Root.GetTargets().GetTargetList());
            // The merged file still has one target, and A appears once, not twice, followed by B
            // from the second definition.
            Assert.Equal(new[] { "A", "B" }, target.GetUserChannels().GetUserChannelList().Select(c => c.Name));
        }

        [Fact]
        public void FeatureTogglesAreExportedAndFollowTheirReadiness()
        {
            // Picks the VeriStand provider out of all FeatureTogglesProvider exports; Single fails
            // if it is absent or exported twice.
            var provider = _host.GetExports<FeatureTogglesProvider>().Select(e => e.Value).OfType<VeriStandFeatureToggles>().Single();

            // Pins the number of toggles the provider lists, so adding or removing a toggle must
            // update this count.
            Assert.Equal(16, provider.FeatureToggles.Count());
            Assert.True(VeriStandFeatureToggles.IsNextGenSystemDefinitionEnabled);
            Assert.False(VeriStandFeatureToggles.IsSimulationModelUndoEnabled);
        }

        [Fact]
        public async Task ApplicationInitializerRegistersTheProjectFileAssociationAtStart()
        {
            // Starting the editor runs its application initializer, which fills the static
            // FileAssociationRegister this test reads.
            await Editor.StartAsync();

            // The project key's command line must pass the opened file as a quoted argument to
            // -openProject.
            Assert.Contains("-openProject \"%1\"", FileAssociationRegister.Associations["VeriStand.Project"]);
        }

        [Fact]
        public void ExceptionTextsAndHiddenFiles()
        {
            var provider = new VeriStandExceptionMessageProvider();
            // The provider returns the message text of VeriStand and data-conversion exceptions,
            // and null for any other exception type.
            Assert.Equal("gateway", provider.GetMessage(new VeriStandException(1u, "gateway")));
            Assert.Equal("convert", provider.GetMessage(new ConvertDataException("convert")));
            Assert.Null(provider.GetMessage(new InvalidOperationException("other")));

            var blacklist = _host.GetSharedExportedValue<IFilesAndFoldersBlacklist>();
            // Project file listings must skip the project cache and TDMS index files, in this
            // order.
            Assert.Equal(new[] { ".nivsprjcache", ".tdms_index" }, blacklist.BlacklistedFilesAndFolders);
        }

        [Fact]
        public void LegacyProjectConversionFindsItsSystemDefinition()
        {
            var legacyPath = Path.Combine(_folder, "Old.nivsproj");
            // The converted project sits beside the legacy one, with .nivsproj replaced by
            // .nivsprj.
            Assert.Equal(Path.Combine(_folder, "Old.nivsprj"), VeriStandProjectConverter.GetConvertedProjectPath(legacyPath));

            // The legacy project references its system definition through a node with this type
            // GUID, whose Path property is relative: Defs/Named.nivssdf.
            File.WriteAllText(legacyPath, "<SystemStorage><Node typeGuid=\"root\"><Node typeGuid=\"3a41ca74-36ec-4aff-9219-9d05c8f91208\">"
                + "<Property name=\"Path\" type=\"DependentFile\" fileType=\"Relative\">Defs/Named.nivssdf</Property></Node></Node></SystemStorage>");
            // Neither the referenced file nor a same-named one exists yet, so the lookup returns
            // an empty string.
            Assert.Equal(string.Empty, VeriStandProjectConverter.GetSystemDefinitionPath(legacyPath));

            var sameNamed = Path.Combine(_folder, "Old.nivssdf");
            File.WriteAllText(sameNamed, "<SystemStorage/>");
            // With only Old.nivssdf beside the project, the lookup falls back to that same-named
            // system definition.
            Assert.Equal(sameNamed, VeriStandProjectConverter.GetSystemDefinitionPath(legacyPath));

            var named = Path.Combine(_folder, "Defs", "Named.nivssdf");
            Directory.CreateDirectory(Path.GetDirectoryName(named));
            File.WriteAllText(named, "<SystemStorage/>");
            // Once the referenced Defs/Named.nivssdf exists, it wins over the same-named file,
            // which is still on disk.
            Assert.Equal(named, VeriStandProjectConverter.GetSystemDefinitionPath(legacyPath));
        }

        [Fact]
        public void ContentConverterPicksTheMappingNodeTypePerSystemDefinitionNode()
        {
            // Takes the plug-in converter from all content converters on the host; the mapping
            // content it creates is built on that host.
            var converter = _host.GetExports<ISystemDefinitionContentConverter>().Select(e => e.Value).OfType<PluginSystemDefinitionConverter>().Single();
            var target = new SystemDefinition("Sdf", "", "", "1.0", "Controller", "Linux_x64", Path.Combine(_folder, "Sdf.nivssdf")).Root.GetTargets().GetTargetList()[0];
            Content Convert(BaseNode node) => converter.CreateMappingContent(node, target, new ElementCreateInfo(_host));

            // Each system-definition node gets its own mapping node type. User channels give a
            // UserChannelsMappingNode; system channels give the basic diagram node.
            Assert.IsType<UserChannelsMappingNode>(Convert(target.GetUserChannels()));
            Assert.IsType<BasicMappingDiagramNode>(Convert(target.GetSystemChannels()));
            // SLSC hardware and an alarms folder with no alarms produce no mapping content at all.
            Assert.Null(Convert(target.GetHardware().GetSLSC()));
            Assert.Null(Convert(target.GetAlarms()));
            target.GetAlarms().AddAlarm(new Alarm("Overheat", ""), out _);
            // The same alarms folder produces an AlarmsMappingNode as soon as it holds one alarm.
            Assert.IsType<AlarmsMappingNode>(Convert(target.GetAlarms()));
        }

        [Fact]
        public async Task FileWatcherKeepsTheMD5OfAWatchedFileAndReportsChanges()
        {
            // A fresh project on the test host provides the shared file watcher service through
            // its root envoy.
            var project = Project.Create(_host, Path.Combine(_folder, "Watch.nivsprj"));
            var watcher = project.EnvoyManagerRootEnvoy.QueryService<ProjectSharedFileWatcherService>().Single();
            var path = Path.Combine(_folder, "Model.so");
            // For a path with no file, the watcher answers with the "FILE NOT FOUND" text instead
            // of a digest.
            Assert.Equal("FILE NOT FOUND", await watcher.GetMD5OfFileOnDiskAsync(path));

            // RunContinuationsAsynchronously keeps the test's await from resuming inline on the
            // watcher's notification thread.
            var changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            watcher.AddListener(path, (sender, e) => changed.TrySetResult(true));
            File.WriteAllText(path, "abc");
            // Waits up to 15 seconds; Assert.Same fails if the delay finishes first, meaning no
            // change was reported.
            Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(15000)));

            // The expected value is the lowercase hex MD5 of the "abc" just written.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", await watcher.GetMD5OfFileOnDiskAsync(path));
            // Reading the digest also stores it in the project's user settings: exactly one
            // MD5CacheSetting, holding the same digest.
            var cache = Assert.Single(project.GetUserSettingsManager().GetUserSettings("MD5CacheSetting").OfType<MD5CacheSetting>());
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", cache.MD5);
        }

        // The editor opens a system definition with a simulation model; changing the model file gives the node its
        // "Simulation Model File" message.
        [Fact]
        public async Task ChangingTheModelFileOfTheSystemDefinitionGivesTheSimulationModelFileMessage()
        {
            var modelPath = Path.Combine(_folder, "Engine.so");
            File.WriteAllText(modelPath, "v1");
            var sdf = Path.Combine(_folder, "Engine.nivssdf");
            // A Windows-target definition whose simulation model points at Engine.so, saved before
            // the editor opens it.
            var definition = new SystemDefinition("Engine", "", "", "", "Controller", "Windows", sdf);
            definition.Root.GetTargets().GetTargetList()[0].GetSimulationModels().GetModels().AddModel(new Model("Engine", "", modelPath, -2, 1, 0, true, false, false), out _);
            definition.SaveSystemDefinitionFile(out _);
            // The project file is placed in a P subfolder, and the saved definition is passed as
            // the system definition to load.
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", sdf);
            // The definition loads in the background; the target and its diagram nodes are read
            // only after this task completes.
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            var target = (TargetDefinition)host.GetActiveProject().GetActiveSystemDefinitionEnvoyManager().FindTargetDefinitionEnvoys().Single().ReferenceDefinition;
            var node = target.RootDiagram.Nodes.OfType<SimulationModel>().Single();
            // The node's watch on the model file starts in the background: change the file once it is watched.
            var watcher = host.GetActiveProject().EnvoyManagerRootEnvoy.QueryService<ProjectSharedFileWatcherService>().Single();
            // Polls until the watcher counts at least one subscriber for the model path. Writing
            // earlier could change the file before anyone listens.
            await Editor.WaitUntilAsync(() => watcher.GetPathReferencesForTesting().TryGetValue(modelPath, out var subscribers) && subscribers > 0);
            // Reads the digest while the file still holds "v1", before the write below changes it.
            await watcher.GetMD5OfFileOnDiskAsync(modelPath);

            File.WriteAllText(modelPath, "v2");

            // Polls at most 100 times, 50 ms apart (about 5 seconds), and stops as soon as the
            // node has any message.
            for (var i = 0; i < 100 && !node.GetMessages().Any(); i++)
            {
                await Task.Delay(50);
            }
            // Single also requires that the change produced exactly one message on the node.
            Assert.Equal("Simulation Model File", node.GetMessages().Single().Category);
        }
    }
}
