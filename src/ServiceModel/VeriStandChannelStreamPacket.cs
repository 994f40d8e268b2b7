using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataValues;
using NationalInstruments.Hmi.Core.Services;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// A data packet used for transmitting channel stream data from the deployed system.
    /// </summary>
    public class VeriStandChannelStreamPacket : IStreamPacket
    {
        private readonly List<IStreamItemData> _streamData = new List<IStreamItemData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandChannelStreamPacket"/>.
        /// </summary>
        /// <param name="data">Data associated with the channel stream.</param>
        /// <param name="useAbsoluteTime">True if absolute time is desired; otherwise, false.</param>
        public VeriStandChannelStreamPacket(ChannelStreamEventArgs data, bool useAbsoluteTime)
        {
            if (data == null)
                return;

            // Rows 0 and 1 of NewValues hold start times rather than channel data, so the first
            // two names are dropped.
            StreamItemNames = data.ChannelNames.Skip(2).ToList();
            var packetLength = data.NewValues.GetLength(1);
            var channelCount = data.NewValues.GetLength(0);
            // Absolute time takes the first sample of row 1, relative time that of row 0.
            var t0 = useAbsoluteTime ? data.NewValues[1, 0] : data.NewValues[0, 0];

            for (var i = 2; i < channelCount; i++)
            {
                var streamData = new double[packetLength];
                // BlockCopy offsets count bytes. For example, row 3 with 100 samples starts at 8 *
                // 3 * 100 = 2400.
                Buffer.BlockCopy(data.NewValues, sizeof(double) * i * packetLength, streamData, 0,
                    sizeof(double) * packetLength);
                _streamData.Add(
                    new WaveformStreamData(data.ChannelNames[i], streamData, t0, data.DT));
            }
        }

        /// <summary>
        /// The names of the streaming items (channels).
        /// </summary>
        public IList<string> StreamItemNames { get; private set; }

        /// <summary>
        /// The list of stream packets.
        /// </summary>
        public IList<IStreamItemData> StreamData => _streamData;
    }
}
