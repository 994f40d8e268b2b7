using NationalInstruments.Core;
using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Icon data for mapping diagram nodes.
    /// </summary>
    public class MappingDiagramNodeIconData : ViewModelIconData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MappingDiagramNodeIconData"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public MappingDiagramNodeIconData(ElementViewModel viewModel)
            : base(viewModel)
        {
        }

        /// <summary>
        /// Load icon data as image.
        /// </summary>
        protected override void LoadData()
        {
            // The icon always loads at a fixed 24x24 size, whatever size the caller displays it
            // at.
            ZoomFidelity.LoadDataImage(this, ImageUri, IconSize.Size24x24);
        }
    }
}
