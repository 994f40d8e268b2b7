using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The mapping diagram document of a system definition, the terminals of its nodes, the channel mappings
    /// the mapping table lists and the focus selection a diagram keeps.
    /// </summary>
    public sealed class DiagramTests : TempFolderTests
    {
        /// <summary>
        /// Only these two assemblies are composed; the editor is not started.
        /// </summary>
        private readonly CompositionHost _host = CompositionHost.InitializeNew(new[] { typeof(VeriStandNamespaceSchema).Assembly, typeof(FileTypeManager).Assembly });

        public override void Dispose()
        {
            _host.Dispose();
            base.Dispose();
        }

        // A system definition with user channel folders A and B (Speed, Torque and AOnly / BOnly), A's Speed and Torque
        // mapped to B's, opened as its target's document in an edit site; the diagram shows one user channels node.
        private async Task<(DocumentEditSite Site, UserChannelsMappingNode Node)> OpenTargetDocumentAsync()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var systemDefinition = new SysDef.SystemDefinition("Engine", "", "", "2020.0.0", "Controller", "Linux_x64", path);
            var userChannels = systemDefinition.Root.GetTargets().GetTargetList().Single().GetUserChannels();
            foreach (var name in new[] { "A", "B" })
            {
                var folder = new SysDef.UserChannelsFolder(name, "");
                userChannels.AddUserChannelsFolder(folder, out _);
                // Each folder gets three channels, so there are six in all; AOnly and BOnly stay
                // unmapped.
                Array.ForEach(new[] { "Speed", "Torque", name + "Only" }, channel => folder.AddUserChannel(new SysDef.UserChannel(channel, "", "", 0), out _));
            }
            var (a, b) = (userChannels.NodePath + "/A/", userChannels.NodePath + "/B/");
            // Maps A.Speed to B.Speed and A.Torque to B.Torque.
            Assert.True(systemDefinition.Root.AddChannelMappings(new[] { a + "Speed", a + "Torque" }, new[] { b + "Speed", b + "Torque" }, out _));
            systemDefinition.SaveSystemDefinitionFile(out _);

            var envoy = Project.Create(_host, Path.Combine(_folder, "P.nivsprj")).GetOrCreateSystemDefinitionEnvoy(path);
            // Only the load is needed; the returned handle is disposed at once.
            using (await envoy.LoadAsync())
            {
            }
            var targetEnvoy = envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().Single();
            var document = (TargetDefinitionDocument)new TargetDefinitionDocumentType { Host = _host }.CreateDocument(targetEnvoy);
            // The document is created for the envoy and then initialized to it, in that order.
            document.InitializeToEnvoy(targetEnvoy);
            // The site holds the document as active, and the commands reach it through the
            // parameter's service.
            return (new DocumentEditSite(_host) { ActiveDocument = document }, document.Definition.RootDiagram.Nodes.OfType<UserChannelsMappingNode>().Single());
        }

        private static CommandParameter On(DocumentEditSite site)
        {
            // A checkable parameter, so that CanExecute can report IsChecked; every call gets a
            // new one.
            var parameter = new CheckableCommandParameter();
            parameter.SetService(site);
            return parameter;
        }

        // Shows every terminal, then bundles the two wires of the node into a cable; returns its source's bundle terminal.
        private static MappingDiagramNodeTerminal ShowAllAndBundle(DocumentEditSite site, MappingDiagramNode node)
        {
            VeriStandCommands.ShowTerminalsCommand.Execute(On(site));
            using (var transaction = node.TransactionManager.BeginTransaction("bundle", TransactionPurpose.User))
            {
                // The node's two wires become one cable.
                node.OwningDiagram.Wires.ToList().Bundle();
                transaction.Commit();
            }
            return node.MappingTerminals.First(t => t.IsBundle);
        }

        private static string[] TerminalNames(MappingDiagramNode node) => node.MappingTerminals.Select(t => t.Name).ToArray();

        // With nothing selected, "show terminals" shows every channel of every node of the open target document,
        // and "hide unused terminals" (offered only once a terminal is unused) hides the unwired ones again.
        [Fact]
        public async Task ShowAndHideUnusedTerminalsActOnEveryNodeOfTheTargetDocument()
        {
            var (site, node) = await OpenTargetDocumentAsync();
            var system = node.OwningDiagram.Nodes.OfType<BasicMappingDiagramNode>().Single(n => n.Name == "System Channels");
            // At first only the wired terminals show, in this order.
            var mapped = new[] { "A.Speed", "B.Speed", "A.Torque", "B.Torque" };
            Assert.Equal(mapped, TerminalNames(node));
            // Not offered while every terminal is wired.
            Assert.False(VeriStandCommands.MinimizeNodesCommand.CanExecute(On(site)));

            VeriStandCommands.ShowTerminalsCommand.Execute(On(site));

            // The unmapped channels are added after the mapped ones.
            Assert.Equal(mapped.Concat(new[] { "A.AOnly", "B.BOnly" }), TerminalNames(node));
            Assert.Contains("Absolute Time", TerminalNames(system));
            Assert.True(VeriStandCommands.MinimizeNodesCommand.CanExecute(On(site)));

            VeriStandCommands.MinimizeNodesCommand.Execute(On(site));

            Assert.Equal(mapped, TerminalNames(node));
            // Nothing on the system channels node is wired, so all of its terminals go.
            Assert.Empty(system.MappingTerminals);
        }

        // With a node selected, the terminal commands act on it alone; a layout strategy moves its terminals to
        // their side, and switching one terminal's side leaves the strategy undefined.
        [Fact]
        public async Task TerminalCommandsActOnTheSelectedNodeAndItsLayoutStrategy()
        {
            var (site, node) = await OpenTargetDocumentAsync();
            var system = node.OwningDiagram.Nodes.OfType<BasicMappingDiagramNode>().Single(n => n.Name == "System Channels");
            // With the node selected, the commands leave the system channels node alone.
            site.SetSelection(new[] { new MappingDiagramNodeViewModel(node) });
            var toRight = MappingDiagramNodeViewModel.MoveInputsAndOutputsToRightSideMenuCommand;

            VeriStandCommands.ShowTerminalsCommand.Execute(On(site));
            var parameter = On(site);
            // CanExecute writes IsChecked into the parameter; it stays unchecked until the
            // strategy is set.
            toRight.CanExecute(parameter);
            Assert.False(((CheckableCommandParameter)parameter).IsChecked);
            toRight.Execute(On(site));

            // Six terminals: three channels in each of the two folders.
            Assert.Equal(6, node.MappingTerminals.Count());
            Assert.Empty(system.MappingTerminals);
            Assert.Equal(TerminalLayoutStrategy.InputsAndOutputsOnRight, node.TerminalLayoutStrategy);
            // X equals the node's width, which is its right edge.
            Assert.All(node.MappingTerminals, t => Assert.Equal(node.Width, t.Hotspot.X));
            toRight.CanExecute(parameter);
            Assert.True(((CheckableCommandParameter)parameter).IsChecked);

            var terminal = node.MappingTerminals.Last();
            VeriStandCommands.SwitchTerminalSideCommand.Execute(new CommandParameter(terminal));
            // The switched terminal moves to the left edge, X 0.
            Assert.Equal(0, terminal.Hotspot.X);
            Assert.Equal(TerminalLayoutStrategy.Undefined, node.TerminalLayoutStrategy);
        }

        // Showing terminals stops at the number asked for and tells the user so.
        [Fact]
        public async Task ShowTerminalsStopsAtTheLimitAndSaysSo()
        {
            var (_, node) = await OpenTargetDocumentAsync();
            var system = node.OwningDiagram.Nodes.OfType<BasicMappingDiagramNode>().Single(n => n.Name == "System Channels");

            using (var transaction = system.TransactionManager.BeginTransaction("show", TransactionPurpose.User))
            {
                // Asks for 2 terminals out of many, so the node stops there and shows the message.
                system.ShowTerminals(2);
                transaction.Commit();
            }

            Assert.Equal(2, system.MappingTerminals.Count());
            Assert.Contains("Showing the first 2 terminals. Expand the node manually to show more.", NIMessageBox.Messages);
        }

        // Only an unwired terminal can be hidden; hiding a wired one leaves it in place.
        [Fact]
        public async Task OnlyUnwiredTerminalsCanBeHidden()
        {
            var (site, node) = await OpenTargetDocumentAsync();
            VeriStandCommands.ShowTerminalsCommand.Execute(On(site));
            // This is A.Speed, which is wired.
            var wired = node.MappingTerminals.First();
            // This is B.BOnly, which is unwired.
            var unwired = node.MappingTerminals.Last();

            Assert.False(VeriStandCommands.HideTerminalCommand.CanExecute(new CommandParameter(wired)));
            Assert.True(VeriStandCommands.HideTerminalCommand.CanExecute(new CommandParameter(unwired)));
            VeriStandCommands.HideTerminalCommand.Execute(new CommandParameter(unwired));
            // Hiding the wired terminal directly leaves it in place.
            VeriStandCommands.HideTerminal(wired);

            // Only B.BOnly is gone.
            Assert.Equal(new[] { "A.Speed", "B.Speed", "A.Torque", "B.Torque", "A.AOnly" }, TerminalNames(node));
        }

        // A bundle terminal takes any non-empty name; renaming a channel terminal renames its channel in the
        // system definition, and the terminal takes the channel's new name.
        [Fact]
        public async Task RenamingABundleNamesTheTerminalAndRenamingAChannelTerminalRenamesTheChannel()
        {
            var (site, node) = await OpenTargetDocumentAsync();
            var bundle = ShowAllAndBundle(site, node);
            var channel = node.MappingTerminals.Single(t => t.Name == "A.AOnly");

            Assert.True(VeriStandCommands.RenameTerminal(bundle, "Pair"));
            // An empty name is refused and the name stays "Pair".
            Assert.False(VeriStandCommands.RenameTerminal(bundle, ""));
            Assert.Equal("Pair", bundle.Name);

            // The rename gives the channel "Rpm", and the terminal keeps its folder prefix:
            // "A.Rpm".
            Assert.True(VeriStandCommands.RenameTerminal(channel, "Rpm"));
            Assert.Equal("Rpm", channel.BaseNodes.Single().Name);
            Assert.Equal("A.Rpm", channel.Name);
        }

        // Only a bundle terminal expands; expanding a wired one unbundles its cable into a wire per mapping.
        [Fact]
        public async Task ExpandingAWiredBundleTerminalUnbundlesItsCable()
        {
            var (site, node) = await OpenTargetDocumentAsync();
            var bundle = ShowAllAndBundle(site, node);
            var channel = node.MappingTerminals.First(t => !t.IsBundle);

            // A channel terminal never expands.
            Assert.False(VeriStandCommands.ExpandTerminalCommand.CanExecute(new CommandParameter(channel)));
            Assert.True(VeriStandCommands.ExpandTerminalCommand.CanExecute(new CommandParameter(bundle)));
            VeriStandCommands.ExpandTerminalCommand.Execute(new CommandParameter(bundle));

            // The cable is replaced by one wire per mapping, two in all.
            Assert.Equal(2, node.OwningDiagram.Wires.Count(w => !w.IsCable()));
            // Sorted, since only the set of names is asserted, not their order.
            Assert.Equal(new[] { "A.AOnly", "A.Speed", "A.Torque", "B.BOnly", "B.Speed", "B.Torque" }, TerminalNames(node).OrderBy(n => n));
        }

        // The mapping table lists the mappings that touch the target: a mapping whose source is an alias is kept
        // when the alias links to a channel under the filter path; a source may feed several destinations.
        [Fact]
        public void MappingCollectionKeepsTheMappingsUnderItsPathResolvingAliases()
        {
            var systemDefinition = new SysDef.SystemDefinition("Engine", "", "", "2020.0.0", "Controller", "Linux_x64", Path.Combine(_folder, "e.nivssdf"));
            var userChannels = systemDefinition.Root.GetTargets().GetTargetList().Single().GetUserChannels();
            foreach (var name in new[] { "A", "B" })
            {
                var folder = new SysDef.UserChannelsFolder(name, "");
                userChannels.AddUserChannelsFolder(folder, out _);
                Array.ForEach(new[] { "X", "Y", "Z" }, channel => folder.AddUserChannel(new SysDef.UserChannel(channel, "", "", 0), out _));
            }
            var (a, b) = (userChannels.NodePath + "/A/", userChannels.NodePath + "/B/");
            // The alias Fast links to A.Z.
            systemDefinition.Root.GetAliases().AddAlias(new SysDef.Alias("Fast", "", a + "Z"), out _);
            // The pairs are A.X to B.Y, A.X to A.Y, B.X to B.Z and Fast to A.Z.
            Assert.True(systemDefinition.Root.AddChannelMappings(new[] { a + "X", a + "X", b + "X", "Aliases/Fast" }, new[] { b + "Y", a + "Y", b + "Z", a + "Z" }, out _));

            // Filtered to the mappings that touch folder A.
            var mappings = new ChannelMappingCollection(systemDefinition, a);

            // B.X to B.Z touches nothing under A and is dropped; the other three are kept, in this
            // order.
            Assert.Equal(new[] { a + "X>" + a + "Y", "Aliases/Fast>" + a + "Z", a + "X>" + b + "Y" }, mappings.Select(m => m.Source + ">" + m.Destination));
            Assert.True(mappings.TryGetDestinationsFromSource(a + "X", out var destinations));
            // One source, two destinations, in the order listed above.
            Assert.Equal(new[] { a + "Y", b + "Y" }, destinations);
            // B.X is mapped only to B.Z, outside the filter, so it counts as unmapped here.
            Assert.False(mappings.IsMapped(b + "X"));
            Assert.False(mappings.TryGetDestinationsFromSource(b + "Y", out destinations));
            // A failed lookup still gives an empty list, not null.
            Assert.Empty(destinations);
            // With no filter path, all four mappings are listed.
            Assert.Equal(4, new ChannelMappingCollection(systemDefinition).Count);
        }

        // The focus selection a diagram keeps in its user settings reads back from XML, in identifier order. The
        // focus manager itself works on the WPF designer; its setting class is private and is reached by name.
        [Fact]
        public void FocusSelectionSettingReadsBackItsIdentifiers()
        {
            // The setting class is private and is reached by name through reflection.
            var settingType = typeof(MappingFocusManager).GetNestedType("FocusSelectionSetting", BindingFlags.NonPublic);
            var setting = (Element)settingType.GetMethod("CreateFocusSelectionSetting").Invoke(null, new object[] { new ElementCreateInfo(_host) });
            settingType.GetField("_selection", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(setting, new[] { "7", "3" }.Select(id => new ContentId(id)).ToList());

            var xml = ElementSerializer.Generate(setting);
            var reopened = ElementSerializer.Parse(xml, _host);

            Assert.IsType(settingType, reopened);
            // They read back sorted.
            Assert.Equal(new[] { "3", "7" }, ((IEnumerable<ContentId>)settingType.GetProperty("Selection").GetValue(reopened)).Select(id => id.ToString()));
        }

        // Opening the system definition's mapping diagram converts a target added to the system definition into
        // its own target definition, and selects the target chosen before (the first when that one is gone).
        [Theory]
        [InlineData("Rig", 0, "Rig", 1)]
        [InlineData("Gone", 5, "Controller", 0)]
        public async Task SystemDefinitionDocumentOpensTheChosenTargetOrTheFirst(string chosen, int chosenIndex, string selected, int selectedIndex)
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            new SysDef.SystemDefinition("Engine", "", "", "2020.0.0", "Controller", "Linux_x64", path).SaveSystemDefinitionFile(out _);
            var envoy = Project.Create(_host, Path.Combine(_folder, "P.nivsprj")).GetOrCreateSystemDefinitionEnvoy(path);
            using (await envoy.LoadAsync())
            {
            }
            var documentManager = _host.GetSharedExportedValue<IDocumentManager>();
            var document = (SystemDefinitionDocument)documentManager.BindDocument(envoy);
            // Rig is added through the system definition API only; opening the document converts
            // it into a target definition.
            document.Definition.GetSystemDefinition().Root.GetTargets().AddTarget(new SysDef.Target("Rig", "", "Windows"), out _);
            document.SelectedTargetName = chosen;
            document.SelectedTargetIndex = chosenIndex;

            await document.OpenAndEditSelectedOrFirstTargetAsync();

            // Both targets now have target definition envoys.
            Assert.Equal(new[] { "Controller", "Rig" }, envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().Select(e => ((TargetDefinition)e.ReferenceDefinition).TargetName));
            Assert.Equal((selected, selectedIndex), (document.SelectedTargetName, document.SelectedTargetIndex));
            var targetDocument = documentManager.OpenDocuments.OfType<TargetDefinitionDocument>().Single();
            // The target document links back to the system definition document that opened it.
            Assert.Same(document, targetDocument.SystemDefinitionDocument);
            Assert.Equal(selected, ((TargetDefinition)targetDocument.Envoy.ReferenceDefinition).TargetName);
        }

        // The target document's mapping table lists the mappings of its target and the channels left unmapped,
        // and lists them again when a user transaction changes the mappings (here: deleting a wire of the diagram).
        [Fact]
        public async Task MappingTableOfTheTargetDocumentListsItsMappingsAndFollowsChanges()
        {
            var (site, node) = await OpenTargetDocumentAsync();
            var table = site.ActiveDocument.EditorInfos.OfType<ChannelMappingTableEditorInfo>().Single().CreateViewModel();
            var (a, b) = ("Targets/Controller/User Channels/A/", "Targets/Controller/User Channels/B/");

            Assert.Equal(new[] { a + "Speed>" + b + "Speed", a + "Torque>" + b + "Torque" }, table.Mappings.Select(m => m.Source + ">" + m.Destination));
            // Two mappings, so the summary uses the plural.
            Assert.Equal("2 mappings", table.MappingSummary);
            Assert.Contains(a + "AOnly", table.UnmappedChannels);
            Assert.DoesNotContain(a + "Speed", table.UnmappedChannels);

            using (var transaction = node.TransactionManager.BeginTransaction("unmap", TransactionPurpose.User))
            {
                // The table refreshes when the user transaction commits.
                node.OwningDiagram.Wires.First().Delete();
                transaction.Commit();
            }

            // One mapping, so the summary uses the singular; the freed source channel becomes
            // unmapped.
            Assert.Equal("1 mapping", table.MappingSummary);
            Assert.Contains(a + "Speed", table.UnmappedChannels);
        }
    }
}
