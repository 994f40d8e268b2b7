/*
 * Carries parameter names and DataArray values as event data; the name list and value array are
 * stored by reference, so later changes to them show through.
 */
using NationalInstruments.VeriStand.ClientAPI;
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel
{
    public class GetParameterValuesEventArgs : EventArgs
    {
        public GetParameterValuesEventArgs(IList<string> parameters, DataArray[] values)
        {
            Parameters = parameters;
            Values = values;
        }

        public IList<string> Parameters { get; private set; }
        public IList<DataArray> Values { get; private set; }
    }
}
