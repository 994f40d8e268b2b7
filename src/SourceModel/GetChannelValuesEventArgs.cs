/*
 * Carries channel names and DataArray values as event data; the constructor stores the given
 * arrays by reference behind IList properties that only it sets.
 */
using NationalInstruments.VeriStand.ClientAPI;
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel
{
    public class GetChannelValuesEventArgs : EventArgs
    {
        public GetChannelValuesEventArgs(string[] channels, DataArray[] values)
        {
            Channels = channels;
            Values = values;
        }

        public IList<string> Channels { get; private set; }
        public IList<DataArray> Values { get; private set; }
    }
}
