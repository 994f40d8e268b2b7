/*
 * Sets up the configuration pane commands for a channel ring selector. The base class builds its
 * content first. Then this code removes the representation group. Inside the items group, it
 * replaces the generic selector-items editor with a ring-values editor and adds a checkbox for
 * populating the ring with channel data.
 */
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.PanelCommon.Design;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// View model for the Channel Ring Selector control.
    /// </summary>
    public class VeriStandChannelRingSelectorViewModel : ChannelRingSelectorViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandChannelRingSelectorViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public VeriStandChannelRingSelectorViewModel(ChannelRingSelectorModel model)
            : base(model)
        {
        }

        /// <inheritdoc />
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The base content goes in first, so the Remove calls below act on commands the base
            // class has just added.
            base.CreateCommandContent(context);

            using (context.AddConfigurationPaneContent())
            {
                context.Remove(ConfigurationPaneCommands.RepresentationGroupCommand);
                using (context.AddGroup(ConfigurationPaneCommands.ItemsGroupCommand))
                {
                    context.Remove(EditItemsCommands.EditSelectorItemsCommand);
                    // The ring-values command reuses the selector-items editor visual, so it takes
                    // the place of the removed command with the same kind of editor.
                    context.Add(RingCommands.EditRingValuesCommand, SelectorItemsEditorVisualFactory.ForConfigurationPane);
                    context.Add(RingCommands.PopulateRingWithChannelDataCommand, CheckBoxFactory.ForConfigurationPane);
                }
            }
        }
    }
}
