using System;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Represents a stream specification for a VeriStand Gateway Server realtime system.
    /// </summary>
    public class VeriStandChannelStreamSpecification : BaseStreamSpecification
    {
        /// <summary>
        /// Initializes a new instance of <see cref="VeriStandChannelStreamSpecification"/>.
        /// </summary>
        /// <param name="streamItem">The name of system item to stream.</param>
        /// <param name="rate">The log rate of the item.</param>
        /// <param name="useAbsoluteTime">True if absolute time is desired; otherwise, false.</param>
        public VeriStandChannelStreamSpecification(string streamItem, double rate, bool useAbsoluteTime) : base(streamItem)
        {
            Rate = rate;
            UseAbsoluteTime = useAbsoluteTime;
        }

        /// <summary>
        /// Gets the log rate.
        /// </summary>
        public double Rate { get; }

        /// <summary>
        /// Gets a value indicating whether absolute time is used for the stream data.
        /// </summary>
        public bool UseAbsoluteTime { get; }

        /// <inheritdoc />
        public override bool Equals(IStreamItemSpecification other)
        {
            if (other == null)
                return false;
            if (this == other)
                return true;

            // Another specification type never matches, even for the same stream item.
            var veristandStreamItem = other as VeriStandChannelStreamSpecification;
            if (veristandStreamItem == null)
                return false;

            // Rate is compared exactly. Rates that differ only by rounding make different
            // specifications, while double.Equals treats NaN as equal to NaN.
            return (StreamItem.Equals(veristandStreamItem.StreamItem) &&
                    Rate.Equals(veristandStreamItem.Rate) &&
                    UseAbsoluteTime.Equals(veristandStreamItem.UseAbsoluteTime));
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the same three fields Equals compares, so equal specifications hash alike. A
            // null stream item counts as 0.
            var streamItemHashCode = StreamItem?.GetHashCode() ?? 0;
            var rateHashCode = Rate.GetHashCode();

            return HashCodeHelper.CombineHashCodes(streamItemHashCode, rateHashCode, UseAbsoluteTime.GetHashCode());
        }
    }
}
