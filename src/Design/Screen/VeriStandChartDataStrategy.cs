using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class derived from ChartDataStrategy in Fuse which sets the binding type to VeriStand.
    /// </summary>
    public class VeriStandChartDataStrategy : ChartDataStrategy
    {
        /// <summary>
        /// (Defaulted).
        /// </summary>
        public VeriStandChartDataStrategy()
        {
        }

        /// <summary>
        /// Handles restarting streaming when properties are changed.
        /// </summary>
        /// <param name="modelElement"></param>
        /// <param name="propertyName"></param>
        /// <param name="transactionItem"></param>
        public override void ModelPropertyChanged(
            Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // The base strategy handles every property change first. Streaming is restarted only
            // for the streaming properties named below, and any other change leaves the running
            // stream as it is.
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            if (propertyName == nameof(VeriStandChartPlotModel.StreamingRate) ||
                propertyName == nameof(VeriStandChartPlotModel.StreamingRate) ||
                propertyName == nameof(VeriStandChartPlotModel.StreamDataAtChartRate))
            {
                // This restarts streaming so that a changed streaming setting takes effect.
                RestartStreaming();
            }
        }
    }
}
