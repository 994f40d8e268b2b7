using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;

namespace NationalInstruments.VeriStand.ServiceModel
{
    public interface ISequenceService : IRunTimeService
    {
        Task<double> GetSequenceTimeAsync(string sessionName);
        Task GetSequenceStateAndReconnectIfNecessaryAsync(string sessionName, ClientAPI.DOnSequenceComplete sequenceCompleteCallback,
            ClientAPI.DOnSequenceStateChange sequenceStateChangeCallback);
        Task DisconnectFromSequenceAsync(string sessionName, ClientAPI.DOnSequenceComplete sequenceCompleteCallback,
            ClientAPI.DOnSequenceStateChange sequenceStateChangeCallback);
        Task RunSequenceAsync(string sequencePath, string target, string sessionName,
            ClientAPI.SequenceParameterAssignmentInfo[] parameterInfo, ClientAPI.DOnSequenceComplete sequenceCompleteCallback,
            ClientAPI.DOnSequenceStateChange sequenceStateChangeCallback);
        /// <summary>
        /// Pause and stop take a session GUID, while the other calls take a session name, so pass
        /// the identifier each call expects.
        /// </summary>
        Task PauseSequenceAsync(string sessionGuid);
        Task StopSequenceAsync(string sessionGuid);
    }
}
