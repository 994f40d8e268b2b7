using NationalInstruments.Hmi.Core.Services;
using System;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Stores default and value information about a channel's contents
    /// </summary>
    public class ChannelDataBundle : IComparable
    {
        /// <summary>
        /// Stores the default value 
        /// </summary>
        public ITagValue DefaultValue { get; set; }

        /// <summary>
        /// Stores the current value
        /// </summary>
        public ITagValue CurrentValue { get; set; }

        /// <summary>
        /// The underlying value of the channel.  This is expected to be 
        /// passed in from the wrapping value provider
        /// </summary>
        public object UnderlyingValue
        {
            // Falls back to the default when there is no current value, or when the current value
            // holds null.
            get
            {
                return CurrentValue?.Value ?? DefaultValue?.Value;
            }
        }

        /// <summary>
        /// Whether or not this channel/value is read only
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// A bundle with no CurrentValue returns 0, so it compares equal to any other bundle.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CurrentValue != null ? ((IComparable)CurrentValue).CompareTo(((ChannelDataBundle)obj).CurrentValue) : 0;
        }

        /// <summary>
        /// This method performs a deep clone of the CurrentValue and DefaultValue ITagValues
        /// </summary>
        /// <returns>A duplicated ChannelDataBundle</returns>
        public ChannelDataBundle Clone()
        {
            // IsReadOnly is a bool and is copied by value. A null CurrentValue or DefaultValue
            // stays null in the clone.
            return new ChannelDataBundle
            {
                // When cloning, we must clone these values because otherwise its just reference copies.  We need this
                // behavior so that ITagValues refer to different pieces of memory while being identical values
                // so that after they are changed and an update tag provider extension is called, that
                // the comparison of these two values will be different, so that the update is actually OKed
                CurrentValue = CurrentValue != null ? CurrentValue.Clone() : CurrentValue,
                DefaultValue = DefaultValue != null ? DefaultValue.Clone() : null,
                IsReadOnly = IsReadOnly
            };
        }

        public override string ToString()
        {
            // Returns null when neither the current nor the default value holds anything.
            return UnderlyingValue?.ToString();
        }
    }
}
