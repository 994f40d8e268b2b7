/*
 * Pairs a simulation model with the reason it changed, packaged as a tag whose
 * ParticipatesInUndoRedo is always false.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Undo / redo tag for model or model asset changes.
    /// </summary>
    internal class SimulationModelChangeTag : ITag
    {
        public SimulationModelChangeTag(SimulationModel simulationModel, SimulationModelChangeReason reason)
        {
            SimulationModel = simulationModel;
            Reason = reason;
        }
        public SimulationModel SimulationModel { get; }

        public SimulationModelChangeReason Reason { get; }

        public bool ParticipatesInUndoRedo => false;

        /// <summary>
        /// The tag name is a fixed string, the same for every instance whatever the model or
        /// reason.
        /// </summary>
        public string TagName => "SimulationModelChangeTag";
    }
}
