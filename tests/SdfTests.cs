/*
 * Builds small system definition files in the temporary folder with the system definition API and
 * saves them. The first test loads one through a project's envoy. The other tests start the editor
 * on the file and wait for its update task before reading the active system definition. Channels
 * are then looked up again from that live copy, not reused from the object that wrote the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Opening a system definition: the project's system definition envoy converts it to one target definition per target.
    /// Editing its user channels and making aliases from them.
    /// </summary>
    public sealed class SdfTests : TempFolderTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a fresh host
        /// composed from these two assemblies; Dispose releases it before the base class cleanup.
        /// </summary>
        private readonly CompositionHost _host = CompositionHost.InitializeNew(new[] { typeof(VeriStandNamespaceSchema).Assembly, typeof(FileTypeManager).Assembly });

        public override void Dispose()
        {
            _host.Dispose();
            base.Dispose();
        }

        [Fact]
        public async Task OpeningASystemDefinitionConvertsEachTargetToATargetDefinition()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            // The file must exist on disk before the envoy is made, because the envoy is given
            // only its path.
            new SysDef.SystemDefinition("Engine", "", "", "2020.0.0", "Controller", "Linux_x64", path).SaveSystemDefinitionFile(out _);
            var project = Project.Create(_host, Path.Combine(_folder, "P.nivsprj"));

            var envoy = project.GetOrCreateSystemDefinitionEnvoy(path);
            // Awaiting the load runs the conversion. The returned handle is disposed at once
            // because nothing is read while holding it.
            using (await envoy.LoadAsync())
            {
            }

            // Single fails unless exactly one target definition envoy was produced, one for the
            // single target the file declares.
            var target = (TargetDefinition)envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().Single().ReferenceDefinition;
            Assert.Equal("Controller", target.TargetName);
        }

        [Fact]
        public async Task RenamingAUserChannelToTheNameOfAnotherGivesItAUniqueName()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            var channels = definition.Root.GetTargets().GetTargetList()[0].GetUserChannels();
            // Speed goes in first and Torque second, so Torque sits at index 1 of the list used
            // below.
            channels.AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            channels.AddUserChannel(new SysDef.UserChannel("Torque", "", "Nm", 0d), out _);
            definition.SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", path);
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            // channels is rebound to the editor's live copy, which is what the commands change.
            channels = host.GetActiveSystemDefinition().Root.GetTargets().GetTargetList()[0].GetUserChannels();
            var site = new DocumentEditSite(host);
            // The commands act on the edit site's selection: here, Torque's palette view model.
            site.SetSelection(new IViewModel[] { channels.GetUserChannelList()[1].BaseNodeType.CreatePaletteConfigurationViewModel(host) });
            var name = new TextCommandParameter();
            name.SetService(site);

            // CanExecute also fills Text with the selected channel's current name, as the next
            // assertion shows.
            Assert.True(UserChannelCommands.Name.CanExecute(name));
            Assert.Equal("Torque", name.Text);
            name.Text = "Speed";
            // Speed is already taken by the first channel, so the rename yields a unique name
            // instead of a duplicate.
            UserChannelCommands.Name.Execute(name);

            Assert.Equal(new[] { "Speed", "Speed 1" }, channels.GetUserChannelList().Select(c => c.Name));

            // A default value takes numbers split by a comma and a space, and shows them as it reads them whatever the culture.
            var defaultValue = new TextCommandParameter { Text = "1.5, 2" };
            defaultValue.SetService(site);
            UserChannelCommands.DefaultValue.Execute(defaultValue);
            // Under German culture the comma is the decimal separator, so this checks that reading
            // the stored value back does not depend on culture.
            using (Editor.UseCulture("de-DE"))
            {
                Assert.True(UserChannelCommands.DefaultValue.CanExecute(defaultValue));
            }
            Assert.Equal(new[] { 1.5, 2 }, ((NationalInstruments.VeriStand.SystemStorage.ChannelType)channels.GetUserChannelList()[1].BaseNodeType).DefaultValue);
            // CanExecute rewrote Text from the stored 1.5 and 2, separated only by a space, so the
            // shown form differs from the typed one.
            Assert.Equal("1.5 2", defaultValue.Text);
        }

        [Fact]
        public async Task AliasesFromASelectedChannelAndFolderLinkToEachChannel()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            var channels = definition.Root.GetTargets().GetTargetList()[0].GetUserChannels();
            var folder = new SysDef.UserChannelsFolder("Dyno", "");
            channels.AddUserChannelsFolder(folder, out _);
            folder.AddUserChannel(new SysDef.UserChannel("Torque", "", "Nm", 0d), out _);
            channels.AddUserChannel(new SysDef.UserChannel("Throttle", "", "%", 0d), out _);
            definition.SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", path);
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            var root = host.GetActiveSystemDefinition().Root;
            // The selection is the direct children of User Channels: the Dyno folder and Throttle,
            // not Torque itself.
            var selection = root.GetTargets().GetTargetList()[0].GetUserChannels().GetChildren();

            var valid = SystemDefinitionPaletteCommands.FilterSelectionForValidCreateAliasesFromSelection(selection).ToList();
            SystemDefinitionPaletteCommands.CreateAliasesFromSelectionTransacted(valid, root.GetAliases(), host);

            Assert.Equal(2, valid.Count);
            // The folder's alias keeps its folder level, Aliases/Dyno/Torque. Sorting the strings
            // makes the check independent of list order.
            Assert.Equal(
                new[] { "Aliases/Dyno/Torque->Targets/Controller/User Channels/Dyno/Torque", "Aliases/Throttle->Targets/Controller/User Channels/Throttle" },
                root.GetAliases().GetAliasesList(true).Select(a => a.NodePath + "->" + a.LinkedChannel?.NodePath).OrderBy(a => a));
        }

        [Fact]
        public async Task ASystemDefinitionChangedByAnotherProgramIsReloaded()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            definition.Root.GetTargets().GetTargetList()[0].GetUserChannels().AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            definition.SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", path);
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            await helper.UpdatingSystemDefinitionTask;

            // A second, independent object opens the path the editor reports, so the change below
            // comes from outside the editor.
            var other = new SysDef.SystemDefinition(helper.SystemDefinitionPath);
            var channels = other.Root.GetTargets().GetTargetList()[0].GetUserChannels();
            channels.GetUserChannelList()[0].BaseNodeType.RemoveNode(true);
            channels.AddUserChannel(new SysDef.UserChannel("Torque", "", "Nm", 0d), out _);
            other.SaveSystemDefinitionFile(out _);

            // A local function, so each call reads the editor's current active definition rather
            // than a snapshot.
            string[] Names() => host.GetActiveSystemDefinition().Root.GetTargets().GetTargetList()[0].GetUserChannels().GetUserChannelList().Select(c => c.Name).ToArray();
            await Editor.WaitUntilAsync(() => Names().Contains("Torque"));

            // Speed is gone as well, so the editor took the whole file rather than only adding the
            // new channel.
            Assert.Equal(new[] { "Torque" }, Names());
        }
    }
}
