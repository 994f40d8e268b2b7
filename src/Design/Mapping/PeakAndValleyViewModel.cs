using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using Model = NationalInstruments.VeriStand.SourceModel.Mapping.PeakAndValley;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// View model for a <see cref="PeakAndValley"/>.
    /// </summary>
    public class PeakAndValleyViewModel : CalculatedChannelViewModel
    {
        #region Contructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PeakAndValleyViewModel" /> class.
        /// </summary>
        /// <param name="node">The <see cref="PeakAndValley"/> node represented
        /// by this view model.</param>
        public PeakAndValleyViewModel(Model node)
            : base(node)
        {
        }

        #endregion

        #region HandleCreateCommandContent

        /// <summary>
        /// Creates content for the specified command context.
        /// </summary>
        /// <param name="context">The presentation context.</param>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The base content comes first, so this behavior group appears after the common
            // calculated channel settings.
            base.CreateCommandContent(context);

            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
            {
                // The numeric types of these editors must match the casts in ExecuteReset (uint)
                // and ExecuteHysteresis (double).
                context.Add(ResetCommand, new NumericTextBoxFactory(NationalInstruments.DataTypes.NITypes.UInt32));
                context.Add(HysteresisCommand, new NumericTextBoxFactory(NationalInstruments.DataTypes.NITypes.Double));

                // The cast holds because the constructor only accepts a PeakAndValley node.
                Model model = (Model)this.Model;
                // The getter shows the node's current valley path, and the setter stores the
                // channel that was picked. Both act on the captured model.
                VeriStandCommands.AddWritableChannelSelection(context, model, LocalizedStrings.PeakAndValley_ValleyChannel_LabelTitle, () => model.ValleyChannelNodePath, b => model.ValleyChannel = b, this.Host);
                VeriStandCommands.AddWritableChannelSelection(context, model, LocalizedStrings.PeakAndValley_OffsetChannel_LabelTitle, () => model.OffsetChannelNodePath, b => model.OffsetChannel = b, this.Host);
            }
        }

        #endregion

        #region Reset

        /// <summary>
        /// Execute handler for the <see cref="ResetCommand"/>.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">The current selection.</param>
        /// <param name="host">The composition host on which the command is running.</param>
        /// <param name="site">The document edit site for the command.</param>
        private static void ExecuteReset(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            // This applies to every PeakAndValley in the selection; other nodes are skipped by
            // OfType. The unboxing cast requires the parameter to hold exactly a uint, which is
            // why the editor is a UInt32 text box; any other boxed type throws
            // InvalidCastException.
            selection.Select(v => v.Model).OfType<Model>().SustainedTransactOnElements(
                parameter,
                "Edit reset value",
                node => node.Reset = (uint)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// CanExecute handler for the <see cref="ResetCommand"/>.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">The current selection.</param>
        /// <param name="host">The composition host on which the command is running.</param>
        /// <param name="site">The document edit site for the command.</param>
        private static bool CanExecuteReset(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            IEnumerable<Model> nodes = selection.Select(v => v.Model).OfType<Model>();

            // The parameter is filled before the enabled state is returned, so the text box shows
            // the selection's value even when editing is disabled.
            ValueCommandParameter.SetValue(parameter, nodes.GetCommonValue(v => v.Reset));
            // Enabling follows the same rule as every other calculated channel setting.
            return CalculatedChannelViewModel.CanConfigureCalculatedChannels(nodes);
        }

        #endregion

        #region Hysteresis

        /// <summary>
        /// Execute handler for the <see cref="HysteresisCommand"/>.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">The current selection.</param>
        /// <param name="host">The composition host on which the command is running.</param>
        /// <param name="site">The document edit site for the command.</param>
        private static void ExecuteHysteresis(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            // The unboxing cast requires a boxed double, which matches the Double text box in
            // CreateCommandContent.
            selection.Select(v => v.Model).OfType<Model>().SustainedTransactOnElements(
                parameter,
                "Edit hysteresis value",
                node => node.Hysteresis = (double)ValueCommandParameter.GetValue(parameter));
        }

        /// <summary>
        /// CanExecute handler for the <see cref="HysteresisCommand"/>.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">The current selection.</param>
        /// <param name="host">The composition host on which the command is running.</param>
        /// <param name="site">The document edit site for the command.</param>
        private static bool CanExecuteHysteresis(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, NationalInstruments.Shell.DocumentEditSite site)
        {
            IEnumerable<Model> nodes = selection.Select(v => v.Model).OfType<Model>();

            // The parameter is filled before the enabled state is returned, so the text box shows
            // the selection's value even when editing is disabled.
            ValueCommandParameter.SetValue(parameter, nodes.GetCommonValue(v => v.Hysteresis));
            // Enabling follows the same rule as every other calculated channel setting.
            return CalculatedChannelViewModel.CanConfigureCalculatedChannels(nodes);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command ids are this prefix plus the property name from nameof, so renaming Reset or
        /// Hysteresis changes the command ids.
        /// </summary>
        private const string PeakAndValleyCommandPrefix = "NI.PeakAndValleyViewModel:";

        /// <summary>
        /// Command for selecting a new reset.
        /// </summary>
        public static readonly ICommandEx ResetCommand = new Controls.Shell.ShellSelectionRelayCommand(ExecuteReset, CanExecuteReset)
        {
            LabelTitle = "Reset value",
            UniqueId = PeakAndValleyCommandPrefix + nameof(PeakAndValley.Reset),
        };

        /// <summary>
        /// Command for selecting a new hysteresis.
        /// </summary>
        public static readonly ICommandEx HysteresisCommand = new Controls.Shell.ShellSelectionRelayCommand(ExecuteHysteresis, CanExecuteHysteresis)
        {
            LabelTitle = "Hysteresis value",
            UniqueId = PeakAndValleyCommandPrefix + nameof(PeakAndValley.Hysteresis),
        };

        #endregion
    }
}
