using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.DataTypes;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// View model for calculated channels.
    /// </summary>
    public class AverageViewModel : CalculatedChannelViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Combinational channel source model</param>
        public AverageViewModel(Average node)
            : base(node)
        {
        }

        /// <summary>
        /// This method adds command content to the ICommandPresentationContext.
        /// </summary>
        /// <param name="context">Command presentation context.</param>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The shared calculated-channel commands are added first, and the Points editor is
            // then added after them.
            base.CreateCommandContent(context);

            // The group scope is nested inside the pane scope, so the Points editor goes into the
            // Behavior group of the configuration pane. Both scopes close when the block ends.
            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
            {
                // properties pane items
                context.Add(AveragePointsCommand, new NumericTextBoxFactory(NITypes.UInt32));
            }
        }

        /// <summary>
        /// This command will allow mapping diagram text box numeric editing
        /// </summary>
        public static readonly ICommandEx AveragePointsCommand = new ShellSelectionRelayCommand(HandleExecuteNumericCommand, HandleCanExecuteNumericCommand)
        {
            UniqueId = "NI.VeriStandCommands:AveragePoints",
            LabelTitle = "Points (n)",
        };

        /// <summary>
        /// This method determines whether the numeric command can execute.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">The command selection.</param>
        /// <param name="host">The composition host.</param>
        /// <param name="site">The edit site.</param>
        /// <returns>A boolean indicating whether the command can execute.</returns>
        private static bool HandleCanExecuteNumericCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection,
            ICompositionHost host, DocumentEditSite site)
        {
            // Selected items whose model is not an Average are skipped. The query is lazy and is
            // enumerated twice below.
            var nodes = selection.Select(v => v.Model).OfType<Average>();
            // Puts the Points value shared by the selected nodes into the parameter so the text
            // box can show it before the command runs.
            ValueCommandParameter.SetValue(parameter, nodes.GetCommonValue(node => node.Points));
            return CanConfigureCalculatedChannels(nodes);
        }

        /// <summary>
        /// This method executes the command.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="selection">The command selection.</param>
        /// <param name="host">The composition host.</param>
        /// <param name="site">The edit site.</param>
        /// <returns>void</returns>
        private static void HandleExecuteNumericCommand(ICommandParameter parameter, IEnumerable<IViewModel> selection,
            ICompositionHost host, DocumentEditSite site)
        {
            // All selected Average nodes are updated in one transaction named "Edit value". The
            // editor is created for UInt32, so the unboxing cast expects a boxed uint and throws
            // InvalidCastException for any other boxed type.
            selection.Select(v => v.Model)
                .OfType<Average>()
                .SustainedTransactOnElements(parameter, "Edit value", node => node.Points = (uint)ValueCommandParameter.GetValue(parameter));
        }
    }
}
