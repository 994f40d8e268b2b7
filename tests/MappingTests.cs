using System;
using System.IO;
using System.Linq;
using Antlr.Runtime;
using NationalInstruments.CommonModel;
using NationalInstruments.ConfigurationUI.FormulaAnalyzer;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The mapping diagram: wiring and auto-map, bundles, calculated channels, formula analysis,
    /// XNET, mapping import/export and validation.
    /// </summary>
    public sealed class MappingTests : TempFolderTests
    {
        // A valid formula reports its variables with their positions and no error.
        [Fact]
        public void FormulaAnalyzerReportsUsedVariablesAndTokens()
        {
            var result = FormulaAnalyzer.Analyze("[a] + sin([b]) * 2 - [a]");

            Assert.Empty(result.Errors);
            Assert.Equal(new[] { "a", "b" }, result.UsedVariableToLocationMap.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 0, 21 }, result.UsedVariableToLocationMap["a"]);
            Assert.Equal("[a]+sin([b])*2-[a]", string.Join(string.Empty, result.NonWhiteSpaceTokens));
        }

        // The error branches of the analyser.
        [Theory]
        [InlineData("", SyntaxErrorCode.NoVariablesUsed)]
        [InlineData("1 + 2", SyntaxErrorCode.NoVariablesUsed)]
        [InlineData("foo([a])", SyntaxErrorCode.InvalidFunctionName)]
        [InlineData("sin([a], [b])", SyntaxErrorCode.WrongNumberOfArguments)]
        [InlineData("[ a] + 1", SyntaxErrorCode.LeadingOrTrailingWhiteSpaceInVariable)]
        [InlineData("[a] + b", SyntaxErrorCode.InvalidFunctionOrVariableName)]
        public void FormulaAnalyzerReportsSyntaxErrors(string formula, int expectedCode)
        {
            var result = FormulaAnalyzer.Analyze(formula);

            Assert.Contains(result.Errors, e => e.ErrorCode == expectedCode);
        }

        // A numeric constant beyond the range of a double (an integer or a float) is out of range.
        [Fact]
        public void FormulaAnalyzerReportsOutOfRangeConstants()
        {
            var huge = new string('9', 400);

            Assert.Contains(FormulaAnalyzer.Analyze("[a] + " + huge).Errors, e => e.ErrorCode == SyntaxErrorCode.OutOfRangeNumericConstant);
            Assert.Contains(FormulaAnalyzer.Analyze("[a] + " + huge + ".5").Errors, e => e.ErrorCode == SyntaxErrorCode.OutOfRangeNumericConstant);
            Assert.Empty(FormulaAnalyzer.Analyze("[a] + 99999999999").Errors);
        }

        // A formula that does not parse gives a parser or lexer error.
        [Theory]
        [InlineData("[a] + ")]
        [InlineData("([a] + 1")]
        [InlineData("[a] $ 1")]
        public void FormulaAnalyzerReportsParseErrors(string formula)
        {
            Assert.NotEmpty(FormulaAnalyzer.Analyze(formula).Errors);

            // A lexer made without an error list reads to the end all the same.
            var lexer = new FormulaLexer(new ANTLRStringStream(formula));
            while (lexer.NextToken().Type != CharStreamConstants.EndOfFile)
            {
            }
        }

        private static (TargetDefinition Definition, SysDef.Target Target) NewTargetDefinition()
        {
            var systemDefinition = new SysDef.SystemDefinition("Sd", string.Empty, "me", "2020.0.0", "Controller", "Linux_x64", null);
            var definition = TargetDefinition.Create(ElementCreateInfo.ForNew);
            definition.Target = systemDefinition.Root.GetTargets().GetTargetList().Single();
            return (definition, definition.Target);
        }

        private static T Place<T>(TargetDefinition definition, T node) where T : Content
        {
            using (var transaction = definition.TransactionManager.BeginTransaction("place", TransactionPurpose.User))
            {
                definition.RootDiagram.AddContent(node);
                transaction.Commit();
            }
            return node;
        }

        // Placing an Average node on the diagram creates its calculated channel in the system definition,
        // and a change of Points flows into it.
        [Fact]
        public void AverageCreatesItsCalculatedChannel()
        {
            var (definition, target) = NewTargetDefinition();
            var average = Place(definition, Average.Create(ElementCreateInfo.ForNew));

            var channel = Assert.IsType<SysDef.Average>(target.GetCalculatedChannels().GetCalculatedChannelList().Single());
            Assert.Same(channel.BaseNodeType, average.CalculatedChannelTerminal.BaseNodes.Single().BaseNodeType);
            Assert.Equal(10u, channel.NumberOfPoints);

            using (var transaction = definition.TransactionManager.BeginTransaction("points", TransactionPurpose.User))
            {
                average.Points = 25;
                transaction.Commit();
            }
            Assert.Equal(25u, channel.NumberOfPoints);
        }

        // Each of the other calculated channels creates its own kind of system definition channel, with an
        // input terminal per channel it reads; a constant set on a bounded node flows into the channel.
        [Theory]
        [InlineData(typeof(Minimum), typeof(SysDef.Minimum), "CC:Min:XValue,CC:Min:YValue")]
        [InlineData(typeof(Maximum), typeof(SysDef.Maximum), "CC:Max:XChan,CC:Max:YChan")]
        [InlineData(typeof(LowpassFilter), typeof(SysDef.LowpassFilter), "CC:Lowpass:Chan")]
        [InlineData(typeof(Conditional), typeof(SysDef.Conditional), "CC:Cond:XChan,CC:Cond:YChan,CC:Cond:WChan,CC:Cond:ZChan")]
        public void CalculatedChannelsCreateTheirKindOfChannel(Type nodeType, Type channelType, string inputs)
        {
            var (definition, target) = NewTargetDefinition();
            var create = nodeType.GetMethod("Create", new[] { typeof(IElementCreateInfo) });
            var node = Place(definition, (CalculatedChannel)create.Invoke(null, new object[] { ElementCreateInfo.ForNew }));

            var channel = target.GetCalculatedChannels().GetCalculatedChannelList().Single();
            Assert.IsType(channelType, channel);
            Assert.Equal(inputs.Split(','), node.MappingTerminals.Where(t => t.IsInput()).Select(t => t.Name));

            if (node is BoundedNumericCalculatedChannel bounded)
            {
                using (var transaction = definition.TransactionManager.BeginTransaction("constant", TransactionPurpose.User))
                {
                    bounded.IsXConstant = true;
                    bounded.XConstantValue = 4.5;
                    transaction.Commit();
                }
                channel.BaseNodeType.GetBooleanProperty(bounded.IsXConstantBaseNodePropertyName, out var isConstant);
                channel.BaseNodeType.GetDoubleProperty(bounded.XConstantValueBaseNodePropertyName, out var constant);
                Assert.True(isConstant);
                Assert.Equal(4.5, constant);
            }
        }

        // Acceleration and Peak & Valley create their secondary outputs as user channels of the target.
        [Fact]
        public void MultipleOutputChannelsCreateTheirSecondaryOutputs()
        {
            var (definition, target) = NewTargetDefinition();
            Place(definition, Acceleration.Create(ElementCreateInfo.ForNew));
            Place(definition, PeakAndValley.Create(ElementCreateInfo.ForNew));

            var channels = target.GetCalculatedChannels().GetCalculatedChannelList();
            var acceleration = channels.OfType<SysDef.Acceleration>().Single();
            var peak = channels.OfType<SysDef.PeakAndValley>().Single();
            Assert.Equal("Velocity", acceleration.VelocityChannel?.Name);
            Assert.Equal("Valley", peak.ChannelForValley?.Name);
            Assert.Equal("Offset", peak.ChannelForOffset?.Name);
            Assert.NotEqual(acceleration.VelocityChannel.GetParent().NodePath, peak.ChannelForValley.GetParent().NodePath);
        }

        // The formula's variables become input terminals and the formula is written to the system definition;
        // a variable dropped from the formula loses its terminal.
        [Fact]
        public void FormulaVariablesBecomeTerminals()
        {
            var (definition, target) = NewTargetDefinition();
            var formula = Place(definition, Formula.Create(ElementCreateInfo.ForNew));

            using (var transaction = definition.TransactionManager.BeginTransaction("formula", TransactionPurpose.User))
            {
                formula.FormulaString = "[x] * 2 + [y]";
                transaction.Commit();
            }
            var channel = (SysDef.Formula)target.GetCalculatedChannels().GetCalculatedChannelList().Single();
            Assert.Equal(new[] { "x", "y" }, formula.InputTerminalNames.OrderBy(n => n));
            channel.BaseNodeType.GetStringArrayProperty("CalcCh:Formula:FormulaString", out var tokens);
            Assert.Equal(new[] { "[x]", "*", "2", "+", "[y]" }, tokens);
            Assert.Empty(formula.FormulaStringErrors);

            using (var transaction = definition.TransactionManager.BeginTransaction("formula", TransactionPurpose.User))
            {
                formula.FormulaString = "sin([x]) +";
                transaction.Commit();
            }
            Assert.Equal(new[] { "x" }, formula.InputTerminalNames);
            Assert.NotEmpty(formula.FormulaStringErrors);
            channel.BaseNodeType.GetStringArrayProperty("CalcCh:Formula:FormulaString", out tokens);
            Assert.Equal(new[] { "sin([x]) +" }, tokens);
        }

        private static (TargetDefinition Definition, SysDef.UserChannelsFolder[] Folders, UserChannelsMappingNode[] Nodes) NewUserChannelNodes(params string[][] channels)
        {
            var host = NationalInstruments.Composition.CompositionHost.InitializeNew(new[] { typeof(TargetDefinition).Assembly });
            var systemDefinition = new SysDef.SystemDefinition("Sd", string.Empty, "me", "2020.0.0", "Controller", "Linux_x64", null);
            var definition = TargetDefinition.Create(new ElementCreateInfo(host));
            definition.Target = systemDefinition.Root.GetTargets().GetTargetList().Single();
            var folders = new[] { new SysDef.UserChannelsFolder("A", string.Empty), new SysDef.UserChannelsFolder("B", string.Empty) };
            var nodes = folders.Select((folder, i) =>
            {
                definition.Target.GetUserChannels().AddUserChannelsFolder(folder, out _);
                foreach (var name in channels[i]) folder.AddUserChannel(new SysDef.UserChannel(name, string.Empty, string.Empty, 0), out _);
                var node = UserChannelsMappingNode.Create(new ElementCreateInfo(host));
                node.BaseNode = folder;
                return Place(definition, node);
            }).ToArray();
            return (definition, folders, nodes);
        }

        // Auto-mapping two nodes writes the mappings into the system definition and draws them as wires.
        [Fact]
        public void AutoMapMapsChannelsWithMatchingNames()
        {
            var (definition, _, nodes) = NewUserChannelNodes(new[] { "Speed", "AOnly" }, new[] { "Speed", "BOnly" });

            var pairs = nodes[0].TransactAutoMapNodes(nodes[1], true).ToList();

            // "Speed" matches by name; back the other way a single unmapped source meets a single destination,
            // and those two are mapped to each other whatever their names.
            Assert.Equal(new[] { "A/Speed->B/Speed", "B/BOnly->A/AOnly" },
                pairs.Select(p => p.Key.GetParent().Name + "/" + p.Key.Name + "->" + p.Value.GetParent().Name + "/" + p.Value.Name));
            Assert.All(pairs, p => Assert.Equal(p.Key.NodePath, ((SysDef.IChannel)p.Value).DataSource?.NodePath));
            Assert.Equal(2, definition.RootDiagram.Wires.Count());
        }

        // A wire drawn from one channel's terminal to another's maps the one channel to the other in the system definition.
        [Fact]
        public void WiringOneChannelToAnotherMapsIt()
        {
            var (definition, folders, nodes) = NewUserChannelNodes(new[] { "Throttle" }, new[] { "Throttle" });
            using (var transaction = definition.TransactionManager.BeginTransaction("wire", TransactionPurpose.User))
            {
                nodes[0].ShowTerminals();
                nodes[1].ShowTerminals();
                definition.RootDiagram.WireBetween(nodes[0].MappingTerminals.Single(), nodes[1].MappingTerminals.Single());
                transaction.Commit();
            }

            Assert.Equal(folders[0].GetChildren().Single().NodePath, ((SysDef.IChannel)folders[1].GetChildren().Single()).DataSource?.NodePath);
        }

        // Wires between the same two nodes bundle into one cable carrying all their channels, and unbundle
        // back into one wire per mapping; the mappings in the system definition stay.
        [Fact]
        public void WiresBundleIntoACableAndUnbundle()
        {
            var (definition, folders, nodes) = NewUserChannelNodes(new[] { "X", "Y", "Z" }, new[] { "X", "Y" });
            nodes[0].TransactAutoMapNodes(nodes[1], true);
            var wires = definition.RootDiagram.Wires.ToList();
            Assert.Equal(2, wires.Count);

            var cable = Assert.Single(wires.Bundle());
            Assert.True(cable.IsCable());
            Assert.Same(cable, Assert.Single(definition.RootDiagram.Wires));

            using (var transaction = definition.TransactionManager.BeginTransaction("unbundle", TransactionPurpose.User))
            {
                cable.UnbundleCable();
                transaction.Commit();
            }
            Assert.Equal(2, definition.RootDiagram.Wires.Count(w => !w.IsCable()));
            Assert.All(folders[1].GetChildren(), c => Assert.Equal(folders[0].NodePath + "/" + c.Name, ((SysDef.IChannel)c).DataSource?.NodePath));
        }

        // A mapping removed from the system definition behind the diagram's back is reported on its wire:
        // errors while the cable still carries other mappings, a warning once all are gone.
        [Fact]
        public void WireCheckerReportsMappingsRemovedFromTheSystemDefinition()
        {
            var (definition, folders, nodes) = NewUserChannelNodes(new[] { "X", "Y", "Z" }, new[] { "X", "Y" });
            nodes[0].TransactAutoMapNodes(nodes[1], true);
            var cable = definition.RootDiagram.Wires.ToList().Bundle().Single();
            var destinations = folders[1].GetChildren().Cast<SysDef.IChannel>().ToList();

            new WireChecker(definition).ReportMessages();
            Assert.Empty(cable.GetMessages());

            destinations[1].DataSource = null;
            new WireChecker(definition).ReportMessages();
            // The removed mapping, and the bundle now partly unmapped.
            Assert.Equal(2, cable.GetMessages().Count(m => m.Severity == MessageSeverity.Error));
            Assert.Equal(new[] { destinations[1] }, WireChecker.GetDisconnectedDestinationChannels(cable));

            destinations[0].DataSource = null;
            new WireChecker(definition).ReportMessages();
            Assert.Single(cable.GetMessages(), m => m.Severity == MessageSeverity.Warning);

            // A loose source end (connected to no terminal) is no second source, and the other wires are still checked.
            using (var transaction = definition.TransactionManager.BeginTransaction("loose end", TransactionPurpose.User))
            {
                cable.AddWireTerminal(null, true);
                transaction.Commit();
            }
            new WireChecker(definition).ReportMessages();
            Assert.DoesNotContain(cable.GetMessages(), m => m.Text == Resources.LocalizedStrings.MappingDiagram_MultipleSources);
        }

        // The XNET support the host composes looks a database alias up through the native XNET DLL; without
        // that DLL (not installed here) the look-up answers "no file" instead of failing.
        [Fact]
        public void XnetDatabaseLookupWithoutTheNativeDllFindsNoFile()
        {
            var host = NationalInstruments.Composition.CompositionHost.InitializeNew(new[] { typeof(TargetDefinition).Assembly });

            var xnet = host.GetSharedExportedValue<NationalInstruments.VeriStand.Xnet.IXnetSupport>();

            Assert.IsType<NationalInstruments.VeriStand.Xnet.XnetSupport>(xnet);
            Assert.Null(xnet.GetDatabaseFilePathForAlias("Powertrain"));
        }

        // Export writes each mapping of the system definition as a tab-separated line; import reads it back
        // and maps the channels, and reports the lines it cannot map.
        [Fact]
        public void MappingsExportAndImportThroughCsvFiles()
        {
            var systemDefinition = new SysDef.SystemDefinition("Sd", string.Empty, "me", "2020.0.0", "Controller", "Linux_x64", Path.Combine(_folder, "a.nivssdf"));
            var target = systemDefinition.Root.GetTargets().GetTargetList().Single();
            var userChannels = target.GetUserChannels();
            var source = new SysDef.UserChannel("Source", string.Empty, string.Empty, 0);
            var destination = new SysDef.UserChannel("Destination", string.Empty, string.Empty, 0);
            userChannels.AddUserChannel(source, out _);
            userChannels.AddUserChannel(destination, out _);
            Assert.True(systemDefinition.Root.AddChannelMappings(new[] { source.NodePath }, new[] { destination.NodePath }, out _));

            var exported = Path.Combine(_folder, "mappings.txt");
            systemDefinition.Root.ExportMappingsToFile(exported);
            var rows = CsvReader.LoadCsvFile(exported);
            Assert.Equal(new[] { source.NodePath, destination.NodePath }, rows.Single());

            // A comma-separated file with a good line, a line of three cells and a line naming a missing channel.
            destination.DataSource = null;
            var imported = Path.Combine(_folder, "import.csv");
            File.WriteAllLines(imported, new[]
            {
                source.NodePath + "," + destination.NodePath,
                "a,b,c",
                "",
                source.NodePath + "\tMissing",
            });
            var definition = TargetDefinition.Create(ElementCreateInfo.ForNew);
            var results = systemDefinition.Root.ImportMappingsFromFile(imported, definition).ToList();

            Assert.Equal(3, results.Count);
            Assert.True(results[0].IsValid);
            Assert.Same(source.BaseNodeType, ((SysDef.IChannel)destination).DataSource?.BaseNodeType);
            Assert.False(results[1].IsValid);
            Assert.Equal("Destination channel not found", results[2].Error);
            Assert.Empty(CsvReader.LoadCsvFile(Path.Combine(_folder, "missing.csv")));
        }
    }
}
