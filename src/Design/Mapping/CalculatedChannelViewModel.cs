using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// View Model for a Calculated Channel line.
    /// </summary>
    public class CalculatedChannelViewModel : MappingDiagramNodeViewModel
    {
        /// <summary>
        /// Constructor for the CalculatedChannelViewModel. Sets the model.
        /// </summary>
        /// <param name="node">The calculated channel.</param>
        public CalculatedChannelViewModel(CalculatedChannel node) : base(node)
        {
        }

        /// <summary>
        /// Element cast into a child class
        /// </summary>
        public CalculatedChannel Model => (CalculatedChannel)base.Model;

        /// <inheritdoc />
        public override ResizeDirections ResizeDirections => ResizeDirections.Horizontal;

        /// <inheritdoc />
        public override PlatformBrush ListViewBackgroundBrush => AlternateBackgroundBrush;

        /// <inheritdoc />
        public override bool CanDelete => true;

        /// <inheritdoc />
        public override bool CanCopy => Model.IsConnectedToSystemDefinition;

        /// <summary>
        /// Checks whether a command that configures calculated channels can be executed. A command can
        /// only be executed if every calculated channel is connected to the system definition and rooted.
        /// </summary>
        /// <param name="calculatedChannels">All calculated channels in the mapping selection</param>
        /// <returns>True if the command can be executed</returns>
        protected static bool CanConfigureCalculatedChannels(IEnumerable<CalculatedChannel> calculatedChannels)
        {
            // All returns true for an empty sequence, so a selection with no calculated channels
            // counts as configurable.
            return calculatedChannels.All(CanConfigureCalculatedChannel);
        }

        /// <summary>
        /// Checks whether a command that configures a calculated channel can be executed. A command can
        /// only be executed if the calculated channel is connected to the system definition and rooted.
        /// </summary>
        /// <param name="calculatedChannel">Calculated Channel to check</param>
        /// <returns>True if the command can be executed</returns>
        private static bool CanConfigureCalculatedChannel(CalculatedChannel calculatedChannel)
        {
            // Both checks must hold. A channel that is connected to the system definition but not
            // rooted is rejected.
            return calculatedChannel.IsConnectedToSystemDefinition && calculatedChannel.Rooted;
        }
    }
}
