using NationalInstruments;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Provides custom string to enum conversions for use in screen files.
    /// </summary>
    [ExportTypeConverter(typeof(SequenceParameterMode), "SequenceParameterMode")]
    public class SequenceParameterModeConverter : RuntimeSerialization.EnumSerializer<SequenceParameterMode>
    {
    }
}
