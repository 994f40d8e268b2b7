using System.Collections.Generic;
using NationalInstruments.DataValues;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// A class that encapsulates data from a waveform stream.
    /// </summary>
    public class VeriStandWaveformStreamPacket : IStreamPacket
    {
        /// <summary>
        /// A collection of input stream names.
        /// </summary>
        public IList<string> StreamItemNames { get; }

        /// <summary>
        /// A collection of stream data.
        /// </summary>
        public IList<IStreamItemData> StreamData => _streamData;
        /// <summary>
        /// Readonly and initialised here, so StreamData is never null, even when the constructor
        /// returns early.
        /// </summary>
        private readonly List<IStreamItemData> _streamData = new List<IStreamItemData>();

        /// <summary>
        /// Create a new instance of a stream packet.
        /// </summary>
        public VeriStandWaveformStreamPacket(WaveformDataDBLEventArgs data)
        {
            // With null data, StreamItemNames stays null and StreamData stays empty.
            if (data == null)
            {
                return;
            }

            StreamItemNames = new List<string> { data.WaveformStreamSpecification.WaveformPath };

            // The packet start time is shifted by the sample offset, e.g. 1000 s + 50 samples ×
            // 0.001 s = 1000.05 s.
            var waveformStreamData = new WaveformStreamData(data.WaveformStreamSpecification.WaveformPath,
                data.Data,
                data.SecondsSinceEpoch + data.OffsetFromStartInSamples * data.Dt,
                data.Dt);

            _streamData.Add(waveformStreamData);
        }
    }
}
