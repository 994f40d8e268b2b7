using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the DiademReportOptions
    /// </summary>
    [ExportTypeConverter(typeof(DiademReportOption), "DiademReportOptions")]
    public class DiademReportOptionsTypeConverter : EnumSerializer<DiademReportOption>
    {
    }
}
