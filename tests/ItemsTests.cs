/*
 * Tests start an editor host on P/P.nivsprj inside the per-test temporary folder, add or create
 * files there, and then check each resulting envoy's project item info. They check its type, its
 * rename, delete and duplicate flags, its context menu commands, its drag and drop answers, and
 * what a rename does to files on disk. Every test reaches the item through ItemOf. The system
 * definition tests first save a .nivssdf with SaveSystemDefinition and pass it with -sysDef. One
 * test sets NIMessageBox.UserAnswer so that a confirmation prompt is answered before a rename goes
 * ahead.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

using static NationalInstruments.VeriStand.Tests.Editor;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// System definition item (rename, drag/drop, menu), other project items (calibration, classic VI, legacy
    /// project, TDMS, screen, logging specification, project rename), new sequence/profile files join the project.
    /// </summary>
    public sealed class ItemsTests : TempFolderTests
    {
        /// <summary>
        /// The typeGuid written into the hand-made legacy project for the node that names the
        /// project file; the rename test later finds that same node again by it.
        /// </summary>
        private const string ProjectSectionGuid = "53735ba2-ebbf-4751-b2f2-531478d45887";

        /// <summary>
        /// Most added files go beside the project in P, while SaveSystemDefinition puts .nivssdf
        /// files one level up, in the temporary folder itself.
        /// </summary>
        private string ProjectPath => Path.Combine(_folder, "P", "P.nivsprj");

        /// <summary>
        /// Single() fails the calling test when the envoy exposes no IProjectItemInfo service or
        /// more than one.
        /// </summary>
        private static IProjectItemInfo ItemOf(Envoy envoy) => envoy.QueryService<IProjectItemInfo>().Single();

        [Fact]
        public async Task NewSequenceAndStimulusProfileAreAddedToTheProject()
        {
            var host = await StartAsync("-nivsprj", ProjectPath);
            var sequence = Path.Combine(_folder, "P", "Ramp.nivsseq");
            var profile = Path.Combine(_folder, "P", "Test.nivsstimprof");

            VeriStandCommands.CreateRealTimeSequence(host, sequence);
            VeriStandCommands.CreateStimulusProfile(host, profile);

            var project = host.GetActiveProject();
            // Assert.Equal compares in order, so the sequence's envoy must be enumerated before
            // the profile's in EnvoysInSourceFile.
            var items = project.EnvoysInSourceFile.Where(e => e.GetFilePath() == sequence || e.GetFilePath() == profile).Select(e => ItemOf(e).GetType().Name);
            Assert.Equal(new[] { "SequenceProjectItemInfo", "StimulusProfileProjectItemInfo" }, items);
        }

        [Fact]
        public async Task AddedFilesGetTheRulesOfTheirProjectItems()
        {
            var host = await StartAsync("-nivsprj", ProjectPath);
            var documents = host.GetSharedExportedValue<IDocumentManager>();
            // Local helper that adds a file under P through the document manager and returns its
            // item info; the test writes none of these files before adding them.
            IProjectItemInfo Add(string name) => ItemOf(documents.AddDocument(Path.Combine(_folder, "P", name)));

            var calibration = Add("Sensors.nivscf");
            // Comparing one tuple means a mismatch shows the display name and all three flags at
            // once.
            Assert.Equal(("Calibration", false, false, false), (calibration.DisplayName, calibration.CanRename, calibration.CanDelete, calibration.CanDuplicate));
            Assert.True(Add("Old.nivsproj").Hidden);
            Assert.False(Add("Log.tdms").CanDuplicate);
            Assert.False(Add("Tool.vi").CanDuplicate);
        }

        [Fact]
        public async Task RunOnDeployMakesTheClassicVIAServiceAndBack()
        {
            var host = await StartAsync("-nivsprj", ProjectPath);
            var project = host.GetActiveProject();
            var vi = host.GetSharedExportedValue<IDocumentManager>().AddDocument(Path.Combine(_folder, "P", "Tool.vi"));
            var menu = (IProjectItemProvideContextMenuItems)ItemOf(vi);
            // The command is looked up again on every call, so each assertion sees its current
            // label; Single fails if the toggle is missing or appears twice.
            ICommandEx Toggle() => menu.GetContextMenuItems(null).Single(c => c.UniqueId == "NI.VeriStandCommands:ToggleService");
            var parameter = new CommandParameter();
            parameter.SetService(new DocumentEditSite(host));

            Assert.Equal("Run on Deploy", Toggle().LabelTitle);
            // The first Execute registers the VI as the project's only classic VI service and
            // flips the label; the second removes it again.
            Toggle().Execute(parameter);
            Assert.Equal(new[] { vi }, project.GetClassicVIServices());
            Assert.Equal("Disable running on Deploy", Toggle().LabelTitle);
            Toggle().Execute(parameter);
            Assert.Empty(project.GetClassicVIServices());
        }

        [Fact]
        public async Task ScreenCanBeRenamedOnlyInEditMode()
        {
            var host = await StartAsync("-nivsprj", ProjectPath);
            var screen = host.GetSharedExportedValue<IDocumentManager>().AddDocument(Path.Combine(_folder, "P", "Main.nivsscr"));
            var item = Assert.IsType<ScreenProjectItemInfoService>(ItemOf(screen));
            var editOperate = host.GetSharedExportedValue<EditOperateHelper>();

            // EditMode is shared host state, and CanRename is read after each change, so the item
            // answers from the current mode rather than from a value fixed when it was created.
            editOperate.EditMode = false;
            Assert.False(item.CanRename);
            editOperate.EditMode = true;
            Assert.True(item.CanRename);
        }

        [Fact]
        public async Task RenamedLoggingSpecificationIsMarkedDirty()
        {
            var host = await StartAsync("-nivsprj", ProjectPath);
            var path = Path.Combine(_folder, "P", "Log.nivslspec");
            // The file is created empty before it is added, and the test later checks that it
            // exists under its new name.
            File.WriteAllText(path, "");
            var specification = host.GetSharedExportedValue<IDocumentManager>().AddDocument(path);
            var item = Assert.IsType<LoggingSpecificationProjectItemInfoService>(ItemOf(specification));

            // The rename keeps the extension and the folder, so "Renamed" becomes
            // P/Renamed.nivslspec.
            await item.RenameAsync(null, "Renamed");

            Assert.Equal(Path.Combine(_folder, "P", "Renamed.nivslspec"), specification.GetFilePath());
            Assert.True(File.Exists(specification.GetFilePath()));
            // After the rename, the envoy's transaction manager reports the document dirty.
            Assert.True(specification.TransactionManager.DefaultDirtyState);
            Assert.False(item.SupportsRenameRefactoring);
        }

        [Fact]
        public async Task RenamingTheProjectRenamesItsLegacyProjectAndTheProjectPathInIt()
        {
            // Engine.nivssdf is saved in the folder root, not in P, which is why P holds exactly
            // two files after the rename.
            var host = await StartAsync("-nivsprj", ProjectPath, "-sysDef", SaveSystemDefinition("Engine"));
            var project = host.GetActiveProject();
            var legacy = Path.Combine(_folder, "P", "P.nivsproj");
            // The project file is named twice, in the node's name attribute and in its relative
            // Path property, and both are expected to follow the rename.
            File.WriteAllText(legacy, $"<SystemStorage><Node typeGuid=\"root\"><Node typeGuid=\"{ProjectSectionGuid}\" name=\"P.nivsprj\">"
                + "<Property name=\"Path\" type=\"DependentFile\" fileType=\"Relative\">P.nivsprj</Property></Node></Node></SystemStorage>");
            host.GetSharedExportedValue<IDocumentManager>().AddDocument(legacy);
            await project.SaveAsync();

            // Renaming the item of the project's root envoy renames both files; OrderBy makes the
            // check independent of the directory listing order.
            await ItemOf(project.EnvoyManagerRootEnvoy).RenameAsync(null, "Renamed");

            Assert.Equal(new[] { "Renamed.nivsprj", "Renamed.nivsproj" }, Directory.GetFiles(Path.Combine(_folder, "P")).Select(Path.GetFileName).OrderBy(n => n));
            // Single fails unless exactly one node carries ProjectSectionGuid; its name attribute
            // and the text of its first Property element must both hold the new file name.
            var section = XDocument.Load(Path.Combine(_folder, "P", "Renamed.nivsproj")).Descendants("Node").Single(n => (string)n.Attribute("typeGuid") == ProjectSectionGuid);
            Assert.Equal(("Renamed.nivsprj", "Renamed.nivsprj"), ((string)section.Attribute("name"), (string)section.Element("Property")));
        }

        [Fact]
        public async Task ActiveSystemDefinitionIsRenamedOnlyWhenTheUserConfirmsAndOffersNoRenameWithoutTheEditLicence()
        {
            var engine = SaveSystemDefinition("Engine");
            var (helper, project) = await StartWithActiveSystemDefinitionAsync(engine);
            var envoy = project.GetSystemDefinitionEnvoy(engine);
            var item = ItemOf(envoy);
            // While this system definition is active, its item reports neither CanRename nor
            // CanDuplicate.
            Assert.False(item.CanRename || item.CanDuplicate);

            // With no message box answer set, this rename leaves the file under its old name.
            await item.RenameAsync(null, "Motor");
            Assert.True(File.Exists(engine));

            // Answering OK to the message box lets the second, identical call go through.
            NIMessageBox.UserAnswer.Value = NIMessageBoxResult.OK;
            await item.RenameAsync(null, "Motor");

            // The renamed file sits beside the old one in the folder root, and the project file
            // text and the helper's active path both follow it.
            var motor = Path.Combine(_folder, "Motor.nivssdf");
            Assert.Equal(motor, envoy.GetFilePath());
            Assert.True(File.Exists(motor) && !File.Exists(engine));
            Assert.Contains("Motor.nivssdf", File.ReadAllText(ProjectPath));
            Assert.Equal(motor, helper.SystemDefinitionPath);
        }

        [Fact]
        public async Task SystemDefinitionItemIsNotDraggedAndOffersMakeActiveOnlyWhileInactive()
        {
            var engine = SaveSystemDefinition("Engine");
            var (helper, project) = await StartWithActiveSystemDefinitionAsync(engine);
            // Making Brake active leaves Engine's item inactive, the state this test checks.
            await helper.SetAndLoadActiveSystemDefinitionAsync(SaveSystemDefinition("Brake"), project);
            var item = ItemOf(project.GetSystemDefinitionEnvoy(engine));

            var dragDrop = (IProjectDragDropSupport)item;
            Assert.False(dragDrop.CanDrag());
            // Asked about a drop, the item throws NotSupportedException rather than answering
            // false.
            Assert.Throws<NotSupportedException>(() => dragDrop.CanBeDropped(null, null, false));
            var menu = ((IProjectItemProvideContextMenuItems)item).GetContextMenuItems(null).ToList();
            // While the item is inactive, the menu has exactly these two entries in this order, so
            // index 1 below is Make Active.
            Assert.Equal(new[] { "Configure in System Explorer", "Make Active" }, menu.Select(c => c.LabelTitle));

            // The switch completes in the background, so the test awaits
            // UpdatingSystemDefinitionTask before reading the active path.
            menu[1].Execute(null);
            await helper.UpdatingSystemDefinitionTask;
            Assert.Equal(engine, helper.SystemDefinitionPath);
            // Once Engine is active again, its menu no longer offers Make Active.
            Assert.DoesNotContain(((IProjectItemProvideContextMenuItems)item).GetContextMenuItems(null), c => c.LabelTitle == "Make Active");
        }

        /// <summary>
        /// Starts the host with the given system definition and waits until the helper has loaded
        /// it, so callers see a settled SystemDefinitionPath.
        /// </summary>
        private async Task<(VeriStandHelper Helper, Project Project)> StartWithActiveSystemDefinitionAsync(string path)
        {
            var host = await StartAsync("-nivsprj", ProjectPath, "-sysDef", path);
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            return (host.GetSharedExportedValue<VeriStandHelper>(), host.GetActiveProject());
        }

        private string SaveSystemDefinition(string name)
        {
            var path = Path.Combine(_folder, name + ".nivssdf");
            // The three middle strings are left empty, the single target is named Controller on
            // Windows, and the save's out result is discarded.
            new SysDef.SystemDefinition(name, "", "", "", "Controller", "Windows", path).SaveSystemDefinitionFile(out _);
            return path;
        }
    }
}
