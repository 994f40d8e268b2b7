/*
 * These tests start the editor and ask each palette loader for its palette, keeping only the
 * leaves of the first category. Each leaf's target is pasted onto a scratch screen surface or onto
 * a target definition's root diagram, and the test checks which elements or calculated channels
 * result. Each test starts its own editor host and shares no state with the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SourceModel.Screen;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The palettes shipped with the plug-in: the screen's control and replacement palettes and the mapping
    /// diagram's palette (calculated channels). A leaf's target is the XML the program pastes to create it.
    /// </summary>
    public sealed class PalettesTests
    {
        // The shipped (first) category of the palette that the editor's palette loader of the given type yields.
        private static async Task<PaletteElementLeaf[]> ShippedLeavesAsync(ICompositionHost host, Type loaderType, string paletteType)
        {
            // The loader is matched on its exact runtime type, so a subclass of the loader would
            // not be picked.
            var loader = host.GetSharedExportedValues<IPaletteLoader>().Single(l => l.GetType() == loaderType);
            // Only the first category is taken; the cast fails if the first element is not a
            // category.
            var category = (PaletteElementCategory)(await loader.GetPaletteElementsAsync(new Palette(host, paletteType))).First();
            // Cast throws if the category holds anything other than leaves.
            return category.Elements.Cast<PaletteElementLeaf>().ToArray();
        }

        [Theory]
        [InlineData(typeof(ScreenPaletteLoader))]
        [InlineData(typeof(ScreenSurfaceModesPaletteLoader))]
        public async Task ScreenPalettesOfferTheVeriStandControlsTheirTargetsCreateOnAScreen(Type loaderType)
        {
            var host = await Editor.StartAsync(new string[0]);
            // Both screen loaders are asked for the same new-widgets palette type.
            var leaves = await ShippedLeavesAsync(host, loaderType, KnownPalettes.NewWidgets);

            // As the System Definition palette makes controls: pasted onto the surface of a scratch screen.
            var file = SourceFile.CreateScratchSourceFile(host);
            var screen = DummyModel.Create(new ElementCreateInfo(host));
            // The screen is added to a scratch source file so the paste has a document to land in.
            file.AddDefinition(screen);
            // Each leaf pastes exactly one element, and created keeps the order of the leaves, so
            // the indices below follow the UniqueId list.
            var created = leaves.Select(leaf => SourceModelHelpers.Paste(screen.ScreenSurface, leaf.Target, host).Single()).ToArray();

            Assert.Equal(new[] { "AlarmLED", "VeriStandChart", "SequenceControl", "VeriStandActionButton" }, leaves.Select(l => l.UniqueId));
            Assert.Equal(new[] { typeof(AlarmBooleanLedModel), typeof(VeriStandChartModel), typeof(SequenceControlModel), typeof(VeriStandActionBooleanButtonModel) },
                created.Select(e => e.GetType()));
            // The chart leaf yields a chart that already has a horizontal axis and one VeriStand
            // plot.
            var chart = (VeriStandChartModel)created[1];
            Assert.NotNull(chart.HorizontalAxis);
            Assert.IsType<VeriStandChartPlotModel>(chart.Plots.Single());

            // The sequence control finds its parts; its view model follows the status text (start/stop enabling).
            var sequence = (SequenceControlModel)created[2];
            Assert.All(new object[] { sequence.StatusControlModel, sequence.TimeControlModel, sequence.ResultControlModel,
                sequence.StartButtonModel, sequence.PauseButtonModel, sequence.StopButtonModel }, Assert.NotNull);
            var notified = new List<string>();
            new SequenceControlViewModel(sequence).PropertyChanged += (sender, e) => notified.Add(e.PropertyName);
            // Setting the status text to the Running state's name makes the view model raise a
            // change for CanStart, which controls the start button.
            sequence.StatusControlModel.TextValue = SequenceControlState.Running.ToString();
            Assert.Contains(nameof(SequenceControlViewModel.CanStart), notified);
        }

        [Fact]
        public async Task MappingDiagramPaletteNodesCreateTheirCalculatedChannels()
        {
            var host = await Editor.StartAsync(new string[0]);
            var leaves = await ShippedLeavesAsync(host, typeof(TargetDiagramPaletteLoader), TargetDefinitionDocumentEditControl.PaletteIdentifier);
            // A null file path means this system definition is never saved; it only supplies a
            // target.
            var systemDefinition = new SysDef.SystemDefinition("Sd", string.Empty, "me", "2020.0.0", "Controller", "Linux_x64", null);
            var definition = TargetDefinition.Create(ElementCreateInfo.ForNew);
            definition.Target = systemDefinition.Root.GetTargets().GetTargetList().Single();

            // All leaves are pasted inside one committed user transaction on the target
            // definition.
            using (var transaction = definition.TransactionManager.BeginTransaction("place", TransactionPurpose.User))
            {
                foreach (var leaf in leaves)
                {
                    SourceModelHelpers.Paste(definition.RootDiagram, leaf.Target, host);
                }
                transaction.Commit();
            }

            // The calculated channels appear in this order, one per leaf: acceleration through
            // peak-and-valley.
            Assert.Equal(
                new[] { typeof(SysDef.Acceleration), typeof(SysDef.Average), typeof(SysDef.Conditional), typeof(SysDef.Formula), typeof(SysDef.LowpassFilter), typeof(SysDef.Maximum), typeof(SysDef.Minimum), typeof(SysDef.PeakAndValley) },
                definition.Target.GetCalculatedChannels().GetCalculatedChannelList().Select(c => c.GetType()));
        }
    }
}
