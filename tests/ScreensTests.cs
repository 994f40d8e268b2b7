/*
 * Checks screens against a host composed from the editor's default component paths. It covers the
 * .nivsscr file type and save/reload, the edit-lock permissions, the custom-control palette, the
 * chart commands, the action button, array controls and control replacement. NewScreen creates a
 * screen through the screen file type under a shared parent Content, as adding a new item does.
 * SelectedChart puts a chart with an axis and a plot on such a screen and selects it on an edit
 * site. On attaches that site to a command parameter, so chart commands act on the selection.
 * Tests that need a project or system definition start the full editor instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemStorage;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Screens: the .nivsscr file type, the screen document's lock and the screen palette; the VeriStand chart and its
    /// commands; the screen's message service and batch rule.
    /// </summary>
    public sealed class ScreensTests : TempFolderTests
    {
        /// <summary>
        /// One host per test instance, composed from the default component paths; disposed in
        /// Dispose.
        /// </summary>
        private readonly CompositionHost _host = CompositionHost.InitializeNew(VeriStandStartupInfo.DefaultComponentPaths);
        private readonly Content _parent;

        public ScreensTests()
        {
            // Shared parent for every screen envoy made through NewScreen, and for reopened
            // envoys.
            _parent = new Content { Host = _host };
        }

        public override void Dispose()
        {
            _host.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Cast to the concrete manager for GetDocumentType and CreateDocument, which the tests
        /// call directly.
        /// </summary>
        private FileTypeManager FileTypes => (FileTypeManager)_host.GetSharedExportedValue<IFileTypeManager>();

        // A new screen file, made by the screen's file type as the project's "add new" does.
        private Envoy NewScreen(string name)
        {
            var path = Path.Combine(_folder, name);
            // The file type adds the new envoy under _parent; it is then found again by its file
            // path.
            FileTypes.GetFileType(ScreenModel.BindingKeyword).AddNewEnvoy(_parent, EnvoyCreateInfo.CreateForFile(ScreenModel.BindingKeyword, path));
            return _parent.Components.OfType<Envoy>().Single(e => e.GetFilePath() == path);
        }

        // A chart on a new screen, with the horizontal axis and the plot a chart from the palette has, selected on an edit site.
        private (VeriStandChartModel Chart, DocumentEditSite Site) SelectedChart()
        {
            // Takes the model behind the envoy, so the chart can be added to its screen surface.
            var screen = (ScreenModel)NewScreen("Chart.nivsscr").ReferenceDefinition;
            var chart = VeriStandChartModel.Create(new ElementCreateInfo(_host));
            // Adds a horizontal axis and a plot, as a chart from the palette has; the chart
            // commands read HorizontalAxis.Range.
            chart.AddComponent(chart.CreateAxis(new ElementCreateInfo(_host)));
            chart.AddPlot((HmiGraphPlotModel)chart.CreatePlot(new ElementCreateInfo(_host)));
            ((UIModel)screen.ScreenSurface).AddComponent(chart);
            var site = new DocumentEditSite(_host);
            // Selecting the chart's view model is what the chart commands look at when deciding
            // CanExecute.
            site.SetSelection(new IViewModel[] { new VeriStandChartViewModel(chart) });
            return (chart, site);
        }

        private static T On<T>(DocumentEditSite site, T parameter) where T : ICommandParameter
        {
            // Registers the edit site as a service of the parameter, so commands run against its
            // selection.
            parameter.SetService(site);
            return parameter;
        }

        [Fact]
        public async Task ScreenFileIsFoundByExtensionAndReopensWithItsChart()
        {
            var envoy = NewScreen("Main.nivsscr");
            var chart = VeriStandChartModel.Create(new ElementCreateInfo(_host));
            // A non-default streaming rate, so the reread value shows it was saved rather than
            // defaulted.
            chart.StreamingRate = 250;
            ((UIModel)((ScreenModel)envoy.ReferenceDefinition).ScreenSurface).AddComponent(chart);
            await envoy.SaveAsync();

            // No binding keyword is given, so the file type has to be found from the .nivsscr
            // extension alone.
            var reopened = new Envoy(EnvoyCreateInfo.CreateForFile(null, envoy.GetFilePath())) { Host = _host };
            _parent.AddComponent(reopened);
            await reopened.LoadAsync();

            // The reopened envoy resolves to the screen document type, which creates a
            // ScreenDocument.
            Assert.IsType<ScreenDocumentType>(FileTypes.GetDocumentType(reopened));
            Assert.IsType<ScreenDocument>(FileTypes.CreateDocument(reopened));
            var reread = ((ScreenModel)reopened.ReferenceDefinition).ScreenSurface.Components.OfType<VeriStandChartModel>().Single();
            Assert.Equal(250, reread.StreamingRate);
        }

        [Fact]
        public void ScreenIsLockedForEditingInOperateModeAndSaysSo()
        {
            var permissions = NewScreen("Locked.nivsscr").QueryService<IEnvoyPermissions>().Single();
            var changed = new List<string>();
            permissions.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Standard permissions in edit mode; leaving edit mode drops them to None.
            Assert.Equal(EnvoyPermissions.Standard, permissions.Permissions);
            _host.GetSharedExportedValue<EditOperateHelper>().EditMode = false;
            Assert.Equal(EnvoyPermissions.None, permissions.Permissions);
            // Exactly one PropertyChanged, for Permissions, reports the change.
            Assert.Equal(new[] { nameof(IEnvoyPermissions.Permissions) }, changed);
        }

        [Fact]
        public async Task ScreenDocumentKeepsItsLockStateInTheProjectWhenTheModeChanges()
        {
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"));
            // A document on a bare envoy with no file, enough for OnEditMode to write into the
            // active project.
            var document = (ScreenDocument)new ScreenDocumentType().CreateDocument(new Envoy { Host = host });
            var site = new DocumentEditSite(host);

            document.IsLocked = true;
            // The lock state reaches the project's screens-locked setting when edit mode is
            // applied.
            document.OnEditMode(site);
            Assert.True(host.GetActiveProject().GetScreensLockedSetting());
            document.IsLocked = false;
            document.OnEditMode(site);
            Assert.False(host.GetActiveProject().GetScreensLockedSetting());
        }

        [Fact]
        public async Task ScreenPaletteGathersCustomControlsUnderSharedFolders()
        {
            // Gauge is in folder Engine, Dial is in Engine then Dials, and Lamp has no folder.
            _host.AddExportedValue<ICustomVeriStandControl>(new CustomControl("Gauge", new PaletteElementCategory("Engine", null, "Engine", 0)));
            _host.AddExportedValue<ICustomVeriStandControl>(new CustomControl("Dial", new PaletteElementCategory("Engine", null, "Engine", 0), new PaletteElementCategory("Dials", null, "Dials", 0)));
            _host.AddExportedValue<ICustomVeriStandControl>(new CustomControl("Lamp"));
            var loader = _host.GetSharedExportedValues<IPaletteLoader>().OfType<ScreenPaletteLoader>().Single();

            // The custom-controls category is the last element the screen palette loader returns
            // for the new-widgets palette.
            var custom = Assert.IsType<PaletteElementCategory>((await loader.GetPaletteElementsAsync(new Palette(_host, KnownPalettes.NewWidgets))).Last());

            Assert.Equal("Custom Controls", custom.Name);
            // Gauge and Dial share one Engine folder, not two, since Single fails on duplicates.
            var engine = custom.Elements.OfType<PaletteElementCategory>().Single();
            // Engine lists Gauge, then the Dials subfolder, which holds Dial.
            Assert.Equal(new[] { "Gauge", "Dials" }, engine.Elements.Select(e => e.Name));
            Assert.Equal("Dial", ((PaletteElementCategory)engine.Elements.Last()).Elements.Single().Name);
            // A control with no folders sits directly under Custom Controls as a leaf.
            Assert.Equal("Lamp", custom.Elements.OfType<PaletteElementLeaf>().Single().Name);
        }

        [Fact]
        public void StreamingRateKeepsTheHistorySecondsUpToTheMaximumAndShortensTheVisibleLength()
        {
            var (chart, site) = SelectedChart();
            // At the default rate of 100 that is 1000 s of history, and the visible range is 500
            // s.
            chart.HistoryLength = 100000;
            chart.HorizontalAxis.Range = new Range<double>(0, 500);
            var rate = On(site, new CustomRangeValueCommandParameter());

            Assert.True(VeriStandChartCommands.StreamingRateCommand.CanExecute(rate));
            // The command starts from the chart's current rate, 100.
            Assert.Equal(100.0, rate.Value);
            rate.Value = 1000.0;
            VeriStandChartCommands.StreamingRateCommand.Execute(rate);
            // At 1000 per second the 1000 s of history is kept as 1,000,000 samples, and the 500 s
            // visible length still fits.
            Assert.Equal((1000.0, 1000000u, 500.0), (chart.StreamingRate, chart.HistoryLength, chart.HorizontalAxis.Range.GetMaximum()));

            rate.Value = 100000.0;
            VeriStandChartCommands.StreamingRateCommand.Execute(rate);
            // At 100000 per second the history ends at 10,000,000 samples, only 100 s, so the
            // visible length is cut from 500 to 100.
            Assert.Equal((10000000u, 100.0), (chart.HistoryLength, chart.HorizontalAxis.Range.GetMaximum()));
        }

        [Fact]
        public void HistoryAndVisibleLengthAreInSecondsWithinTheHistoryLimits()
        {
            var (chart, site) = SelectedChart();
            // At 1000 per second, 30000 samples are 30 s of history.
            chart.StreamingRate = 1000;
            chart.HistoryLength = 30000;
            chart.AddChannels(new[] { "Targets/Controller/User Channels/A", "Targets/Controller/User Channels/B" });
            var history = On(site, new CustomRangeValueCommandParameter());
            var visible = On(site, new CustomRangeValueCommandParameter());
            var memory = On(site, new TextCommandParameter());

            Assert.True(VeriStandChartCommands.HistoryLengthInSecondsCommand.CanExecute(history));
            // History shows as 30 s within 1..10000 s; 10000 s at 1000 per second is 10,000,000
            // samples.
            Assert.Equal((30u, 1u, 10000u), ((uint)history.Value, ((Range<uint>)history.Range).GetMinimum(), ((Range<uint>)history.Range).GetMaximum()));
            Assert.True(VeriStandChartCommands.MemoryPerChannelTextCommand.CanExecute(memory));
            // The second memory figure, 0.96, is twice the first, 0.48; two channels were added
            // above.
            Assert.Equal(string.Format(LocalizedStrings.ChartCommands_MemoryPerChannelText, 0.48, 0.96), memory.Text);
            history.Value = 5u;
            VeriStandChartCommands.HistoryLengthInSecondsCommand.Execute(history);
            // 5 s at 1000 per second sets 5000 samples, and the visible axis shrinks to the new 5
            // s history.
            Assert.Equal((5000u, 5.0), (chart.HistoryLength, chart.HorizontalAxis.Range.GetMaximum()));

            Assert.True(VeriStandChartCommands.VisibleLengthInSecondsCommand.CanExecute(visible));
            // Visible length ranges from 0.001 s (1/1000, one sample at this rate) up to the 5 s
            // of history.
            Assert.Equal((5.0, 0.001, 5.0), ((double)visible.Value, ((Range<double>)visible.Range).GetMinimum(), ((Range<double>)visible.Range).GetMaximum()));
            visible.Value = 2.5;
            VeriStandChartCommands.VisibleLengthInSecondsCommand.Execute(visible);
            Assert.Equal(2.5, chart.HorizontalAxis.Range.GetMaximum());

            // With nothing selected, the chart commands can no longer execute.
            site.SetSelection(Enumerable.Empty<IViewModel>());
            Assert.False(VeriStandChartCommands.HistoryLengthInSecondsCommand.CanExecute(history));
            Assert.False(VeriStandChartCommands.StreamingRateCommand.CanExecute(history));
        }

        [Fact]
        public void AbsoluteTimeSwapsTheDefaultAxisLabelAndFormatButKeepsAUserLabel()
        {
            var (chart, site) = SelectedChart();
            var axis = chart.HorizontalAxis;
            // Starts from the default system-time label, which the absolute-time command may
            // replace.
            axis.Label = LocalizedStrings.VeriStandChartModel_AxisLabel_SystemTime;
            site.SetSelection(new IViewModel[] { new VeriStandChartAxisViewModel(axis) });
            var check = On(site, new CheckableCommandParameter());

            Assert.True(VeriStandChartCommands.UseAbsoluteTimeCommand.CanExecute(check));
            Assert.False(check.IsChecked);
            check.IsChecked = true;
            VeriStandChartCommands.UseAbsoluteTimeCommand.Execute(check);
            // Turning on absolute time swaps both the label and the major-division label format.
            Assert.Equal((LocalizedStrings.VeriStandChartModel_AxisLabel_AbsoluteTime, HmiGraphAxisModel.HorizontalTimeFormat), (axis.Label, axis.MajorDivisions.LabelPresenter));

            axis.Label = "Time of day";
            chart.UseAbsoluteTime = false;
            // Once the user has given the axis a custom label, turning absolute time off swaps
            // only the format and keeps that label.
            Assert.Equal(("Time of day", VeriStandChartModel.RelativeTimeFormatter), (axis.Label, axis.MajorDivisions.LabelPresenter));
        }

        [Fact]
        public void PlotStreamingConditionEnablesOnlyItsOwnSettings()
        {
            var (chart, _) = SelectedChart();
            var plot = chart.Plots.OfType<VeriStandChartPlotModel>().Single();
            // Parameters get the plot's selection as their service instead of an edit site.
            var selection = new SelectionCommandParameter(new IViewModel[] { new VeriStandChartPlotViewModel(plot) });
            T Select<T>(T parameter) where T : ICommandParameter
            {
                parameter.SetService(selection);
                return parameter;
            }

            // Before a condition is chosen, the plot's streaming-rate command cannot execute.
            Assert.False(VeriStandChartPlotCommands.StreamingRateCommand.CanExecute(Select(new CommandParameter())));
            var periodically = Select(new CheckableCommandParameter());
            // Choosing Periodically sets the plot's condition and makes that option checked.
            VeriStandChartPlotCommands.SetStreamingConditionPeriodicallyCommand.Execute(periodically);
            Assert.True(VeriStandChartPlotCommands.SetStreamingConditionPeriodicallyCommand.CanExecute(periodically));
            Assert.True(periodically.IsChecked);
            Assert.Equal(StreamType.Periodically, plot.StreamConditionType);
            // Periodic streaming enables Duration and Period but not the limit settings.
            Assert.True(VeriStandChartPlotCommands.DurationCommand.CanExecute(Select(new CommandParameter())));
            Assert.True(VeriStandChartPlotCommands.PeriodCommand.CanExecute(Select(new CommandParameter())));
            Assert.False(VeriStandChartPlotCommands.HighLimitCommand.CanExecute(Select(new CommandParameter())));

            // Switching to out-of-range streaming disables Duration and enables the limits
            // instead.
            VeriStandChartPlotCommands.SetStreamingConditionOutOfRangeCommand.Execute(Select(new CheckableCommandParameter()));
            Assert.False(VeriStandChartPlotCommands.DurationCommand.CanExecute(Select(new CommandParameter())));
            Assert.True(VeriStandChartPlotCommands.LowLimitCommand.CanExecute(Select(new CommandParameter())));
            Assert.False(VeriStandChartPlotCommands.SetStreamingConditionCommand.CanExecute(Select(new CommandParameter())));
        }

        [Fact]
        public void SequenceActionTypeCommandSetsTheRunTypeOfTheSelectedActionButtonAndItsFileReadsBack()
        {
            var screen = (ScreenModel)NewScreen("Action.nivsscr").ReferenceDefinition;
            var button = VeriStandActionBooleanButtonModel.CreateVeriStandActionBooleanButtonModel(new ElementCreateInfo(_host));
            ((UIModel)screen.ScreenSurface).AddComponent(button);
            var site = new DocumentEditSite(_host);
            site.SetSelection(new IViewModel[] { new VeriStandActionBooleanButtonViewModel(button) });
            // Cast to the shell instance so the edit site can be attached and the command called
            // with a null parameter.
            var sequence = (ShellCommandInstance)VeriStandActionCommands.SetActionTypeSequenceCommand;
            sequence.SetService(site);

            Assert.True(sequence.CanExecute(null));
            sequence.Execute(null);
            // The button's run type becomes the Sequence action type.
            Assert.Equal((int)ActionTypes.Sequence, button.ActionRunType);

            var file = Path.Combine(_folder, "Run.nivsseq");
            button.FilePath = file;
            Assert.Equal(file, button.FilePath);
        }

        [Fact]
        public async Task ScreenReportsArraysWhoseSizeDiffersFromTheirChannelAndIsSavedWithItsBoundAlarm()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", path);
            var vector = new SysDef.UserChannel("Vector", "", "", 0d);
            definition.Root.GetTargets().GetTargetList()[0].GetUserChannels().AddUserChannel(vector, out _);
            ((ChannelType)vector.BaseNodeType).RowDim = 4;
            definition.Root.GetTargets().GetTargetList()[0].GetAlarms().AddAlarm(new SysDef.Alarm("Overspeed", ""), out _);
            definition.SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"));
            var project = host.GetActiveProject();
            var screenPath = Path.Combine(_folder, "P", "Arrays.nivsscr");
            host.GetSharedExportedValue<IFileTypeManager>().GetFileType(ScreenModel.BindingKeyword).AddNewEnvoy(project, EnvoyCreateInfo.CreateForFile(ScreenModel.BindingKeyword, screenPath));
            var surface = (UIModel)((ScreenModel)project.Components.OfType<Envoy>().Single(e => e.GetFilePath() == screenPath).ReferenceDefinition).ScreenSurface;
            // No ArrayType is given here, so this viewer does not match the 4-element channel; the
            // next one does.
            var wrongSize = new ChannelArrayViewerModel { Channel = "Targets/Controller/User Channels/Vector" };
            var rightSize = new ChannelArrayViewerModel { Channel = wrongSize.Channel, ArrayType = NITypes.Double.MakeFixedSizeArray(new[] { 4 }) };
            var led = AlarmBooleanLedModel.CreateAlarmBooleanLedModel(new ElementCreateInfo(host));
            surface.AddComponent(wrongSize);
            surface.AddComponent(rightSize);
            surface.AddComponent(led);
            led.Alarm = "Targets/Controller/Alarms/Overspeed";

            // Loading the definition with the controls already on the screen is what triggers the
            // size check.
            await host.GetSharedExportedValue<VeriStandHelper>().SetAndLoadActiveSystemDefinitionAsync(path, project);

            // Only the untyped viewer gets a message, and exactly one, the size-mismatch text.
            Assert.Equal(LocalizedStrings.Screen_ArrayControl_DimensionalityOrSizeMismatch, Assert.Single(wrongSize.GetMessages()).Text);
            Assert.Empty(rightSize.GetMessages());

            // The screen is saved and read back with its control bound to the system definition's alarm.
            var envoy = project.Components.OfType<Envoy>().Single(e => e.GetFilePath() == screenPath);
            await envoy.SaveAsync();
            // Reloads the saved file into a fresh envoy to confirm what was written.
            var reopened = new Envoy(EnvoyCreateInfo.CreateForFile(null, screenPath)) { Host = host };
            _parent.AddComponent(reopened);
            await reopened.LoadAsync();
            Assert.Equal(led.Alarm, ((ScreenModel)reopened.ReferenceDefinition).ScreenSurface.Components.OfType<AlarmBooleanLedModel>().Single().Alarm);
            var arrays = ((ScreenModel)reopened.ReferenceDefinition).ScreenSurface.Components.OfType<ChannelArrayViewerModel>().ToList();
            // Both viewers come back in their original order, bound to the same channel; the
            // second keeps its array type.
            Assert.Equal(new[] { wrongSize.Channel, wrongSize.Channel }, arrays.Select(a => a.Channel));
            Assert.Equal(rightSize.ArrayType, arrays[1].ArrayType);
        }

        [Fact]
        public void ArrayControlLaysItselfOutForItsNewDimensionality()
        {
            var screen = (ScreenModel)NewScreen("Arrays.nivsscr").ReferenceDefinition;
            var array = new ChannelArrayViewerModel();
            var element = new NumericTextBoxModel();
            array.AddComponent(element);
            ((UIModel)screen.ScreenSurface).AddComponent(array);
            // Each change runs in its own committed transaction on the screen.
            void SetArrayType(params int[] sizes)
            {
                using var transaction = screen.TransactionManager.BeginTransaction("array type");
                array.ArrayType = NITypes.Double.MakeFixedSizeArray(sizes);
                transaction.Commit();
            }

            SetArrayType(2, 3);
            // A 2-by-3 array lays out as 3 rows by 3 columns, with 64-wide elements, horizontal,
            // and no horizontal scroll bar.
            Assert.Equal((3, 3, 64f, SMOrientation.Horizontal, SMScrollBarVisibility.Hidden), (array.Rows, array.Columns, element.Width, array.Orientation, array.HorizontalScrollBarVisibility));
            SetArrayType(5);
            // A 5-element 1-D array gives 4 rows by 1 column, with 72-wide elements and a visible
            // scroll bar.
            Assert.Equal((4, 1, 72f, SMScrollBarVisibility.Visible), (array.Rows, array.Columns, element.Width, array.HorizontalScrollBarVisibility));
            array.Rows = 9;
            // After the user sets 9 rows, a new 1-D size keeps that row count.
            SetArrayType(7);
            Assert.Equal(9, array.Rows);
        }

        [Fact]
        public void ReplacingAnArrayKeepsItsRepresentationAndReplacingAScalarClearsTheChannel()
        {
            var screen = (ScreenModel)NewScreen("Replace.nivsscr").ReferenceDefinition;
            var surface = (UIModel)screen.ScreenSurface;
            var oldArray = new ChannelArrayViewerModel { Channel = "Targets/Controller/User Channels/V", RepresentationType = NITypes.Int32 };
            var newArray = new ChannelArrayViewerModel();
            var scalar = new NumericTextBoxModel();
            surface.AddComponent(oldArray);
            void Replace(Content oldContent, Content newContent)
            {
                using var transaction = screen.TransactionManager.BeginTransaction("replace");
                ((ITransactionInfo)transaction).AddTag(new ReplaceTag { OldContent = oldContent, NewContent = newContent });
                surface.AddComponent(newContent);
                transaction.Commit();
            }

            Replace(oldArray, newArray);
            // An array replacing an array takes over its Int32 representation.
            Assert.Equal(NITypes.Int32, newArray.RepresentationType);
            scalar.GetChannelBoundModel().Channel = "Targets/Controller/User Channels/S";
            Replace(newArray, scalar);
            // A scalar replacing an array loses the channel it had before, which is set to the
            // empty string.
            Assert.Equal(string.Empty, scalar.GetChannelBoundModel().Channel);
        }

        // A control a VeriStand add-on exports to the screen palette.
        private sealed class CustomControl(string name, params PaletteElementCategory[] folders) : ICustomVeriStandControl
        {
            public string Target => "Controller";
            public string Name => name;
            public string ImagePath => @"Images\control.png";
            public string ToolTip => name;
            public string UniqueId => "Custom." + name;
            /// <summary>
            /// The folders array as given; empty when no categories were passed, which puts the
            /// control at the top level.
            /// </summary>
            public IList<PaletteElementCategory> PaletteHierarchy => folders;
        }
    }
}
