using System;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.Common;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// This is IDisposable, so owners dispose the monitor once streaming ends. Every session call
    /// takes the event callback.
    /// </summary>
    public interface IChannelStreamMonitor : IDisposable
    {
        void StopStreamSession(EventHandler<ChannelStreamEventArgs> callback);
        void StartStreamSession(ChannelStreamSpecification[] channels, EventHandler<ChannelStreamEventArgs> callback);
        void ResetStreamSession(ChannelStreamSpecification[] channels, EventHandler<ChannelStreamEventArgs> callback);
    }
}
