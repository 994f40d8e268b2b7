using System.Linq;

using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// A tool that represents the Mouse. Shows the arrow cursor while active. Derives from DesignerTool.
    /// </summary>
    public class BasicMouseTool : DesignerTool
    {
        /// <summary>
        /// Constructor for the BasicMouseTool. Takes viewModel as a parameter.
        /// </summary>
        /// <param name="viewModel">IDesignerToolViewModel to construct tool from.</param>
        public BasicMouseTool(IDesignerToolViewModel viewModel)
            : base(viewModel)
        {
            //Set default cursor
            Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
