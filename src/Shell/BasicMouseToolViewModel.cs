using System.Linq;

using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// ViewModel representing the basic mouse designer tool. Derives from DesignerToolViewModel.
    /// </summary>
    public class BasicMouseToolViewModel : DesignerToolViewModel
    {
        ///<summary>
        /// Creates the DesignerTool instance which is displayed in the UI. Returns a BasicMouseTool object that contains 
        /// this BasicMouseToolViewModel object.
        /// </summary>
        /// <returns>IDesignerTool object</returns>
        protected override IDesignerTool CreateTool()
        {
            // Each call returns a new tool built from this view model, so every created tool
            // starts with the arrow cursor.
            return new BasicMouseTool(this);
        }
    }
}
