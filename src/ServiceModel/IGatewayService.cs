using System;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.Common;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ClientAPI.SourceModel;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using TargetConfiguration = NationalInstruments.VeriStand.ClientAPI.SourceModel.TargetConfiguration;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.XMLReader;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Asynchronous gateway action taking its arguments in a single parameter.
    /// </summary>
    internal delegate Task GatewayAsyncAction<in T, TResult>(T parameter) where T : BaseGatewayService.GatewayActionArgs<TResult>;

    /// <summary>
    /// Gateway service notified when the gateway connection has completed.
    /// </summary>
    public interface IGatewayService
    {
        /// <summary>
        /// Called when the gateway connection has completed.
        /// </summary>
        Task GatewayConnectionCompletedAsync();
    }

    /// <summary>
    /// Aggregates the gateway's API portions. The alarm service reads AlarmManager2 and
    /// WorkspaceInterface only in GatewayConnectionCompletedAsync, so services should not expect
    /// these to be usable before that notification.
    /// </summary>
    public interface IGatewayProvider
    {


        /// <summary>
        /// Publishes a gateway error notification to all subscribers.
        /// </summary>
        void PublishGatewayErrorNotification(Error gatewayError);

        /// <summary>
        /// Event that notifies subscribers when an error has happened within the gateway interface.
        /// </summary>
        event EventHandler<ErrorNotificationEventArgs> ErrorNotification;

        /// <summary>
        /// Unlike the interface portions below, this flag is read-write, so any consumer holding
        /// the provider can change it.
        /// </summary>
        bool HideDisconnectDialog { get; set; }

        /// <summary>
        /// The model manager interface portion of the gateway.
        /// </summary>
        IModelManager2 ModelInterface { get; }

        /// <summary>
        /// The workspace interface portion of the gateway.
        /// </summary>
        IWorkspace2 WorkspaceInterface { get; }

        /// <summary>
        /// The waveform stream manager interface portion of the gateway.
        /// </summary>
        IWaveformStreaming WaveformStreaming { get; }

        /// <summary>
        /// Channel Stream Monitor wrapper interface for the gateway
        /// </summary>
        IChannelStreamMonitor ChannelStreamMonitor { get; }

        /// <summary>
        /// The data logging interface portion of the gateway.
        /// </summary>
        IDataLogging DataLogging { get; }

        /// <summary>
        /// The calibration data interface portion of the gateway.
        /// </summary>
        ICalibration2 Calibration2 { get; }

        /// <summary>
        /// The alarm manager interface portion of the gateway.
        /// </summary>
        IAlarmManager2 AlarmManager2 { get; }

        /// <summary>
        /// The channel fault interface portion of the gateway.
        /// </summary>
        IChannelFault ChannelFaultInterface { get; }

        /// <summary>
        /// The channel monitor interface portion of the gateway.
        /// </summary>
        IChannelMonitor ChannelMonitor { get; }
    }
}
