using NationalInstruments.Core;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// A view model for the <see cref="AlarmsMappingNode"/>.
    /// </summary>
    public class AlarmsMappingNodeViewModel : MappingDiagramNodeViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmsMappingNodeViewModel"/> class.
        /// </summary>
        /// <param name="node">The source model.</param>
        public AlarmsMappingNodeViewModel(AlarmsMappingNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Gets the background brush of the list view within this view model.
        /// </summary>
        public override PlatformBrush ListViewBackgroundBrush
        {
            // Any change to AlternateBackgroundBrush now changes the list background as well.
            get
            {
                // This UI doesn't have an alternate background, so same as the border.
                return AlternateBackgroundBrush;
            }
        }
    }
}
