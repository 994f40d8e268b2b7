using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Specifies how to configure a specific channel for streaming.
    /// </summary>
    public class ChannelStreamSpecification
    {
        /// <summary>
        /// Default for Port. It is internal so other code in this assembly can reuse the same
        /// value. Because Port is a ushort, any value from 0 to 65535 fits, and nothing larger can
        /// be assigned.
        /// </summary>
        internal const ushort DefaultStreamingPort = 56444;

        /// <summary>
        /// Gets or sets the name of the channel that will be streamed.
        /// </summary>
        public string Channel { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the server will use multicast to broadcast data.
        /// </summary>
        public bool Multicast { get; set; } = false;

        /// <summary>
        /// Gets or sets the data rate at which the client will receive streaming data (Hz).
        /// </summary>
        public double MaxRate { get; set; } = 500d;

        /// <summary>
        /// Gets or sets the <see cref="ClientAPI.ByteOrder"/> the client will use for receiving the streamed values.
        /// </summary>
        public ByteOrder ByteOrder { get; set; } = ByteOrder.LittleEndian;

        /// <summary>
        /// Gets or sets a value indicating whether the time should be absolute or relative to the deployment start.
        /// </summary>
        public bool UseAbsoluteTime { get; set; } = true;

        /// <summary>
        /// Gets or sets the tcp/ip port for the client to use for receiving data.
        /// </summary>
        public ushort Port { get; set; } = DefaultStreamingPort;
    }
}
