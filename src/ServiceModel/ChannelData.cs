using System.Collections.Generic;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Class to hold channel information for a channel in the Channel Consolidator database.
    /// </summary>
    public class ChannelData
    {
        /// <summary>
        /// Constructs the channel with target
        /// </summary>
        public ChannelData(string name, string channelPath, bool isParameter, 
            string target, string expression, bool isWritable, bool canFault, string typeGuid, uint[] dim)
        {
            // Arguments are stored without validation, so any string or the dimension array may be
            // null.
            this.Name = name;
            this.ChannelPath = channelPath;
            this.IsParameter = isParameter;
            this.Target = target;
            this.Expression = expression;
            this.IsWritable = isWritable;
            // The canFault argument is stored as IsFaultable.
            this.IsFaultable = canFault;
            this.TypeGuid = typeGuid;
            // The caller's array is stored without a copy. Later writes to that array show through
            // Dim, and a null array leaves Dim null.
            this.Dim = dim;
        }

        /// <summary>
        /// Gets the Name of the channel.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Path of the channel.
        /// </summary>
        public string ChannelPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether the channel is Parameter or not.
        /// </summary>
        public bool IsParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the target of the channel.
        /// </summary>
        public string Target
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the expression of the channel.
        /// </summary>
        public string Expression
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this channel is writable or not.
        /// </summary>
        public bool IsWritable
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Data type of the channel.
        /// </summary>
        public string TypeGuid
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the dimensions of the channel.
        /// </summary>
        public IReadOnlyList<uint> Dim
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the channel is faultable.
        /// </summary>
        public bool IsFaultable
        {
            get;
            private set;
        }
    }
}
