using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the LoggingConfigurationFileType
    /// </summary>
    [ExportTypeConverter(typeof(LoggingConfigurationFileType), "LoggingConfigurationFileType")]
    public class LoggingConfigurationFileTypeConverter : EnumSerializer<LoggingConfigurationFileType>
    {
    }
}
