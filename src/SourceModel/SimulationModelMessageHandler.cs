using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// The message handler used by the SimulationModel to alert the user
    /// when its FileDependency has changed.
    /// </summary>
    internal class SimulationModelMessageHandler : FileOutOfSyncMessageHandler
    {
        /// <summary>
        /// The category under which the base class files the out-of-sync message. It is internal so
        /// other code in the assembly can use the same text.
        /// </summary>
        internal const string FileOutOfSyncMessageCategory = "Simulation Model File";

        public SimulationModelMessageHandler(SimulationModel simulationModel) : base(simulationModel)
        {
        }

        protected override string OutOfSyncMessageCategory => FileOutOfSyncMessageCategory;

        protected override string OutOfSyncMessage => LocalizedStrings.SimulationModel_FileChanged;
    }
}
