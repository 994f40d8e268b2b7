using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the VariableMappingType
    /// </summary>
    [ExportTypeConverter(typeof(VariableMappingType), "VariableMappingType")]
    public class VariableMappingTypeTypeConverter : EnumSerializer<VariableMappingType>
    {
    }
}
