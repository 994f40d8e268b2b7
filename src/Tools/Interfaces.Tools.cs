namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// Filter criterias for the tools that retrieve channels from VeriStand and perform some operations.
    /// </summary>
    public enum ChannelFilterType
    {
        /// <summary>
        /// Channels.
        /// </summary>
        Channels,

        /// <summary>
        /// Parameters.
        /// </summary>
        Parameters,

        /// <summary>
        /// Writable.
        /// </summary>
        Writable,

        /// <summary>
        /// Channels dragged from systemExplorer
        /// </summary>
        Aliases,

        /// <summary>
        /// Custom
        /// </summary>
        Custom
    }
}
