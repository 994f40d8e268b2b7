using Foundation;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Provides custom string to enum conversions for use in screen files.
    /// </summary>
    [Preserve(AllMembers = true)]
    [ExportTypeConverter(typeof(Tools.ChannelFilterType), "ChannelFilterType")]
    public class ChannelFilterTypeConverter : RuntimeSerialization.EnumSerializer<Tools.ChannelFilterType>
    {
    }
}
