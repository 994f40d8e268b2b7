using System;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI.Logging;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// This interface exposes logging-related service functionality.
    /// </summary>
    public interface IVeriStandLoggingService : IRunTimeService
    {
        /// <summary>
        /// Stops an active data logging session and returns the file paths of data files that were generated.
        /// </summary>
        /// <param name="sessionName">The name of the session to stop.</param>
        /// <returns>A list of files that were logged, or null if the data logging session stop call failed.</returns>
        Task<string[]> StopDataLoggingSessionAsync(string sessionName);

        /// <summary>
        /// Starts a data logging session.
        /// </summary>
        /// <param name="sessionName">The name of the session to start.</param>
        /// <param name="dataLoggingSpecification">The specification of data to log.</param>
        /// <param name="sessionStateChangedCallback">A call back to handle session state changes.</param>
        /// <returns>A task that represents the operation.</returns>
        Task StartDataLoggingSessionAsync(string sessionName, DataLoggingSpecification dataLoggingSpecification,
            Action<Tuple<string, DataLoggingSessionState>> sessionStateChangedCallback);

        /// <summary>
        /// Gets the most recent error for the data logging session.
        /// </summary>
        /// <param name="sessionName">The name of the session that we want to get the error for.</param>
        /// <returns>A task that represents the operation.</returns>
        Task<Error> GetDataLoggingLastErrorAsync(string sessionName);
    }
}
