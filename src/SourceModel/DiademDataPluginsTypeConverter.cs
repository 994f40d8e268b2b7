using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the DiademDataPlugins
    /// </summary>
    [ExportTypeConverter(typeof(DiademDataPlugin), "DiademDataPlugins")]
    public class DiademDataPluginsTypeConverter : EnumSerializer<DiademDataPlugin>
    {
    }
}
