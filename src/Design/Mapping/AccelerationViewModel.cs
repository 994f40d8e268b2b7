using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// A <see cref="CalculatedChannelViewModel"/> representing an <see cref="Acceleration"/>.
    /// </summary>
    public class AccelerationViewModel : CalculatedChannelViewModel
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AccelerationViewModel"/> class.
        /// </summary>
        /// <param name="node">The <see cref="Acceleration"/> that backs this view model.</param>
        public AccelerationViewModel(Acceleration node)
            : base(node)
        {
        }

        /// <summary>
        /// Gets the source model.
        /// </summary>
        public new Acceleration Model
        {
            get
            {
                // The constructor only accepts an Acceleration node, and this cast relies on that.
                return (Acceleration)base.Model;
            }
        }

        /// <inheritdoc/>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // Base content goes in first, so the velocity selection is added after it.
            base.CreateCommandContent(context);

            // Both scopes end at the closing brace, so the selection is placed in the behavior
            // group of the configuration pane.
            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
            {
                // The getter is a lambda, so the current node path is read each time rather than
                // captured once here.
                VeriStandCommands.AddWritableChannelSelection(
                    context,
                    Model,
                    LocalizedStrings.Acceleration_VelocityChannel_LabelTitle,
                    () => Model.VelocityChannelNodePath,
                    b => Model.VelocityChannel = b,
                    Host);
            }
        }
    }
}
