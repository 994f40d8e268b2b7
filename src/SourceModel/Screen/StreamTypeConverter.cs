using NationalInstruments;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Provides custom string to enum conversions for use in screen files.
    /// </summary>
    [ExportTypeConverter(typeof(StreamType), nameof(StreamType))]
    public class StreamTypeConverter : RuntimeSerialization.EnumSerializer<StreamType>
    {
    }
}
