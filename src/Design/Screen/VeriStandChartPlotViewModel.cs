/*
 * Sets up a chart plot in the editor. It adds streaming-rate and streaming-condition controls to
 * the configuration pane, only allows mapping to graph-capable data, and keeps the model's
 * StreamingCondition object in step with its condition type and parameters. SetProperty sends the
 * condition type and the four parameter properties to UpdateStreamCondition, which builds a new
 * condition object from the current PlotModel values. All other properties go to the base class.
 */
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    public class VeriStandChartPlotViewModel : HmiChartPlotViewModel
    {
        public VeriStandChartPlotViewModel(VeriStandChartPlotModel model)
            : base(model)
        {
        }

        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The base class adds its content first. The streaming controls below are then added
            // to the Behavior group of the configuration pane.
            base.CreateCommandContent(context);
            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
            {
                context.Add(VeriStandChartPlotCommands.StreamingRateMatchesChartCommand);
                context.Add(VeriStandChartPlotCommands.StreamingRateCommand,
                    new NumericTextBoxFactory(NITypes.Double));
                // This group is shown as a combo box. Each of its five items selects one
                // StreamType.
                using (context.AddGroup(VeriStandChartPlotCommands.SetStreamingConditionCommand,
                    ComboBoxLayoutFactory.ForConfigurationPane))
                {
                    context.Add(VeriStandChartPlotCommands.SetStreamingConditionAllDataCommand,
                        ComboBoxItemFactory.ForConfigurationPane);
                    context.Add(VeriStandChartPlotCommands.SetStreamingConditionPeriodicallyCommand,
                        ComboBoxItemFactory.ForConfigurationPane);
                    context.Add(VeriStandChartPlotCommands.SetStreamingConditionFirstNSecondsCommand,
                        ComboBoxItemFactory.ForConfigurationPane);
                    context.Add(VeriStandChartPlotCommands.SetStreamingConditionInRangeCommand,
                        ComboBoxItemFactory.ForConfigurationPane);
                    context.Add(VeriStandChartPlotCommands.SetStreamingConditionOutOfRangeCommand,
                        ComboBoxItemFactory.ForConfigurationPane);
                }
                // Duration and Period take unsigned 32-bit integers. The limits take doubles,
                // which matches the parameter types UpdateStreamCondition passes to the condition
                // constructors.
                using (context.AddGroup(VeriStandChartPlotCommands.SetStreamingParametersCommand))
                {
                    context.Add(VeriStandChartPlotCommands.DurationCommand,
                        new NumericTextBoxFactory(NITypes.UInt32));
                    context.Add(VeriStandChartPlotCommands.PeriodCommand,
                        new NumericTextBoxFactory(NITypes.UInt32));
                    context.Add(VeriStandChartPlotCommands.HighLimitCommand,
                        new NumericTextBoxFactory(NITypes.Double));
                    context.Add(VeriStandChartPlotCommands.LowLimitCommand,
                        new NumericTextBoxFactory(NITypes.Double));
                }
            }
        }

        protected override MappingControlOptions MappingControlOptions
        {
            get
            {
                // A new options object is built on every read. Mapping requires the Graph
                // capability, and multiple selection is not set here.
                return new MappingControlOptions
                {
                    RequiredCapabilities = new ICapability[] { HmiCapabilities.Graph },
                    SupportedTypes = AllowedMappingDataTypes
                };
            }
        }

        protected override void SetProperty(DynamicProperties.PropertySymbol identifier, object value)
        {
            switch (identifier.Name)
            {
                // A parameter changed but the condition type did not, so the model's current type
                // is used to rebuild the condition with the new values. These four cases are not
                // forwarded to base.SetProperty.
                case "Duration":
                case "RepeatDuration":
                case "LowStreamLimit":
                case "HighStreamLimit":
                    UpdateStreamCondition(PlotModel.StreamConditionType);
                    break;
                case "StreamConditionType":
                    // The incoming value, not the model's stored type, chooses which condition to
                    // build.
                    UpdateStreamCondition(value);
                    break;
                default:
                    base.SetProperty(identifier, value);
                    break;
            }
        }

        // Make changes to variables related to StreamConditionType based on corresponding Plot properties
        // For example: If we are in streaming mode periodically and the plot Duration property was changed
        //              we need to update the duration of the PlotModel StreamingCondition if that was what
        //              the duration was representing.
        private void UpdateStreamCondition(object value)
        {
            // Stays null if the value matches none of the five cases, so StreamingCondition is
            // then cleared.
            WaveformStreamCondition streamCondition = null;
            // The value must be a boxed StreamType. Any other type throws InvalidCastException at
            // this cast.
            switch ((StreamType)value)
            {
                case StreamType.AllData:
                    streamCondition = new StreamAllData();
                    break;
                case StreamType.Periodically:
                    // Duration and RepeatDuration are passed in that order as the two constructor
                    // arguments.
                    streamCondition = new StreamNOfMSeconds(PlotModel.Duration, PlotModel.RepeatDuration);
                    break;
                case StreamType.FirstNSeconds:
                    streamCondition = new StreamFirstNSeconds(PlotModel.Duration);
                    break;
                case StreamType.WhenDataInRange:
                    // In-range and out-of-range use the same limits, high before low. They differ
                    // only in the final flag: false here, true for out of range.
                    streamCondition = new StreamInRangeDBL(PlotModel.HighStreamLimit, PlotModel.LowStreamLimit, false);
                    break;
                case StreamType.WhenDataOutOfRange:
                    streamCondition = new StreamInRangeDBL(PlotModel.HighStreamLimit, PlotModel.LowStreamLimit, true);
                    break;
            }
            PlotModel.StreamingCondition = streamCondition;
        }

        public VeriStandChartPlotModel PlotModel
        {
            // Throws InvalidCastException if Model is not a VeriStandChartPlotModel.
            get { return (VeriStandChartPlotModel)Model; }
        }
    }
}
