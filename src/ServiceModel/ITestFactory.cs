/*
 * Declares a factory that hands out VeriStand client API objects (channel monitoring, waveform
 * streaming, workspace, model management, calibration, data logging, channel faults, alarms and
 * stimulus profile sessions), each obtained for a gateway address passed on every call.
 */
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;

// ReSharper disable once CheckNamespace - (9.0)
namespace NationalInstruments.VeriStand.ServiceModel
{
    public interface ITestFactory
    {
        IChannelMonitor GetChannelMonitor(string gatewayAddress);

        IWaveformStreaming GetIWaveformStreaming(string gatewayAddress);

        IWorkspace2 GetIWorkspace2(string gatewayAddress);
        IModelManager2 GetIModelManager2(string gatewayAddress);
        IChannelStreamMonitor GetIChannelStreamMonitor(string gatewayAddress);
        ICalibration2 GetICalibration2(string gatewayAddress);
        IDataLogging GetIDataLogging(string gatewayAddress);
        IChannelFault GetIChannelFault(string gatewayAddress);
        IAlarmManager2 GetIAlarmManager2(string gatewayAddress);
        /// <summary>
        /// Unlike the other getters, picks out one alarm by target and name as well as by gateway.
        /// </summary>
        IAlarm GetIAlarm(string target, string name, string gatewayAddress);
        
        /// <summary>
        /// Of the two overloads, this one also passes sequences and a description, while the next
        /// takes only the session name.
        /// </summary>
        IStimulusProfileSession GetIStimulusProfileSession(string gatewayAddress, string sessionName, SequenceCallInfo[] sequences, string description);
        IStimulusProfileSession GetIStimulusProfileSession(string gatewayAddress, string sessionName);
    }
}
