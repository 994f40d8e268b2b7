using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.ClientAPI.Logging;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Converter class to handle <see cref="TdmsPropertyDataType"/> enums.
    /// </summary>
    [ExportTypeConverter(typeof(TdmsPropertyDataType), "TdmsPropertyDataType")]
    public class TdmsPropertyDataTypeConverter : EnumSerializer<TdmsPropertyDataType>
    {
    }
}
