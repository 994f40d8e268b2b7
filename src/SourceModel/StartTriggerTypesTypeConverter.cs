using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the StartTriggerTypes
    /// </summary>
    [ExportTypeConverter(typeof(LoggingStartTriggerType), "StartTriggerTypes")]
    public class StartTriggerTypesTypeConverter : EnumSerializer<LoggingStartTriggerType>
    {
    }
}
