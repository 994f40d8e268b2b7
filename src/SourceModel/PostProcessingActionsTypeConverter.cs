using NationalInstruments.Core;
using NationalInstruments.RuntimeSerialization;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class serializes the PostProcessingActions
    /// </summary>
    [ExportTypeConverter(typeof(PostProcessingAction), "PostProcessingActions")]
    public class PostProcessingActionsTypeConverter : EnumSerializer<PostProcessingAction>
    {
    }
}
