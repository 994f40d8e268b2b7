/*
 * Editor view model for a chart. It installs a custom data strategy and checks whether dragged
 * items may be dropped onto the chart. On a drop it adds their bound channels. It also shapes the
 * context menu and the configuration pane: a streaming rate from 1 to 1,000,000 Hz, plus history
 * length, memory text and visible length. Legend information for a plot comes from the last
 * segment of its mapped channel path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Design;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorage.Providers;
using ParameterType = NationalInstruments.VeriStand.SystemStorage.ParameterType;

namespace NationalInstruments.VeriStand.Design.Screen
{
    public class VeriStandChartViewModel : HmiChartViewModel
    {
        /// <summary>
        /// These bounds set the range of the streaming-rate text box in CreateCommandContent.
        /// </summary>
        internal const int MinimumStreamingRate = 1;
        internal const int MaximumStreamingRate = 1000000;

        public VeriStandChartViewModel(VeriStandChartModel model)
            : base(model)
        {
        }

        // For this chart we want to be able to only update values on demand, so override this to setup our custom DataStrategy before running the usual initialization
        protected override void InitializeDataStrategy()
        {
            // Replaces the strategy the base class would create, then initializes it with this
            // view model.
            ChartDataStrategy = new VeriStandChartDataStrategy();
            ChartDataStrategy.Initialize(this);
        }

        // Consumer VM method for telling the model whether it can be added or not
        public override bool CanAddChildren(IEnumerable<ReparentingInformation> infos)
        {
            // This call makes sure the drag source is valid for this object.
            // It is needed in addition to below code since it doesn't check if endpoints are already plotted.
            if (!ChannelPlacement.IsValidChannelPlacement(infos, NodeDirectionality.Incoming, Model))
            {
                // Placement is invalid for the incoming direction, so the drop is refused before
                // any channel lookup.
                return false;
            }
            // Only the first item's first bound channel is checked. A null info or element is
            // passed on as null by the ?. operator.
            string channelPath = ChannelUtilities.GetBoundChannels(infos.FirstOrDefault()?.Element).FirstOrDefault();
            if (!string.IsNullOrEmpty(channelPath))
            {
                BaseNode baseNode = null;
                // `!= true` refuses the drop both when there is no active system definition (the
                // lookup yields null) and when the path is not found. Because || short-circuits,
                // baseNode is only read after a successful lookup. Parameter nodes are refused
                // too.
                if (Model.Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition?.Root.FindNodeByPath(channelPath, out baseNode) != true ||
                    baseNode.BaseNodeType is ParameterType)
                {
                    return false;
                }
            }
            // Also reached when no channel path was found, so items without a bound channel are
            // accepted here.
            return true;
        }

        // When an object is dropped on the model this method will determine how it is added
        public override void AddChildren(IEnumerable<ReparentingInformation> infos)
        {
            // We only want to reparent on a drop, no visuals in an instrument
            if (ReparentingStyle == ReparentingStyle.Reparenting)
            {
                // Runs only for a real reparenting drop. The infos are copied to a list, and every
                // bound channel of each element is added to the model.
                foreach (var info in infos.ToList())
                {
                    Model.AddChannels(ChannelUtilities.GetBoundChannels(info.Element));
                }
            }
        }

        public override IEnumerable<ShellCommandInstance> CreateContextMenuCommands()
        {
            // The `as` cast yields null if the base returns some other collection type. Null is
            // then returned unchanged and nothing is inserted.
            var commands = base.CreateContextMenuCommands() as List<ShellCommandInstance>;

            if ((commands != null) && Host.GetSharedExportedValue<EditOperateHelper>().EditMode)
            {
                // Only in edit mode, the channel-selection command is inserted at index 0 so it is
                // the first menu entry.
                commands.Insert(0, new ShellCommandInstance(VeriStandChartCommands.SelectChannelCommand)
                {
                    LabelTitle = "Select Channel In Tree"
                });
            }

            return commands;
        }

        public override IEnumerable<string> FilterContextMenuCommands()
        {
            // The filter list for this chart holds two identifiers: the scale legend visibility
            // command and the add-X-axis command.
            return new List<string>
            {
                GraphContextMenuManager.ScaleLegendVisibilityCommandId,
                ScaleLegendCommandHost.ScaleLegendAddXAxisCommandId
            };
        }

        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            base.CreateCommandContent(context);
            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
            {
                // The text box only accepts doubles between MinimumStreamingRate and
                // MaximumStreamingRate, shown in Hz.
                context.Add(VeriStandChartCommands.StreamingRateCommand,
                    new NumericTextBoxFactory(NITypes.Double, Range.Create<double>(MinimumStreamingRate, MaximumStreamingRate))
                    {
                        UnitAnnotations = "Hz"
                    });
            }
        }

        protected override IList<string> BuildPlotInfo(HmiGraphPlotViewModel nearestPlotViewModel)
        {
            // Throws InvalidCastException if the nearest plot's model is not a
            // VeriStandChartPlotModel.
            return BuildPlotInfoCore((VeriStandChartPlotModel)nearestPlotViewModel.Model);
        }

        /// <summary>
        /// Builds the plot information from the last part of the channel path the chart plot is mapped to.
        /// </summary>
        /// <returns>A list holding the channel name, or an empty list if the plot is not mapped.</returns>
        internal static IList<string> BuildPlotInfoCore(VeriStandChartPlotModel nearestPlotModel)
        {
            // Example: path parts ["Targets", "Controller", "Ch1"] give ["Ch1"]. If there are no
            // parts, or the last part is empty, an empty array is returned.
            var nodePathParts = nearestPlotModel.Channel.NodePathToStringArray();
            var nodeName = nodePathParts.LastOrDefault();
            if (!string.IsNullOrEmpty(nodeName))
            {
                return new List<string> { nodeName };
            }
            return new string[0];
        }

        protected override void HistoryGroupContentHelper(ICommandPresentationContext context)
        {
            using (context.AddGroup(HmiGraphCommands.DataHistoryGroupCommand))
            {
                // History length is whole seconds, and visible length is fractional seconds. Both
                // use a dynamic range. The memory text between them is static, wrapping text with
                // no label of its own.
                context.Add(VeriStandChartCommands.HistoryLengthInSecondsCommand,
                    new NumericTextBoxFactory(NITypes.UInt32)
                    {
                        UnitAnnotations = "s",
                        UseDynamicRange = true
                    });
                context.Add(VeriStandChartCommands.MemoryPerChannelTextCommand, new StaticTextFactory
                {
                    TextAlignment = TextAlignment.Left,
                    TextTrimming = TextTrimming.None,
                    TextWrapping = TextWrapping.Wrap,
                    CreateLabel = false,
                });
                context.Add(VeriStandChartCommands.VisibleLengthInSecondsCommand,
                    new NumericTextBoxFactory(NITypes.Double)
                    {
                        UnitAnnotations = "s",
                        UseDynamicRange = true
                    });
            }
        }

        protected override MappingControlOptions MappingControlOptions
        {
            get
            {
                // Unlike the plot view model, multiple selection follows IsMultiChannelSelection.
                return new MappingControlOptions
                {
                    AllowMultipleSelections = IsMultiChannelSelection,
                    RequiredCapabilities = new ICapability[] { HmiCapabilities.Graph },
                    SupportedTypes = AllowedMappingDataTypes
                };
            }
        }

        public override void GraphPartsCommandContentHelper(ICommandPresentationContext context)
        {
            // Shows the plot area and scale axes. Ran axes and the statistics label are turned
            // off.
            GraphCommands.AddGraphPartCommandsContent(context, plotArea: true, scaleAxes: true, ranAxes: false,
                                                      statisticsLabel: false);
        }
    }
}
