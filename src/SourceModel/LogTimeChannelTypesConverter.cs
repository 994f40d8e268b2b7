using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.ClientAPI.Logging;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Converter class to handle <see cref="TimeChannelOptions"/> enums.
    /// </summary>
    [ExportTypeConverter(typeof(TimeChannelOptions), "TimeChannelOptions")]
    public class LogTimeChannelTypesConverter : EnumSerializer<TimeChannelOptions>
    {
    }
}
