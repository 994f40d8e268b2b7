using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the StopTriggerTypes
    /// </summary>
    [ExportTypeConverter(typeof(LoggingStopTriggerType), "StopTriggerTypes")]
    public class StopTriggerTypesTypeConverter : EnumSerializer<LoggingStopTriggerType>
    {
    }
}
