// Stand-in for VeriStand's gateway API event types (namespace NationalInstruments.VeriStand.APIInterface): written from the plug-in's callers; not NI code.
using System;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.APIInterface
{
    /// <summary>A monitored channel's new value.</summary>
    public partial class ChannelValueChangeEventArgs : EventArgs
    {
        public ChannelValueChangeEventArgs(string channel, DataArray newValue)
        {
            Channel = channel;
            NewValue = newValue;
        }

        public string Channel { get; }

        public DataArray NewValue { get; }
    }
}
