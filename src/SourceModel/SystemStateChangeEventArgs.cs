using NationalInstruments.VeriStand.ClientAPI;
using System;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class holds the event args for the SystemStateEvent  
    /// </summary>
    public class SystemStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// This is the constructor for the <c>SystemStates</c>
        /// </summary>
        public SystemStateChangeEventArgs(SystemState state)
        {
            // State is set only here. The private setter keeps it fixed for every handler of one
            // event.
            State = state;
        }

        /// <summary>
        /// Get and Sets the System state.
        /// </summary>
        public SystemState State { get; private set; }
    }
}
