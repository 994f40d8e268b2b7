using System;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.Common;
using NationalInstruments.VeriStand.Common.Diagnostics;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Tuple results pair values by position. In GetAllFaultsAsync, Item1[i] is a channel name and
    /// Item2[i] is its fault value. GetFaultValueAsync gives the fault state first and the value
    /// second. SetMultipleFaultsAsync matches faultValues to channelNames by index, so both arrays
    /// need the same length.
    /// </summary>
    public interface IFaultService : IRunTimeService
    {
        /// <summary>
        /// Clear all faults asynchronously
        /// </summary>
        Task ClearAllFaultsAsync();

        /// <summary>
        /// Clears a channel fault asynchronously
        /// </summary>
        /// <param name="channelName">The channel to clear the fault of</param>
        Task ClearFaultAsync(string channelName);

        /// <summary>
        /// Clears the desired faults asynchronously
        /// </summary>
        /// <param name="channelNames">The names of the channel to clear faults from</param>
        Task ClearMultipleFaultsAsync(string[] channelNames);

        /// <summary>
        /// Retrieves the faulted channels and their values.
        /// </summary>
        Task<Tuple<string[], double[]>> GetAllFaultsAsync();

        /// <summary>
        /// Gets the fault state and fault value of a channel.
        /// </summary>
        Task<Tuple<bool, double>> GetFaultValueAsync(string channel);

        /// <summary>
        /// Sets the fault value of a channel.
        /// </summary>
        Task SetFaultValueAsync(string channelName, double value);

        /// <summary>
        /// Sets the faults defined according to the faults specification
        /// </summary>
        /// <param name="channelNames">The channel names to set faults</param>
        /// <param name="faultValues">The fault values for channelNames</param>
        Task SetMultipleFaultsAsync(string[] channelNames, double[] faultValues);
    }
}
