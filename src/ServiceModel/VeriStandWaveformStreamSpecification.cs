using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Defines the parameters for a stream.
    /// </summary>
    public class VeriStandWaveformStreamSpecification : BaseStreamSpecification
    {
        /// <summary>
        /// The rate at which the stream is updated.
        /// </summary>
        public double Rate { get; }

        /// <summary>
        /// Defines the conditions of the stream.
        /// </summary>
        public WaveformStreamCondition StreamCondition { get; }

        /// <summary>
        /// Creates a new instance of a stream specification.
        /// </summary>
        public VeriStandWaveformStreamSpecification(string streamItem, double rate, WaveformStreamCondition condition)
            : base(streamItem)
        {
            Rate = rate;
            StreamCondition = condition;
        }

        /// <summary>
        /// Returns true if the current specification equals the given one.
        /// </summary>
        /// <param name="other">Another specification.</param>
        /// <returns>True if specifications are equal, false otherwise.</returns>
        public override bool Equals(IStreamItemSpecification other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The `as` cast also accepts derived specifications. Any other specification type
            // compares unequal.
            var streamSpecification = other as VeriStandWaveformStreamSpecification;
            // All three values must match. The static Equals treats two null conditions as equal.
            // Double.Equals compares rates exactly and counts NaN equal to NaN.
            return streamSpecification != null &&
                StreamItem.Equals(streamSpecification.StreamItem) &&
                Rate.Equals(streamSpecification.Rate) &&
                Equals(StreamCondition, streamSpecification.StreamCondition);
        }

        /// <summary>
        /// Returns the calculated hash code.
        /// </summary>
        /// <returns>The calculated hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the same three values Equals compares, so equal specifications hash alike.
            // Null parts contribute 0.
            var itemHashCode = StreamItem?.GetHashCode() ?? 0;
            var rateHashCode = Rate.GetHashCode();
            var conditionHashCode = StreamCondition?.GetHashCode() ?? 0;
            return itemHashCode ^ rateHashCode ^ conditionHashCode;
        }
    }
}
