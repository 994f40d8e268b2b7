/*
 * Configures the Model Signals data viewer so that its last column stretches to the edge, and it
 * supplies one cell template provider for the signal value cells.
 */
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.VeriStand.Shell;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Defines the behaviors of the ModelSignalsDataViewer
    /// </summary>
    internal class ModelSignalViewerDataViewerBehavior : ShellSctDataViewerBehavior
    {
        /// <inheritdoc/>
        protected override bool ExtendLastColumnToEdge
        {
            get { return true; }
        }

        /// <summary>
        /// The provider is created once per behavior, and every read of CellTemplateProvider
        /// returns that same instance.
        /// </summary>
        private readonly ISctCellTemplateProvider _cellTemplateProvider = new SignalValueCellTemplateProvider();

        /// <inheritdoc/>
        public override ISctCellTemplateProvider CellTemplateProvider
        {
            get
            {
                return _cellTemplateProvider;
            }
        }
    }
}
