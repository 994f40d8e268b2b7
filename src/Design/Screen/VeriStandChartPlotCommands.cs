/*
 * Builds the static commands behind a chart plot's streaming settings in the editor's property UI.
 * Property-bound commands for rate, duration, period and the two limits edit symbols on
 * VeriStandChartPlotModel, and their can-execute callbacks enable each field only for the stream
 * condition types it belongs to. Five relay commands pick a stream condition: each shows itself
 * checked when the model's StreamConditionType matches it, and on execute writes its StreamType
 * inside a transaction. Every callback finds its plot through GetSelectedPlotViewModel. The parent
 * "Stream Condition" entry has no execute action and is enabled only for a plot bound to a
 * waveform.
 */
using System.Linq;
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Defines commands that are used specifically on the HMI pane
    /// </summary>
    public static class VeriStandChartPlotCommands
    {
        /// <summary>
        /// Defines the StreamingRate command
        /// </summary>
        public static readonly DynamicCanExecutePropertySymbolCommand StreamingRateCommand =
            new DynamicCanExecutePropertySymbolCommand(VeriStandChartPlotModel.StreamingRateSymbol, UIModelPropertySymbolDataModel.GetCreator(),
                                    CanExecuteStreamingRate)
            {
                LabelTitle = LocalizedStrings.ChartStreamingRateLabel,
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartPlotCommands:StreamingRateCommand"
            };

        /// <summary>
        /// Defines the StreamingRateMatchesChart command.
        /// </summary>
        public static readonly PropertySymbolCommand StreamingRateMatchesChartCommand =
            new PropertySymbolCommand(VeriStandChartPlotModel.StreamDataAtChartRateSymbol,
                UIModelPropertySymbolDataModel.GetCreator())
            {
                LabelTitle = "Stream Data at Chart Rate",
                UIType = "checkBox",
                UniqueId = "NI.VeriStandChartPlotCommands:StreamingRateMatchesChartCommand",
            };

        /// <summary>
        /// Defines the SetStreamingCondition command.
        /// </summary>
        public static readonly ICommandEx SetStreamingConditionCommand =
            new ShellSelectionRelayCommand(null, CanSetStreamingCondition)
            {
                LabelTitle = "Stream Condition",
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingConditionCommand"
            };

        /// <summary>
        /// Defines the SetStreamingParameters command.
        /// </summary>
        public static readonly ICommandEx SetStreamingParametersCommand =
            new ShellSelectionRelayCommand(null)
            {
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingParametersCommand",
            };

        /// <summary>
        /// Defines the SetStreamingConditionAllData command.
        /// </summary>
        public static readonly ICommandEx SetStreamingConditionAllDataCommand =
            new ShellSelectionRelayCommand(SetStreamingConditionAllData, CanSetStreamingConditionAllData)
            {
                LabelTitle = "All Data",
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingConditionAllDataCommand"
            };

        /// <summary>
        /// Defines the SetStreamingConditionPeriodically command.
        /// </summary>
        public static readonly ICommandEx SetStreamingConditionPeriodicallyCommand =
            new ShellSelectionRelayCommand(SetStreamingConditionPeriodically, CanSetStreamingConditionPeriodically)
            {
                LabelTitle = "Periodically...",
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingConditionPeriodicallyCommand"
            };

        /// <summary>
        /// Defines the SetStreamingConditionFirstNSeconds command.
        /// </summary>
        public static readonly ICommandEx SetStreamingConditionFirstNSecondsCommand =
            new ShellSelectionRelayCommand(SetStreamingConditionFirstNSeconds, CanSetStreamingConditionFirstNSeconds)
            {
                LabelTitle = "First N Seconds...",
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingConditionFirstNSecondsCommand"
            };

        /// <summary>
        /// Defines the SetStreamingConditionInRange command.
        /// </summary>
        public static readonly ICommandEx SetStreamingConditionInRangeCommand =
            new ShellSelectionRelayCommand(SetStreamingConditionInRange, CanSetStreamingConditionInRange)
            {
                LabelTitle = "Data in Range...",
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingConditionInRangeCommand"
            };

        /// <summary>
        /// Defines the SetStreamingConditionOutOfRange command.
        /// </summary>
        public static readonly ICommandEx SetStreamingConditionOutOfRangeCommand =
            new ShellSelectionRelayCommand(SetStreamingConditionOutOfRange, CanSetStreamingConditionOutOfRange)
            {
                LabelTitle = "Data out of Range...",
                UniqueId = "NI.VeriStandChartPlotCommands:SetStreamingConditionOutOfRangeCommand"
            };

        /// <summary>
        /// Defines the Duration command
        /// </summary>
        public static readonly DynamicCanExecutePropertySymbolCommand DurationCommand =
            new DynamicCanExecutePropertySymbolCommand(VeriStandChartPlotModel.DurationSymbol, UIModelPropertySymbolDataModel.GetCreator(),
                CanExecuteDuration)
            {
                LabelTitle = "Duration(s):",
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartPlotCommands:DurationCommand"
            };

        /// <summary>
        /// Defines the Period command
        /// </summary>
        public static readonly DynamicCanExecutePropertySymbolCommand PeriodCommand =
            new DynamicCanExecutePropertySymbolCommand(VeriStandChartPlotModel.RepeatDurationSymbol, UIModelPropertySymbolDataModel.GetCreator(),
                                    CanExecutePeriod)
            {
                LabelTitle = "Period(s):",
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartPlotCommands:PeriodCommand"
            };

        /// <summary>
        /// Defines the High Limit command
        /// </summary>
        public static readonly DynamicCanExecutePropertySymbolCommand HighLimitCommand =
            new DynamicCanExecutePropertySymbolCommand(VeriStandChartPlotModel.HighStreamLimitSymbol, UIModelPropertySymbolDataModel.GetCreator(),
                                    CanExecuteHighLimit)
            {
                LabelTitle = "High Limit:",
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartPlotCommands:HighLimitCommand"
            };

        /// <summary>
        /// Defines the Low Limit command
        /// </summary>
        public static readonly DynamicCanExecutePropertySymbolCommand LowLimitCommand =
            new DynamicCanExecutePropertySymbolCommand(VeriStandChartPlotModel.LowStreamLimitSymbol, UIModelPropertySymbolDataModel.GetCreator(),
                                    CanExecuteLowLimit)
            {
                LabelTitle = "Low Limit:",
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartPlotCommands:LowLimitCommand"
            };

        #region CanExecute methods

        /// <summary>
        /// Enables the streaming rate text box only when a chart plot is selected and
        /// StreamDataAtChartRate is off. Ticking the "Stream Data at Chart Rate" checkbox, which is
        /// bound to StreamDataAtChartRateSymbol, therefore greys out manual rate entry, and
        /// clearing it enables the box again.
        /// </summary>
        private static bool CanExecuteStreamingRate(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var plotVM = GetSelectedPlotViewModel(parameter);
            if (plotVM == null)
                return false;
            
            // This direct cast, unlike the as-cast in SetStreamingType, relies on a chart plot
            // view model's Model being a VeriStandChartPlotModel; any other model type would throw
            // InvalidCastException here.
            var plotModel = (VeriStandChartPlotModel)plotVM.Model;
            return !plotModel.StreamDataAtChartRate;
        }

        /// <summary>
        /// Shared lookup used by every callback in this class. It takes the first
        /// SelectionCommandParameter service from the command parameter and returns the first
        /// selected item that is a VeriStandChartPlotViewModel, or null when the selection holds
        /// none. With several plots selected, only the first one found is read or changed.
        /// </summary>
        private static VeriStandChartPlotViewModel GetSelectedPlotViewModel(ICommandParameter parameter)
        {
            var sels = parameter.QueryService<SelectionCommandParameter>().FirstOrDefault();

            // Each lookup sets TrackSelection to false on the selection parameter, so calling any
            // can-execute or execute callback here changes that parameter's state as well as
            // reading from it.
            sels.TrackSelection = false;

            return sels.SelectedItems.FirstOrDefault(vm => vm is VeriStandChartPlotViewModel) as VeriStandChartPlotViewModel;
        }

        /// <summary>
        /// Gate for the parent "Stream Condition" entry. It returns false when no chart plot is
        /// selected or the plot's PlotModel is null, and otherwise returns whether that plot is
        /// bound to a waveform.
        /// </summary>
        private static bool CanSetStreamingCondition(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var plotVM = GetSelectedPlotViewModel(parameter);
            if (plotVM == null)
                return false;

            // PlotModel is checked on its own here because IsBoundToWaveform is read from it
            // rather than from Model.
            if (plotVM.PlotModel == null)
                return false;

            return plotVM.PlotModel.IsBoundToWaveform;
        }

        /// <summary>
        /// Despite its name and void return, this sets the menu item's check mark. The parameter is
        /// cast to ICheckableCommandParameter and IsChecked becomes true only when the selected
        /// plot's StreamConditionType equals streamType, so the item for the current condition
        /// shows as checked. With no chart plot selected, IsChecked is left as it was.
        /// </summary>
        private static void CanSetStreamingType(ICommandParameter parameter, StreamType streamType)
        {
            var plotModel = GetSelectedPlotViewModel(parameter)?.Model as VeriStandChartPlotModel;
            if (plotModel != null)
                ((ICheckableCommandParameter)parameter).IsChecked = plotModel.StreamConditionType == streamType;
        }

        /// <summary>
        /// Writes the chosen condition inside a transaction labelled "Set streaming condition" on
        /// the model's TransactionManager and commits it before the using block disposes it. With
        /// no chart plot selected, nothing happens.
        /// </summary>
        private static void SetStreamingType(ICommandParameter parameter, StreamType streamType)
        {
            var plotModel = GetSelectedPlotViewModel(parameter)?.Model as VeriStandChartPlotModel;
            if (plotModel != null)
                using (var transaction = plotModel.TransactionManager.BeginTransaction("Set streaming condition"))
                {
                    plotModel.StreamConditionType = streamType;
                    transaction.Commit();
                }
        }

        /// <summary>
        /// Each of the five condition items pairs a can-execute like this one, which refreshes the
        /// check mark and always returns true so the item stays enabled, with an execute that
        /// writes the matching StreamType. For example, picking "Periodically..." sets
        /// StreamConditionType to Periodically, which then enables both the Duration and Period
        /// fields and disables both limits.
        /// </summary>
        private static bool CanSetStreamingConditionAllData(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The check-mark refresh happens as a side effect of the can-execute query, so the
            // mark follows the model whenever the command's state is re-evaluated.
            CanSetStreamingType(parameter, StreamType.AllData);
            return true;
        }
        
        private static void SetStreamingConditionAllData(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            SetStreamingType(parameter, StreamType.AllData);
        }
        
        private static bool CanSetStreamingConditionPeriodically(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            CanSetStreamingType(parameter, StreamType.Periodically);
            return true;
        }
        
        private static void SetStreamingConditionPeriodically(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            SetStreamingType(parameter, StreamType.Periodically);
        }
        
        private static bool CanSetStreamingConditionFirstNSeconds(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            CanSetStreamingType(parameter, StreamType.FirstNSeconds);
            return true;
        }
        
        private static void SetStreamingConditionFirstNSeconds(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            SetStreamingType(parameter, StreamType.FirstNSeconds);
        }
        
        private static bool CanSetStreamingConditionInRange(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            CanSetStreamingType(parameter, StreamType.WhenDataInRange);
            return true;
        }
        
        private static void SetStreamingConditionInRange(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            SetStreamingType(parameter, StreamType.WhenDataInRange);
        }
        
        private static bool CanSetStreamingConditionOutOfRange(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            CanSetStreamingType(parameter, StreamType.WhenDataOutOfRange);
            return true;
        }
        
        private static void SetStreamingConditionOutOfRange(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            SetStreamingType(parameter, StreamType.WhenDataOutOfRange);
        }
        
        /// <summary>
        /// Duration is shared by two conditions: it is enabled for FirstNSeconds and for
        /// Periodically. With Periodically both this and CanExecutePeriod return true, while
        /// FirstNSeconds enables Duration alone.
        /// </summary>
        private static bool CanExecuteDuration(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var plotVM = GetSelectedPlotViewModel(parameter);
            if (plotVM == null)
                return false;

            var plotModel = (VeriStandChartPlotModel)plotVM.Model;
            return plotModel.StreamConditionType == StreamType.FirstNSeconds || plotModel.StreamConditionType == StreamType.Periodically;
        }

        /// <summary>
        /// The Period field edits RepeatDurationSymbol and is enabled only under the Periodically
        /// condition.
        /// </summary>
        private static bool CanExecutePeriod(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var plotVM = GetSelectedPlotViewModel(parameter);
            if (plotVM == null)
                return false;

            var plotModel = (VeriStandChartPlotModel)plotVM.Model;
            return plotModel.StreamConditionType == StreamType.Periodically;
        }

        /// <summary>
        /// The high and low limits are enabled together, for WhenDataInRange and WhenDataOutOfRange
        /// only; AllData, Periodically and FirstNSeconds disable both fields.
        /// </summary>
        private static bool CanExecuteHighLimit(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var plotVM = GetSelectedPlotViewModel(parameter);
            if (plotVM == null)
                return false;

            var plotModel = (VeriStandChartPlotModel)plotVM.Model;
            return plotModel.StreamConditionType == StreamType.WhenDataInRange ||
                   plotModel.StreamConditionType == StreamType.WhenDataOutOfRange;
        }

        private static bool CanExecuteLowLimit(ICommandParameter parameter, System.Collections.Generic.IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var plotVM = GetSelectedPlotViewModel(parameter);
            if (plotVM == null)
                return false;

            var plotModel = (VeriStandChartPlotModel)plotVM.Model;
            return plotModel.StreamConditionType == StreamType.WhenDataInRange ||
                plotModel.StreamConditionType == StreamType.WhenDataOutOfRange;
        }

        #endregion
    }
}
