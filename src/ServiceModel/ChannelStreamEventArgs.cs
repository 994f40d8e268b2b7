using System;
using System.Collections.ObjectModel;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Provides a series of data from streaming channels.
    /// </summary>
    public class ChannelStreamEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new ChannelStreamEventArgs
        /// </summary>
        /// <param name="value">two dimensional array containing the samples.</param>
        /// <param name="channelNames">Collection of streaming channel names</param>
        /// <param name="t0">time of the start of the sample</param>
        /// <param name="dt">change in actual time between samples</param>
        /// <param name="sampleOffset">offset of data since the TCPIP connection</param>
        public ChannelStreamEventArgs(
            double[,] value,
            string[] channelNames,
            double t0,
            double dt,
            UInt64 sampleOffset)
        {
            // The sample array is kept as passed, not copied, so a handler that writes into
            // NewValues changes what every later handler sees.
            _newValues = value;
            _dt = dt;
            _t0 = t0;
            _sampleOffset = sampleOffset;
            _channelNames = channelNames;
        }

        private UInt64 _sampleOffset;
        private readonly double[,] _newValues;
        private double _t0;
        private double _dt;
        private string[] _channelNames;

        /// <summary>
        /// Two dimensional array of the new values.
        /// </summary>
        public double[,] NewValues
        {
            get
            {
                return _newValues;
            }
        }

        /// <summary>
        /// Actual time between samples
        /// </summary>
        public double DT
        {
            get
            {
                return _dt;
            }
        }

        /// <summary>
        /// Time of the start of the sample
        /// </summary>
        public double T0
        {
            get
            {
                return _t0;
            }
        }

        /// <summary>
        /// Offset of data since the TCPIP connection
        /// </summary>
        public double SampleOffset
        {
            get
            {
                // The UInt64 offset widens to double here, which is exact only up to 2^53; for
                // example, 9007199254740993 reads back as 9007199254740992.
                return _sampleOffset;
            }
        }

        /// <summary>
        /// Gets the name of the channels that are updating and broadcasting subscription data.
        /// </summary>
        public Collection<string> ChannelNames
        {
            get
            {
                // Each call wraps the stored array without copying it. Add and Remove throw
                // because arrays are fixed size, and a null array throws here.
                return new Collection<string>(_channelNames);
            }
        }
    }
}
