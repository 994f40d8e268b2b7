/*
 * Adds a configuration-pane editor for lowpass filter nodes with two fields: a cutoff frequency in
 * Hz and an integer filter order. Each field has a static command. Its CanExecute copies the
 * selected filters' current value into the command parameter and checks that the channels can be
 * configured. Its Execute writes the edited value to every selected LowpassFilter in one sustained
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// ViewModel for the lowpass filter.
    /// </summary>
    public class LowpassFilterViewModel : CalculatedChannelViewModel
    {
        /// <summary>
        /// Prefix for both commands' UniqueIds, keeping them separate from other view models'
        /// commands.
        /// </summary>
        private const string LowpassFilterCommandPrefix = "NI.LowpassFilterViewModel:";

        #region Commands

        /// <summary>
        /// Command for configuring the "LowCutoffFrequency" option. The first widget will be a numeric text box
        /// bound to the LowCutoffFrequency of the currently selected element.
        /// </summary>
        public static readonly ICommandEx LowCutoffFrequencyCommand = new ShellSelectionRelayCommand(ExecuteLowCutoffFrequency, CanExecuteLowCutoffFrequency)
        {
            LabelTitle = "Low cutoff frequency",
            UniqueId = LowpassFilterCommandPrefix + "LowCutoffFrequency"
        };

        /// <summary>
        /// Command for configuring the "FilterOrder" option. The first widget will be a numeric text box
        /// bound to the FilterOrder of the currently selected element.
        /// </summary>
        public static readonly ICommandEx FilterOrderCommand = new ShellSelectionRelayCommand(ExecuteFilterOrder, CanExecuteFilterOrder)
        {
            LabelTitle = "Filter order",
            UniqueId = LowpassFilterCommandPrefix + "FilterOrder"
        };

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LowpassFilterViewModel" /> class.
        /// </summary>
        public LowpassFilterViewModel(LowpassFilter node) : base(node)
        {
        }

        #endregion

        #region ViewModelBase Overrides

        /// <inheritdoc />
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // Inherited calculated-channel content is added before the filter fields.
            base.CreateCommandContent(context);

            using (context.AddConfigurationPaneContent())
            {
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    // The Double type matches the (double) cast in ExecuteLowCutoffFrequency. "Hz"
                    // only labels the field.
                    context.Add(LowCutoffFrequencyCommand, new NumericTextBoxFactory(NationalInstruments.DataTypes.NITypes.Double) { UnitAnnotations = "Hz" });
                    // Int32 matches the (int) cast in ExecuteFilterOrder, and
                    // LowpassFilter.FilterOrderRange limits the orders the box accepts.
                    context.Add(FilterOrderCommand, new NumericTextBoxFactory(NationalInstruments.DataTypes.NITypes.Int32, LowpassFilter.FilterOrderRange));
                }
            }
        }

        #endregion

        #region Commands Execution/Checking

        private static void ExecuteLowCutoffFrequency(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Non-LowpassFilter models in the selection are skipped. The cutoff is applied to all
            // the rest as one undoable "Edit low cutoff frequency" step.
            ShellCommandHelpers.SustainedTransactOnElements(
                selection.Select(v => v.Model).OfType<LowpassFilter>(),
                parameter,
                "Edit low cutoff frequency",
                node => node.LowCutoffFrequency = (double)ValueCommandParameter.GetValue(parameter));
        }

        private static bool CanExecuteLowCutoffFrequency(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // A lazy query, re-evaluated on each of the two uses below.
            var modelElements = selection.Select(v => v.Model).OfType<LowpassFilter>();
            // Seeds the text box with the cutoff the selected filters share before the user edits
            // it.
            ValueCommandParameter.SetValue(parameter, modelElements.GetCommonValue(m => m.LowCutoffFrequency));
            return CanConfigureCalculatedChannels(modelElements);
        }

        private static void ExecuteFilterOrder(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Sets the same order on every selected filter.
            ShellCommandHelpers.SustainedTransactOnElements(
                selection.Select(v => v.Model).OfType<LowpassFilter>(),
                parameter,
                "Edit filter order",
                node => node.FilterOrder = (int)ValueCommandParameter.GetValue(parameter));
        }

        private static bool CanExecuteFilterOrder(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Unlike the bounded channel's value boxes, neither filter field depends on another
            // option.
            var modelElements = selection.Select(v => v.Model).OfType<LowpassFilter>();
            // Seeds the order box from the selection's shared FilterOrder.
            ValueCommandParameter.SetValue(parameter, modelElements.GetCommonValue(m => m.FilterOrder));
            return CanConfigureCalculatedChannels(modelElements);
        }
        #endregion
    }
}
