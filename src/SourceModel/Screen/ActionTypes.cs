namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// The run types of a VeriStand action control (the value of its ActionRunType) that the VeriStand
    /// commands and view models look for.
    /// </summary>
    public enum ActionTypes
    {
        /// <summary>
        /// The action runs a real-time sequence with its parameters (see VeriStandActionType.RealTimeSequence).
        /// </summary>
        Sequence = 3
    }
}
